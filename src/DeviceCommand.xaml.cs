/*
 * Dialog that asks for a target azimuth for a rotator, with the rotator bound for display. The
 * typed text is read through AZ. Both the Return key and the confirm button accept it only when
 * Rotator.CanRotate approves that value; otherwise the text is selected so it can be retyped, and
 * the dialog stays open.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace JalviRio.ZalveRex.Rotator
{
    /// <summary>
    /// Interaction logic for DeviceCommand.xaml
    /// </summary>
    public partial class DeviceCommand : Window
    {
        public Client.Device Device { get; set; }
        public Client.Rotator Rotator { get; set; }

        /// <summary>
        /// Parses the azimuth box on every read; text that is not an integer, such as an empty box
        /// or "12a", yields -1.
        /// </summary>
        public int AZ {
            get {
                try {
                    return int.Parse( lblAzimuth.Text );
                }
                catch {
                    return -1;
                }
            }
        }

        public DeviceCommand( Client.Device device, Client.Rotator rotator )
        {
            this.Device = device;
            this.Rotator = rotator;
            InitializeComponent();
            DataContext = rotator;
            // This fires both when focus is gained and when it is lost, and selects all text each
            // time so a new entry replaces the old one.
            lblAzimuth.IsKeyboardFocusedChanged += (ss, ee) => {
                lblAzimuth.SelectAll();
            };
            lblAzimuth.KeyDown += (ss, ee) => {
                if( ee.Key == Key.Return ) {
                    if( Rotator.CanRotate( AZ ) )
                        DialogResult = true;
                    else
                        lblAzimuth.SelectAll();
                }
            };
            // Starts with focus in the azimuth box so the user can type right away.
            lblAzimuth.Focus();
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
            if( Rotator.CanRotate( AZ ) )
                DialogResult = true;
            else
                lblAzimuth.SelectAll();
        }
    }
}
