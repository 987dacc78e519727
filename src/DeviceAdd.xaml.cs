/*
 * Dialog for adding or editing a device's name, address and port. It works on a copy that is bound
 * as the DataContext, so the passed-in object is left unchanged. A discovery dialog can fill in
 * the address and port, and the OK button closes the dialog with a true result so the caller can
 * read Device.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using JalviRio.ZalveRex.Rotator.Client;

namespace JalviRio.ZalveRex.Rotator
{
    /// <summary>
    /// Interaction logic for DeviceAddEdit.xaml
    /// </summary>
    public partial class DeviceAddEdit : Window
    {
        public Client.Device Device { get; set; }

        public DeviceAddEdit( Client.Device device )
        {
            // A null argument means add mode with default values; otherwise only Name, Address and
            // Port are copied into the new object.
            this.Device = device == null ? new Client.Device() { Name = "New Device", Port = 9006 } : new Client.Device() {
                Name = device.Name, Address = device.Address, Port = device.Port };
            InitializeComponent();
            lblName.Content = device == null ? "Add a new device" : "Edit device";
            DataContext = Device;
        }

        private void Window_MouseDown( object sender, MouseButtonEventArgs e )
        {
            if( e.ChangedButton == MouseButton.Left )
                this.DragMove();
        }

        private void Button_Close( object sender, RoutedEventArgs e )
        {
            this.Close();
        }

        private void Button_Click( object sender, RoutedEventArgs e )
        {
            this.DialogResult = true;
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            var dlg = new frmDiscover();
            if( dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK ) {
                var info = dlg.Device;
                Device.Address = info.EndPoint.Address.ToString();
                Device.Port = info.EndPoint.Port;
                // Clearing the DataContext and setting it again makes the bindings re-read the
                // Address and Port that were just changed in code.
                DataContext = null;
                DataContext = Device;
            }
            dlg.Dispose();
        }
    }
}
