/*
 * Hosts one rotator's dial together with its move controls, and forwards button actions to the
 * application-wide device. The constructor builds a RotatorDial into mainView and keeps it in
 * RotatorDial. RefreshData then derives button states from App.Device.IsRotating, the rotator's
 * azimuth and the dial's target marker before refreshing the dial.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using JalviRio.ZalveRex.Rotator.Client;

namespace JalviRio.ZalveRex.Rotator.Controls
{
    /// <summary>
    /// Логика взаимодействия для RotatorItemPage.xaml
    /// </summary>
    public partial class RotatorItemPage : UserControl
    {
        private Client.Rotator Rotator { get; set; }
        public RotatorDial RotatorDial { get; set; }

        public RotatorItemPage(Client.Device device, Client.Rotator rotator)
        {
            Rotator = rotator;
            InitializeComponent();
            mainView.Child = RotatorDial = new RotatorDial(device, rotator, this);
            btnCW.Visibility = btnCCW.Visibility = App.NoManual ? Visibility.Hidden : Visibility.Visible; // don't allow manual rotation while "NoManual" is flagged
        }

        public void RefreshData()
        {
            // Moving is allowed only while the device is idle and the azimuth is not 999; the stop
            // button does the opposite and shows only while the device is rotating.
            moveGrid.IsEnabled = !App.Device.IsRotating && Rotator.Azimuth != 999;
            btnStop.IsEnabled = App.Device.IsRotating;
            btnStop.Visibility = App.Device.IsRotating ? Visibility.Visible : Visibility.Hidden;
            // Go appears only when the device is idle and a target has been placed on the dial.
            btnGo.Visibility = !App.Device.IsRotating && RotatorDial.targetMarker.Visibility == Visibility.Visible ? Visibility.Visible : Visibility.Hidden;
            RotatorDial.RefreshData();
        }

        private void Image_MouseEnter(object sender, MouseEventArgs e)
        {
            ((UIElement)sender).Opacity = 1.0;
        }

        private void Image_MouseLeave(object sender, MouseEventArgs e)
        {
            ((UIElement)sender).Opacity = 0.5;
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            App.Device.Stop();
        }

        private void btnCW_Click(object sender, RoutedEventArgs e)
        {
            // The device addresses rotators by their position in its Rotators list, so this page's
            // rotator is looked up by index.
            App.Device.GoCW(App.Device.Rotators.IndexOf(Rotator));
        }

        private void btnCCW_Click(object sender, RoutedEventArgs e)
        {
            App.Device.GoCCW(App.Device.Rotators.IndexOf(Rotator));
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Hides the CW and CCW captions when the control is narrower than 200 units; Collapsed
            // also frees their space.
            lblCCW.Visibility = lblCW.Visibility =
                ActualWidth < 200 ? Visibility.Collapsed : Visibility.Visible;
        }

        private void btnGo_Click(object sender, RoutedEventArgs e)
        {
            RotatorDial.GoToTarget();
        }
    }
}
