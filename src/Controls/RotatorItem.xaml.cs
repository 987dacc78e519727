/*
 * Represents one rotator as a tab whose header shows its name, its padded azimuth and a progress
 * bar during a move, and whose content is a RotatorItemPage holding the dial. RefreshData updates
 * the header and the window's taskbar progress, then forwards the refresh to the page. SetTarget
 * only places the dial's marker, while GoTo commands the device and first stops any move already
 * running. Right-clicking the second tab moves that rotator into a new Device window placed beside
 * the current one.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using JalviRio.ZalveRex.Rotator.Client;
using System.Windows.Input;
using System.Windows.Media;

namespace JalviRio.ZalveRex.Rotator.Controls
{
    /// <summary>
    /// Interaction logic for RotatorItem.xaml
    /// </summary>
    public partial class RotatorItem : TabItem
    {
        /// <summary>
        /// Found on Loaded by walking up the visual tree. It is null before that, so RefreshData
        /// checks it.
        /// </summary>
        private Device ParentWindow { get; set; }
        public JalviRio.ZalveRex.Rotator.Client.Rotator Rotator { get; private set; }

        public RotatorItemPage Page { get; set; }

        public RotatorItem()
        {
            InitializeComponent();

            this.Loaded += RotatorItem_Loaded;
        }

        private void RotatorItem_Loaded(object sender, RoutedEventArgs e)
        {
            DependencyObject obj = VisualTreeHelper.GetParent(this);
            while (!(obj is Device))
                obj = VisualTreeHelper.GetParent(obj);
            ParentWindow = (Device)obj;
        }

        /// <summary>
        /// Small mode hides the name and narrows the header to 60 px, leaving room only for the
        /// azimuth.
        /// </summary>
        public void SetMode(bool small)
        {
            if (small)
            {
                tabName.Visibility = Visibility.Collapsed;
                mainGrid.Width = 60;
                tabAzimuth.HorizontalAlignment = HorizontalAlignment.Stretch;
            }
            else
            {
                tabName.Visibility = Visibility.Visible;
                mainGrid.Width = 110;
                tabAzimuth.HorizontalAlignment = HorizontalAlignment.Right;
            }
        }

        public RotatorItem(JalviRio.ZalveRex.Rotator.Client.Device device, JalviRio.ZalveRex.Rotator.Client.Rotator rotator)
            : this()
        {
            Rotator = rotator;
            DataContext = rotator;
            Content = Page = new RotatorItemPage(device, rotator);
        }

        public void RefreshData()
        {
            if(Rotator != null)
            {
                tabAzimuth.Content = String.Format("{0:D3}°", Rotator.Azimuth);
                if (Rotator.Azimuth == 999)
                    tabAzimuth.Content = "---°";
                // Progress shows only when a move has a known target. GetPercents feeds the bar,
                // and its value is divided by 100 for the taskbar, so 45 becomes 0.45.
                if (Rotator.IsRotating && Rotator.Target != 999)
                {
                    dxpStatus.Visibility = Visibility.Visible;
                    dxpStatus.Value = Rotator.GetPercents();
                    if(ParentWindow != null)
                    {
                        ParentWindow.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Normal;
                        ParentWindow.TaskbarItemInfo.ProgressValue = dxpStatus.Value / 100;
                    }
                }
                else if(!Rotator.IsRotating || !App.Device.IsRotating)
                {
                    dxpStatus.Visibility = Visibility.Hidden;
                    if (ParentWindow != null && !App.Device.IsRotating)
                        ParentWindow.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.None;
                }

                Page.RefreshData();
            }
        }

        public void SetTarget(int azimuth)
        {
            if (Rotator.IsRotating || Rotator.Limited)
                return;
            if(Rotator.CanRotate(azimuth))
            {
                // Going through another value first makes a repeated azimuth still raise
                // ValueChanged and restart the dial's countdown.
                Page.RotatorDial.mainMarker.Value = azimuth == 0 ? 1 : 0;
                Page.RotatorDial.mainMarker.Value = azimuth;
            }
            else
                Page.RotatorDial.mainMarker.Visible = false;
        }

        public void GoTo(int azimuth)
        {
            // A repeat request for the target already being driven is ignored. Any other running
            // move is stopped before the new GoTo.
            if (Rotator.CanRotate(azimuth) && !Rotator.Limited)
            {
                if (App.Device.IsRotating && Rotator.IsRotating && Rotator.Target == azimuth)
                    return;
                if (App.Device.IsRotating)
                    App.Device.Stop();
                App.Device.GoTo(App.Device.Rotators.IndexOf(Rotator), azimuth);
            }
        }

        private void mainGrid_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            TabControl parentControl = (TabControl) Parent;
            // This should work only for secondary rotator in double-set configuration.
            if (parentControl.Items.IndexOf(this) == 1)
            {
                parentControl.Items.Remove(this);
                // The new window lists rotator 1 and sits to the right of the current one,
                // overlapping it by one pixel. Each window records the other as Secondary.
                var window = ParentWindow.Secondary = new Device(App.Device, 1);
                window.Width = ParentWindow.ActualWidth;
                window.Height = ParentWindow.ActualHeight;
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.Top = ParentWindow.Top;
                window.Left = ParentWindow.Left + ParentWindow.ActualWidth - 1;
                window.Secondary = ParentWindow;
                window.Show();
            }
        }

        public override string ToString()
        {
            // Used wherever the tab is shown as text.
            return Rotator.Name;
        }
    }
}
