/*
 * Shows one connected controller, or a single rotator of it, in a borderless window with one tab
 * per rotator, a status overlay and taskbar thumbnail buttons. A window built without showOnly
 * becomes the primary one: it publishes its device as App.Device, connects, and builds its tabs
 * through the configuration-update handler. A window given showOnly lists only the rotator at that
 * index and builds its tabs at once. Device events drive the tabs, the overlay and the thumbnail
 * buttons. Closing a window removes its handlers; closing the primary window also disconnects and
 * returns to the main window.
 */
using JalviRio.ZalveRex.Rotator.Classes;
using JalviRio.ZalveRex.Rotator.Client;
using JalviRio.ZalveRex.Rotator.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shell;
using Res = JalviRio.ZalveRex.Rotator.Properties.Settings;

namespace JalviRio.ZalveRex.Rotator
{
    /// <summary>
    /// Interaction logic for Device.xaml
    /// </summary>
    public partial class Device : Window
    {
        #region "Public Properties"
        /// <summary>
        /// Shared list of open device windows; it must exist before any window is constructed,
        /// since the constructor adds to it and Window_Closing removes from it.
        /// </summary>
        public static List<Device> ActiveForms { get; set; }
        public Client.Device CurrentDevice { get; set; }
        /// <summary>
        /// Null for the primary window; otherwise the zero-based index into App.Device.Rotators of
        /// the only rotator this window shows.
        /// </summary>
        private int? ShowOnly {get;set;}
        /// <summary>
        /// A window with ShowOnly set calls RefreshTabs on this window when it closes, so it must
        /// be set there; the primary window closes it when disconnecting.
        /// </summary>
        public Device Secondary { get; set; }
        /// <summary>
        /// Null when no tab is selected; SetTarget, GoTo and the configure handler need a selected
        /// tab.
        /// </summary>
        public RotatorItem CurrentRotator { get { return (rotatorTabs.SelectedIndex > -1) ? (RotatorItem)rotatorTabs.Items[rotatorTabs.SelectedIndex] : null; } }
        #endregion
        #region "Constructor"
        public Device(Client.Device device, int? showOnly = null)
        {
            this.CurrentDevice = device;
            this.ShowOnly = showOnly;
            this.InitializeComponent();
            // The thumbnail buttons are created before the device events are hooked, because
            // Device_OnDataReceived sets their visibility.
            InitializeTaskbar();
            var resizerMain = new WindowResizer(this);
            resizerMain.addResizerRightDown(resizer);
            
            this.lblName.Content = this.CurrentDevice.Name;
            Title = this.CurrentDevice.Name + " - Rotator Genius by BRATALIN";
            // The overlay covers the window until the first data arrives.
            blurGrid.Visibility = Visibility.Visible;
            this.CurrentDevice.OnDataReceived += new Client.Device.RotatorResponseHandler(this.Device_OnDataReceived);
            this.CurrentDevice.OnConnectionError += new Client.Device.RotatorResponseHandler(this.Device_OnConnectionError);
            this.CurrentDevice.OnUpgrade += new Client.Device.RotatorResponseHandler(this.Device_OnUpgrade);
            this.CurrentDevice.OnConfigurationUpdate += new EventHandler(Device_OnConfigurationUpdate);
            presetPanel.Initialize(this);
            // Only the primary window connects; RefreshTabs returns early while the device Version
            // is null, so this window's tabs are built by the configuration-update handler.
            if (ShowOnly == null)
            {
                App.Device = CurrentDevice;
                App.Device.Connect();
            }
            else
                RefreshTabs();

            var view = System.Windows.Data.CollectionViewSource.GetDefaultView(this.rotatorTabs.Items);
            // Whenever tabs are added or removed, each tab switches to compact mode when the
            // window is narrower than 262 pixels and there is more than one tab; a window 250 wide
            // is compact with two tabs but not with one.
            view.CollectionChanged += (o, e) =>
            {
                foreach (var item in rotatorTabs.Items.OfType<RotatorItem>())
                    item.SetMode(this.ActualWidth < 262 && rotatorTabs.Items.Count > 1);
            };

            this.LocationChanged += (ss, ee) =>
            {
                StickyManager.CheckSticky(this);
            };
            this.PreviewGotKeyboardFocus += (ss, ee) =>
            {
                StickyManager.StickCompatable(this);
            };
            ActiveForms.Add(this);
        }
        #endregion
        #region "Task bar"
        private ThumbButtonInfo ButtonCW { get; set; }
        private ThumbButtonInfo ButtonStop { get; set; }
        private ThumbButtonInfo ButtonCCW { get; set; }

        /// <summary>
        /// Buttons are added left to right as CCW, Stop, CW, and they act on App.Device for the
        /// selected tab's rotator.
        /// </summary>
        private void InitializeTaskbar()
        {
            TaskbarItemInfo = new TaskbarItemInfo();
            ButtonCCW = new ThumbButtonInfo();
            // The selected tab's rotator is turned into its index in App.Device.Rotators; the CW
            // button does the same.
            ButtonCCW.Click += (ss, ee) => App.Device.GoCCW(App.Device.Rotators.IndexOf(CurrentRotator?.Rotator));
            var bi = new BitmapImage();
            bi.BeginInit();
            bi.UriSource = new Uri("pack://application:,,,/RotatorGeniusDesktop;component/Resources/icon_CCW.png");
            bi.EndInit();
            ButtonCCW.ImageSource = bi;
            TaskbarItemInfo.ThumbButtonInfos.Add(ButtonCCW);
            ButtonStop = new ThumbButtonInfo();
            ButtonStop.Click += (ss, ee) => App.Device.Stop();
            bi = new BitmapImage();
            bi.BeginInit();
            bi.UriSource = new Uri("pack://application:,,,/RotatorGeniusDesktop;component/Resources/icon_stop.png");
            bi.EndInit();
            ButtonStop.ImageSource = bi;
            TaskbarItemInfo.ThumbButtonInfos.Add(ButtonStop);
            ButtonCW = new ThumbButtonInfo();
            ButtonCW.Click += (ss, ee) => App.Device.GoCW(App.Device.Rotators.IndexOf(CurrentRotator?.Rotator));
            bi = new BitmapImage();
            bi.BeginInit();
            bi.UriSource = new Uri("pack://application:,,,/RotatorGeniusDesktop;component/Resources/icon_CW.png");
            bi.EndInit();
            ButtonCW.ImageSource = bi;
            TaskbarItemInfo.ThumbButtonInfos.Add(ButtonCW);
        }
        #endregion
        #region "Event Handlers"
        private void Device_OnConfigurationUpdate(object sender, EventArgs e)
        {
            RefreshTabs();
        }
        private void Device_OnDataReceived(object sender, Client.Device.RotatorDeviceResponse response)
        {
            foreach (var tab in rotatorTabs.Items.OfType<RotatorItem>())
                tab.RefreshData();
            // While the device is rotating only Stop is shown; at rest only CCW and CW are shown.
            ButtonStop.Visibility=App.Device.IsRotating ? Visibility.Visible : Visibility.Hidden;
            ButtonCW.Visibility = ButtonCCW.Visibility = App.Device.IsRotating ? Visibility.Hidden : Visibility.Visible;

            // The overlay icon shows the turning direction, or the stop icon when the device is at
            // rest.
            TaskbarItemInfo.Overlay = CurrentDevice.IsRotating ? (CurrentDevice.IsRotatingCW ? ButtonCW.ImageSource : ButtonCCW.ImageSource) : ButtonStop.ImageSource;

            // Any data clears the connecting or error overlay.
            blurGrid.Visibility = Visibility.Hidden;
        }
        public void RefreshTabs()
        {
            // Until the device has a version there is nothing to build, and the current tabs are
            // left as they are.
            if (CurrentDevice.Version == null)
                return;
            // Tabs are rebuilt from scratch; with ShowOnly 1 and three rotators, only the second
            // rotator gets a tab, and it becomes selected.
            rotatorTabs.Items.Clear();
            foreach (var rotator in App.Device.Rotators)
                if (ShowOnly ==null || App.Device.Rotators.IndexOf(rotator) == ShowOnly)
                {
                    var rtabItem = new RotatorItem(this.CurrentDevice, rotator);
                    rtabItem.RefreshData();
                    rotatorTabs.Items.Add(rtabItem);
                }
            rotatorTabs.SelectedIndex = 0;
        }
        private void Device_OnConnectionError(object sender, Client.Device.RotatorDeviceResponse response)
        {
            blurGrid.Visibility = Visibility.Visible;
            // The overlay stays up until the next data event hides it.
            this.lblStatus.Text = response.Data + "\n\nRetrying....";
        }
        private void Device_OnUpgrade(object sender, Client.Device.RotatorDeviceResponse response)
        {
            blurGrid.Visibility = Visibility.Visible;
            this.lblStatus.Text = "Upgrading device firmware....";
        }
        #endregion
        #region "Window Buttons"
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }
        private void Button_Close(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // A window with ShowOnly set closes without asking and makes the window in Secondary
            // rebuild its tabs.
            if (ShowOnly!=null)
            {
                this.Secondary.RefreshTabs();
                foreach (RotatorItem item in rotatorTabs.Items) item.Page.RotatorDial?.Close();
            }
            else
            {
                // Only the primary window asks; answering No cancels the close and leaves the
                // connection open.
                if (MessageBox.Show("Are u sure you want to disconnect from " + CurrentDevice.Name + "?", "Disconnect", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                {
                    foreach (RotatorItem item in rotatorTabs.Items) item.Page.RotatorDial?.Close();
                    lblStatus.Text = "Disconnecting...";
                    blurGrid.Visibility = Visibility.Visible;
                    rotatorTabs.Items.Clear();
                    App.Device.Disconnect();
                    if (Secondary != null) Secondary.Close();
                    // A new main window is assigned and shown before this one finishes closing, so
                    // under ShutdownMode.OnMainWindowClose the application keeps running with it.
                    Application.Current.MainWindow = new Main();
                    Application.Current.MainWindow.Show();


                }
                else
                    e.Cancel = true;
            }
            // Both branches reach this point; the cleanup runs only when the close was not
            // cancelled.
            if (!e.Cancel)
            {
                ActiveForms.Remove(this);
                // The device outlives this window, so its handlers are taken off.
                this.CurrentDevice.OnDataReceived -= this.Device_OnDataReceived;
                this.CurrentDevice.OnConnectionError -= this.Device_OnConnectionError;
                this.CurrentDevice.OnUpgrade -= this.Device_OnUpgrade;
                this.CurrentDevice.OnConfigurationUpdate -= Device_OnConfigurationUpdate;
            }
        }
        private void Button_Minimize(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }
        private void Button_ToggleOnTop(object sender, RoutedEventArgs e)
        {
            // The pin image's opacity doubles as the on-top state: 1 means pinned, 0.2 means not.
            pinImage.Opacity = (pinImage.Opacity == 1) ? 0.2 : 1;
            this.Topmost = pinImage.Opacity==1;
        }
        #endregion
        public void SetTarget(int azimuth)
        {
            // Requires a selected tab, as does GoTo.
            this.CurrentRotator.SetTarget(azimuth);
        }

        public void GoTo(int azimuth)
        {
            this.CurrentRotator.GoTo(azimuth);
        }
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (CurrentRotator!=null)
            {
                var page = CurrentRotator.Page;

                // The taskbar thumbnail is clipped to the dial area, with 56 pixels at the bottom
                // of the page left out. For a page 400 wide and 356 high, height is 300 and width
                // is 400, so left becomes 50. For a page 250 wide, height is 300, so bottom becomes
                // 50 and is added to the bottom margin.
                var topPos = page.TranslatePoint(new Point(0, 0), this);

                int left = 0, bottom = 0;
                int height = (int)(page.ActualHeight - 56);
                int width = (int)page.ActualWidth;

                if (width < height)
                    bottom = height - width;
                else
                    left = (width - height) / 2;
                Thickness margins = new Thickness(topPos.X+left, topPos.Y, (this.ActualWidth - page.ActualWidth - topPos.X + left), (this.ActualHeight - page.ActualHeight - topPos.Y) + 56 + bottom);
                TaskbarItemInfo.ThumbnailClipMargin = margins;
                // Reapplies the compact-mode rule from the tab collection handler as the width
                // changes.
                foreach (var rTab in rotatorTabs.Items)
                    ((RotatorItem)rTab).SetMode(this.ActualWidth < 262 && rotatorTabs.Items.Count > 1);
            }
            // Once the window is exactly at its minimum size, the button is disabled and dimmed to
            // 0.3.
            btnMinimum.IsEnabled = (this.ActualWidth != MinWidth || this.ActualHeight != MinHeight);
            btnMinimum.Opacity = btnMinimum.IsEnabled ? 1 : 0.3;
            StickyManager.StickCompatable(this);
        }

        private void btnMinimum_Click(object sender, RoutedEventArgs e)
        {
            this.Width = MinWidth;
            this.Height = MinHeight;
        }

        private void btnConfigure_Click(object sender, RoutedEventArgs e)
        {
            this.btnConfigure.ContextMenu.IsOpen = true;
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            var menu = (ContextMenu)sender;
            var items = menu.Items.OfType<MenuItem>().ToArray();
            // The first menu item names the selected tab and is enabled only when the device has a
            // version; the second is disabled for a simulator. The menu needs at least two
            // MenuItem entries.
            items[0].Header = "_Configure " + rotatorTabs.SelectedValue?.ToString();
            items[0].IsEnabled = CurrentDevice.Version != null;
            items[1].IsEnabled = !CurrentDevice.IsSimulator;
        }

        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            // The dialog edits a copy, so the live rotator changes only when the dialog is
            // confirmed.
            Client.Rotator rotator = new Client.Rotator()
            {
                Number = CurrentRotator.Rotator.Number,
                Name = CurrentRotator.Rotator.Name,
                Limit_CW = CurrentRotator.Rotator.Limit_CW,
                Limit_CCW = CurrentRotator.Rotator.Limit_CCW,
                Offset = CurrentRotator.Rotator.Offset,
            };
            var dev = new DeviceConfig(CurrentDevice, rotator);
            // Topmost is lifted while the modal dialog is open and is restored afterwards,
            // whatever the result.
            bool top = this.Topmost;
            this.Topmost = false;
            if (dev.ShowDialog() == true)
            {
                // Configure takes a one-based rotator position, hence the +1 on the list index.
                App.Device.Configure((CurrentDevice.Rotators.IndexOf(CurrentRotator.Rotator) + 1), rotator);
                // The stored name is cut to 12 characters and its trailing spaces are removed.
                // "Main Tower Antenna" becomes "Main Tower A", while "Yagi" is padded to 12
                // characters and trimmed back to "Yagi".
                CurrentRotator.Rotator.Name = rotator.Name.PadRight(12).Substring(0, 12).TrimEnd();
                // Refreshes the tab header binding so it shows the new name.
                CurrentRotator.tabName.GetBindingExpression(ContentControl.ContentProperty).UpdateTarget();
                App.Device.SetCorrections(rotator.Number, dev.Corrections);
            }
            this.Topmost = top;
        }

        private void MenuItem_Click_3(object sender, RoutedEventArgs e)
        {
            // The upgrade form is created before Upgrade starts and is shown modally afterwards.
            // The device is reconnected only after that dialog closes, and the tabs are rebuilt
            // both before and after.
            frmUpgrade update = new frmUpgrade(CurrentDevice);
            CurrentDevice.Upgrade();
            RefreshTabs();
            update.ShowDialog();
            CurrentDevice.Connect();
            RefreshTabs();
        }
    }
}
