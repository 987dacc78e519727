/*
 * Draws one rotator as a circular gauge: a main needle at the current azimuth, a secondary needle
 * for the other rotator, green ranges from the rotation limits, and a target marker the user can
 * drag or click. RefreshData rebuilds every visual from the Rotator and App.Device state, and it
 * is called by the constructor, by both timers, by marker changes and from outside. Setting the
 * marker starts a three-second countdown, and the marker hides when it expires unless a rotation
 * has started meanwhile. While rotating, a blink timer alternates the range colour and the marker
 * follows Rotator.Target. A double-click sends the marker angle to the device or stops a running
 * move. A right-click loads or resets a background image shared by all dials of the device.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DevExpress.Xpf.Gauges;
using JalviRio.ZalveRex.Rotator.Classes;
using Color = System.Windows.Media.Color;
using MessageBox = System.Windows.MessageBox;
using UserControl = System.Windows.Controls.UserControl;

namespace JalviRio.ZalveRex.Rotator.Controls
{
    /// <summary>
    /// Interaction logic for RotatorDial.xaml
    /// </summary>
    public partial class RotatorDial: UserControl
    {
        private Client.Device Device { get; set; }
        private Client.Rotator Rotator { get; set; }
        /// <summary>
        /// Index in App.Device.Rotators of the other rotator, whose azimuth the secondary needle
        /// shows: 1 when this rotator is first, otherwise 0.
        /// </summary>
        private int SecondaryIndex { get; set; }
        private RotatorItemPage ParentPage { get; set; }

        /// <summary>
        /// One-shot countdown: its tick disables the timer, so it fires once per Start.
        /// </summary>
        private System.Windows.Forms.Timer MarkerTimer {get;set;}

        private List<ArcScaleRange> Ranges { get; set; }

        private System.Windows.Forms.Timer BlinkTimer { get; set; }

        /// <summary>
        /// Flipped on each blink tick to pick between the two greens.
        /// </summary>
        private bool alternate;

        /// <summary>
        /// Shared by both ranges, so one Fill change recolours them together.
        /// </summary>
        private DefaultArcScaleRangePresentation RangePresentation = new DefaultArcScaleRangePresentation() { Fill = Brushes.Green };

        public RotatorDial(Client.Device device, Client.Rotator rotator, RotatorItemPage parentPage)
        {
            Device = device;
            Rotator = rotator;
            // Lets the background-image handler reach every dial through Device.Rotators.
            Rotator.Dial = this;
            ParentPage = parentPage;

            MarkerTimer = new System.Windows.Forms.Timer { Interval = 3000, Enabled = false };
            MarkerTimer.Tick += (ss, ee) =>
                {
                    mainMarker.Visible = false;
                    MarkerTimer.Enabled = false;
                    RefreshData();
                };

            BlinkTimer = new System.Windows.Forms.Timer { Interval = 500, Enabled = false };
            BlinkTimer.Tick += (ss, ee) =>
                {
                    alternate = !alternate;
                    RangePresentation.Fill = alternate ? Brushes.YellowGreen : Brushes.Green;
                };

            // Must run before mainArc is used below, since mainArc comes from the XAML.
            InitializeComponent();

            // Two ranges are needed because the span between the limits may wrap through 0; the
            // second is shown only in that case.
            Ranges = new List<ArcScaleRange>();
            RangeOptions options = new RangeOptions { Thickness = 15 };
            Ranges.Add(new ArcScaleRange
                           {
                               StartValue = new RangeValue(0),
                               EndValue = new RangeValue(0),
                               Options = options,
                               Presentation = RangePresentation,
                               Visible = true
                           });
            Ranges.Add(new ArcScaleRange
            {
                StartValue = new RangeValue(0),
                EndValue = new RangeValue(0),
                Options = options,
                Presentation = RangePresentation,
                Visible = false
            });
            mainArc.Ranges.Add(Ranges[0]);
            mainArc.Ranges.Add(Ranges[1]);

            SecondaryIndex = App.Device.Rotators.IndexOf(Rotator) == 0 ? 1 : 0;
            // An unreadable path or file is swallowed and leaves backImage unchanged.
            try
            {
                if (Device.BackgroundImage != null)
                    backImage.ImageSource = new BitmapImage(new Uri(Device.BackgroundImage));
            }
            catch
            {
                
            }
            RefreshData();
        }

        public void RefreshData()
        {
            // CW below CCW means the span wraps through 0. For example, CW=90 and CCW=270 paints 0
            // to 90 and then from 270 onward to a percent end value.
            if (Rotator.Limit_CW < Rotator.Limit_CCW)
            {
                Ranges[0].StartValue = new RangeValue(0, RangeValueType.Percent);
                Ranges[0].EndValue = new RangeValue(Rotator.Limit_CW, RangeValueType.Absolute);
                Ranges[1].StartValue = new RangeValue(Rotator.Limit_CCW, RangeValueType.Absolute);
                Ranges[1].EndValue = new RangeValue(150, RangeValueType.Percent);
                Ranges[1].Visible = true;
            }
            else
            {
                Ranges[0].StartValue = new RangeValue(Rotator.Limit_CW, RangeValueType.Absolute);
                Ranges[0].EndValue = new RangeValue(Rotator.Limit_CCW, RangeValueType.Absolute);
                Ranges[1].Visible = false;
            }

            mainNeedle.Value = Rotator.Azimuth;
            secondaryNeedle.Value = App.Device.Rotators[SecondaryIndex].Azimuth;
            // 999 marks an unknown azimuth, so the needle is hidden.
            secondaryNeedle.Visible = (App.Device.Rotators[SecondaryIndex].Azimuth != 999);
            // With only one tab left in the TabControl, for example after the second rotator was
            // moved to its own window, there is no second rotator to show.
            if (ParentPage.Parent != null)
            {
                RotatorItem tabitem = (RotatorItem) ParentPage.Parent;
                if (tabitem.Parent != null && ((TabControl) tabitem.Parent).Items.Count == 1)
                    secondaryNeedle.Visible = false;
            }

            // While the countdown runs and the rotator is idle, the label shows the pending marker
            // angle instead of the azimuth, in a different green. D3 pads the value, so 7 shows as
            // "007°".
            if (Rotator.Azimuth != 999)
                labelAzimuth.Content = String.Format("{0:D3}°", ((MarkerTimer.Enabled && !Rotator.IsRotating) ? (int)mainMarker.Value : Rotator.Azimuth));
            else
                labelAzimuth.Content = "---°";
            labelAzimuth.Foreground = (MarkerTimer.Enabled && !Rotator.IsRotating) ? new SolidColorBrush(Color.FromArgb(255, 0, 166, 79)) : Brushes.Green;

            if (Rotator.IsRotating)
            {
                BlinkTimer.Enabled = true;
            }
            else
            {
                BlinkTimer.Enabled = false;
                RangePresentation.Fill = Brushes.Green;
            }

            // During a move the marker tracks the target and the countdown is stopped so it does
            // not hide it. When idle, the marker stays only while a countdown runs.
            if (Rotator.IsRotating && Rotator.Target != 999)
            {
                mainMarker.Value = Rotator.Target;
                mainMarker.Visible = true;
                MarkerTimer.Enabled = false;
            }
            else if(!MarkerTimer.Enabled)
                mainMarker.Visible = false;

            mainNeedle.Visible = (Rotator.Azimuth != 999);
        }

        /// <summary>
        /// Stops both timers, which would otherwise keep ticking and refreshing this dial.
        /// </summary>
        public void Close()
        {
            BlinkTimer.Enabled = MarkerTimer.Enabled = false;
        }

        /// <summary>
        /// While rotating, any user change is undone by snapping the marker back to Target. An
        /// angle CanRotate rejects hides the marker. An accepted angle restarts the countdown:
        /// disabling first resets its interval.
        /// </summary>
        private void ArcScaleMarker_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (Rotator.IsRotating)
            {
                mainMarker.Value = Rotator.Target;
                SetTarget(Rotator.Target);
            }
            else if(!Rotator.CanRotate((int)e.NewValue))
            {
                mainMarker.Visible = false;
                MarkerTimer.Enabled = false;
                RefreshData();
            }
            else
            {
                SetTarget(e.NewValue);
                MarkerTimer.Enabled = false;
                MarkerTimer.Start();
                mainMarker.Visible = (Rotator.Azimuth != 999);
                RefreshData();
            }
        }


        /// <summary>
        /// Acts as a toggle: an idle rotator with a visible marker is sent to the marker angle, and
        /// a rotating one is stopped.
        /// </summary>
        public void GoToTarget()
        {
            if (mainMarker.Visible && !Rotator.IsRotating)
                App.Device.GoTo(App.Device.Rotators.IndexOf(Rotator), (int)mainMarker.Value);

            if (Rotator.IsRotating)
                App.Device.Stop();
        }

        private void SetTarget(double angle)
        {
            // Converts the angle to canvas coordinates on a 180 px radius around (185,185), with
            // 0° at the top and angles growing clockwise. For example, 0° gives left 185, top 5,
            // and 90° gives left 365, top 185.
            var left = 180 * (Math.Cos(((angle - 90) * Math.PI / 180))) + 185;
            var top = 180 * (Math.Sin(((angle - 90) * Math.PI / 180))) + 185;
            Canvas.SetTop(targetMarker, top);
            Canvas.SetLeft(targetMarker, left);
        }


        private void Canvas_LeftButtonMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                Point p = e.GetPosition((Canvas) sender);
                // Inverse of SetTarget, measured from the point (200,200) on the canvas.
                double deltaX = p.X - 185 - 15;
                double deltaY = p.Y - 185 - 15;

                var radians = Math.Atan2(deltaY, deltaX);

                // Atan2 returns -180..180 degrees, and adding 90 puts 0 at the top. Straight up
                // gives -90+90=0; up-left gives -135+90=-45, wrapped below to 315.
                var angle = radians*
                            (180/Math.PI)
                            + 90;
                if (angle < 0)
                    angle = 360 + angle;
                mainMarker.Value = (int) angle;
                // Re-raises the click on mainGauge so its handler can detect a double-click.
                mainGauge.RaiseEvent(e);
            }
            e.Handled = true;
        }

        private void mainGauge_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
                GoToTarget();
            e.Handled = true;
        }

        private void UserControl_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void UserControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Shift plus right-click resets every dial to the built-in world image without asking.
        /// </summary>
        private void UserControl_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftShift))
            {
                Device.BackgroundImage = null;
                foreach (var rotator in Device.Rotators)
                    ((RotatorDial)rotator.Dial).backImage.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/RotatorGeniusDesktop;component/Resources/image_world.png"));
                Configuration.Current.Save();
                return;
            }

            if (MessageBox.Show("Do you want to load new background image?", "Background image", MessageBoxButton.YesNo,
                                MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;
            System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog { Filter = "Image files (*.png)|*.png" };
            if (fileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;

            // A file that fails to load falls back to the built-in image. The configuration is
            // saved either way.
            try
            {
                Device.BackgroundImage = fileDialog.FileName;
                foreach (var rotator in Device.Rotators)
                    ((RotatorDial) rotator.Dial).backImage.ImageSource =
                        new BitmapImage(new Uri(Device.BackgroundImage));
            }
            catch
            {
                Device.BackgroundImage = null;
                foreach (var rotator in Device.Rotators)
                    ((RotatorDial) rotator.Dial).backImage.ImageSource =
                        new BitmapImage(
                            new Uri(@"pack://application:,,,/RotatorGeniusDesktop;component/Resources/image_world.png"));
            }

            Configuration.Current.Save();
        }

        private void labelAzimuth_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the azimuth label opens a dialog for typing an azimuth, except while
            // rotating or limited.
            if (Rotator.IsRotating || Rotator.Limited)
                return;
            var command = new DeviceCommand(App.Device, Rotator);
            if (command.ShowDialog() == true)
            {
                try
                {
                    // Non-numeric input is dropped silently, and an azimuth CanRotate rejects is
                    // ignored.
                    int azimuth = int.Parse(command.lblAzimuth.Text);
                    if (Rotator.CanRotate(azimuth))
                        Device.GoTo(App.Device.Rotators.IndexOf(Rotator), azimuth);
                }
                catch
                {
                    return;
                }
            }
        }
    }
}
