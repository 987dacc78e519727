/*
 * A window that lists the devices held in Configuration.Current and lets the user add, edit and
 * delete them, saving the configuration after each change. The list box holds the same device
 * objects, in the same order, as the configuration list, and deleting depends on that. Connecting
 * stores the chosen address, opens a Device window as the application's main window and closes
 * this one. On load it can connect by itself to the device whose address matches App.IPAddress. It
 * also opens dialogs for local network interfaces, the about box and firmware recovery.
 */
using JalviRio.ZalveRex.Rotator.Classes;
using JalviRio.ZalveRex.Rotator.Client;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace JalviRio.ZalveRex.Rotator
{
	/// <summary>
	/// Interaction logic for Main.xaml
	/// </summary>
	public partial class Main : Window
	{
		/// <summary>
		/// Delete, Edit and Connect are enabled and fully opaque only while a list item is
		/// selected; otherwise they are disabled and drawn at half opacity.
		/// </summary>
		public Main()
		{
			InitializeComponent();
			this.listBox1.SelectionChanged += (ss, ee) =>
				{
					this.btnDelete.IsEnabled = this.btnEdit.IsEnabled = this.btnConnect.IsEnabled = (this.listBox1.SelectedIndex > -1);
					this.btnDelete.Opacity = this.btnEdit.Opacity = this.btnConnect.Opacity = (this.listBox1.SelectedIndex > -1) ? 1.0 : 0.5;
				};
			// The same state is applied once here, because the handler runs only after the
			// selection changes; with nothing selected (index -1) the three buttons start
			// disabled.
			this.btnDelete.IsEnabled = this.btnEdit.IsEnabled = this.btnConnect.IsEnabled = (this.listBox1.SelectedIndex > -1);
			this.btnDelete.Opacity = this.btnEdit.Opacity = this.btnConnect.Opacity = (this.listBox1.SelectedIndex > -1) ? 1.0 : 0.5;
			// Items are added in configuration order, so list index i and Devices[i] refer to the
			// same object.
			foreach (var item in Configuration.Current.Devices)
				this.listBox1.Items.Add(item);
			Configuration.Current.Save();
			Device.ActiveForms = new List<Device>();
		}
		/// <summary>
		/// Auto-connect needs a non-empty App.IPAddress equal to the device address, AutoConnect
		/// turned on, and the instance mutex acquired without waiting (a timeout of 0 returns at
		/// once). Because &amp;&amp; short-circuits, the mutex is tried only after the other checks
		/// pass. The raised Click runs btnConnect_Click, which sets App.IPAddress to null, so later
		/// devices in the loop fail the first test and at most one connect happens.
		/// </summary>
		private void Main_Loaded(object sender, RoutedEventArgs e)
		{
			this.listBox1.Focus();
			this.listBox1.Items.MoveCurrentToFirst();
			this.listBox1.Items.MoveCurrentToPosition(0);
			foreach (Client.Device d in Configuration.Current.Devices)
			{
				if (!String.IsNullOrEmpty(App.IPAddress) && d.Address == App.IPAddress && App.AutoConnect && App.InstanceMutex.WaitOne(0, false))
				{
					this.listBox1.SelectedItem = d;
					this.btnConnect.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
				}
			}
		}
		private void Border_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left)
				this.DragMove();
		}
		private void Button_Minimize(object sender, RoutedEventArgs e)
		{
			this.WindowState = System.Windows.WindowState.Minimized;
		}
		private void Button_Close(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
		/// <summary>
		/// The address is written to App.Registry under "IPAddress" and App.IPAddress is cleared.
		/// MainWindow is pointed at the new Device window before this window closes.
		/// </summary>
		private void btnConnect_Click(object sender, RoutedEventArgs e)
		{
			if (this.listBox1.SelectedItem != null)
			{
				Client.Device device = this.listBox1.SelectedItem as Client.Device;
				App.Registry.SetValue("IPAddress", device.Address);
				App.IPAddress = null;
				Application.Current.MainWindow = new Device(device, null);
				Application.Current.MainWindow.Show();
				this.Close();
			}
		}
		/// <summary>
		/// A double-click follows the Connect path; with no selection, btnConnect_Click does
		/// nothing. Marking the event handled stops further routing.
		/// </summary>
		private void listBox1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;
			this.btnConnect.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
		}
		private void btnConnect_MouseEnter(object sender, MouseEventArgs e)
		{
			this.lblConnect.Foreground = new SolidColorBrush(Color.FromRgb(0, 0, 0));
		}
		private void btnConnect_MouseLeave(object sender, MouseEventArgs e)
		{
			this.lblConnect.Foreground = new SolidColorBrush(Color.FromRgb(85, 85, 85));
		}
		/// <summary>
		/// Add, Edit and Delete share this handler and it picks the action by comparing the sender.
		/// </summary>
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			if (sender == this.btnAdd)
			{
				DeviceAddEdit dlgAdd = new DeviceAddEdit(null);
				if (dlgAdd.ShowDialog() == true)
				{
					// The new device is appended to both collections, which keeps their indexes
					// aligned.
					Configuration.Current.Devices.Add(dlgAdd.Device);
					this.listBox1.Items.Add(dlgAdd.Device);
					Configuration.Current.Save();
				}
			}
			if (sender == this.btnEdit)
			{
				DeviceAddEdit dlgAdd = new DeviceAddEdit(this.listBox1.SelectedItem as Client.Device);
				if (dlgAdd.ShowDialog() == true)
				{
					// The edited values are copied onto the existing object instead of replacing
					// it, so the configuration and the list keep sharing one instance. Refresh
					// makes the list redraw the changed text.
					Client.Device edit = this.listBox1.SelectedItem as Client.Device;
					edit.Name = dlgAdd.Device.Name;
					edit.Address = dlgAdd.Device.Address;
					edit.Port = dlgAdd.Device.Port;
					Configuration.Current.Save();
					this.listBox1.Items.Refresh();
				}
			}
			if (sender == this.btnDelete)
			{
				if (MessageBox.Show("Confirm deleting device connection?", "Delete?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
				{
					// The same index is removed from both collections. Delete is enabled only
					// while SelectedIndex is above -1, so the index is never negative here.
					int index = this.listBox1.SelectedIndex;
					Configuration.Current.Devices.RemoveAt(index);
					this.listBox1.Items.RemoveAt(index);
					Configuration.Current.Save();
				}
			}
		}
		private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
		{
			Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
			e.Handled = true;
		}
		private void Button_Click_1(object sender, RoutedEventArgs e)
		{
			frmAbout dlg = new frmAbout();
			dlg.ShowDialog();
		}
		private void Button_Menu(object sender, RoutedEventArgs e)
		{
			this.optButton.ContextMenu.IsOpen = true;
		}
		/// <summary>
		/// The first MenuItem's checkmark is set from App.AutoConnect each time the menu opens, so
		/// it shows the current value.
		/// </summary>
		private void ContextMenu_Opened(object sender, RoutedEventArgs e)
		{
			ContextMenu contextMenu = (ContextMenu)sender;
			var mi = contextMenu.Items.OfType<MenuItem>().ToArray();
			mi[0].IsChecked = App.AutoConnect;
		}
		private void MenuItem_Click(object sender, RoutedEventArgs e)
		{
			// Only the flag is flipped; the checkmark follows the next time the menu opens.
			App.AutoConnect = !App.AutoConnect;
		}
		private void ButtonInfo_Click(object sender, RoutedEventArgs e)
		{
			JalviRio.ZalveRex.Rotator.Classes.InfoNetwork info = new JalviRio.ZalveRex.Rotator.Classes.InfoNetwork();
			// Only interfaces that are up and not loopback are listed, and only their IPv4
			// addresses. Each row is grouped under the interface name.
			foreach (System.Net.NetworkInformation.NetworkInterface i in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
			{
				if (i.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up && i.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback)
				{
					foreach (System.Net.NetworkInformation.UnicastIPAddressInformation ip in i.GetIPProperties().UnicastAddresses)
					{
						if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
						{
							info.Add(new JalviRio.ZalveRex.Rotator.Classes.InfoNetworkitem() { Category = i.Name, Name = "IP address", Description = "Interface IPv4 address", Value = ip.Address.ToString() });
							info.Add(new JalviRio.ZalveRex.Rotator.Classes.InfoNetworkitem() { Category = i.Name, Name = "Subnet mask", Description = "Interface subnet mask", Value = ip.IPv4Mask.ToString() });

							System.Net.NetworkInformation.IPInterfaceProperties properties = i.GetIPProperties();
							foreach (System.Net.NetworkInformation.GatewayIPAddressInformation gatewayAddress in properties.GatewayAddresses)
								info.Add(new JalviRio.ZalveRex.Rotator.Classes.InfoNetworkitem() { Category = i.Name, Name = "Default gateway", Description = "Interface default gateway", Value = gatewayAddress.Address.ToString() });
						}
					}
				}
			}
			new frmProperties("Network Interfaces", info).ShowDialog();
		}
		private void Button_Recovery(object sender, RoutedEventArgs e)
		{
			// The warning defaults to No. On Yes, an upgrade dialog opens for a device built from
			// the RecoveryAddress setting and the fixed port 9006.
			if (MessageBox.Show("Firmware recovery should be used ONLY when your device becomes unresponsive and when entered bootloader manually.\n\nFirmware recovery will try to contact Rotator Genius via IP address " + Properties.Settings.Default.RecoveryAddress + " so please make sure your PC is in the same LAN subnet before roceeding.\n\nAre you sure you want to proceed?", "Firmware recovery", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.Yes)
				new frmUpgrade(new Client.Device() { Address = Properties.Settings.Default.RecoveryAddress, Port = 9006 }).ShowDialog();
		}
	}
}
