/*
 * Dialog for a rotator's limits, offset and per-direction azimuth corrections, loaded from the
 * device's stored corrections. Each TextBox in correctionGrid holds its nominal azimuth in Tag.
 * With four points only the boxes whose names end in "4" are used. Each box shows the nominal
 * azimuth minus the stored correction and is clamped to within CMAX of that azimuth. On confirm
 * the boxes are turned back into the Corrections array.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace JalviRio.ZalveRex.Rotator
{
    /// <summary>
    /// Interaction logic for DeviceConfig.xaml
    /// </summary>
    public partial class DeviceConfig : Window
    {
        public Client.Device Device { get; set; }
        public Client.Rotator Rotator { get; set; }

        public bool CorrectionActive { get { return chkActive.IsChecked.Value; } }
        public int[] Corrections { get; set; }
        /// <summary>
        /// Largest allowed deviation from a box's nominal azimuth: 89 with four points (90 degree
        /// spacing) and 44 with eight (45 degree spacing).
        /// </summary>
        public int CMAX { get { return cmbPositions.SelectedIndex == 0 ? 89 : 44; } }

        public DeviceConfig( Client.Device device, Client.Rotator rotator )
        {
            this.Device = device;
            this.Rotator = rotator;
            InitializeComponent();
            DataContext = rotator;
            chkActive.IsChecked = false;
            try {
                // Any failure here, such as no stored entry for this rotator number, is swallowed
                // and leaves the default controls with correction inactive.
                var rc = device.GetCorrections()[rotator.Number];
                cmbPositions.SelectedIndex = rc.Positions == Client.RotatorCorrection.CorrectionPositions.Four ? 0 : 1;
                foreach( TextBox txt in this.correctionGrid.Children.OfType<TextBox>() ) {
                    int az = int.Parse( (string)txt.Tag );
                    if( rc.Positions == Client.RotatorCorrection.CorrectionPositions.Eight 
                        || rc.Positions == Client.RotatorCorrection.CorrectionPositions.Four && txt.Name.EndsWith( "4" ) ) {
                        // Index of the stored correction: with eight points az 135 gives 3, and
                        // with four points az 270 gives 3.
                        int i = az / (rc.Positions == Client.RotatorCorrection.CorrectionPositions.Eight ? 45 : 90 );
                        int c = -rc.Corrections[i];
                        // Wraps at north: a stored correction of 3 at az 0 gives c = -3, so the
                        // box shows 357 rather than -3.
                        if( az == 0 && c < 0 )
                            txt.Text = (360 + c).ToString();
                        else
                            txt.Text = (az + c).ToString();
                    }
                    else {
                        // Unused boxes keep their nominal azimuth, so they start at zero
                        // correction if the point count is changed.
                        txt.Visibility = Visibility.Hidden;
                        txt.Text = az.ToString();
                    }
                }
                chkActive.IsChecked = rc.IsActive;
            } catch {
            }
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
            try {
                int ccw = int.Parse( txtLimitCCW.Text );
                int cw = int.Parse( txtLimitCW.Text );
                int offset = int.Parse( txtOffset.Text );
                const int BORDER = 180;
                // Limits must be 0 to 359 and must differ, and the offset must be -180 to 180. A
                // non-numeric limit or offset throws, and the empty catch leaves the dialog open
                // with no message.
                if( (ccw >= 0 && ccw < 360) && (cw >= 0 && cw < 360) && (ccw != cw) && (offset >= -BORDER && offset <= BORDER ) ) {
                    bool eightPoints = cmbPositions.SelectedIndex == 1;
                    // Element 0 is the active flag and element 1 the point count, followed by one
                    // correction per used box in child order; four points give 6 elements.
                    this.Corrections = new int[2 + (eightPoints ? 8 : 4)];
                    this.Corrections[0] = chkActive.IsChecked.Value ? 1 : 0;
                    this.Corrections[1] = eightPoints ? 8 : 4;
                    int index = 2;
                    foreach( TextBox txt in this.correctionGrid.Children.OfType<TextBox>() ) {
                        int az = int.Parse( (string)txt.Tag );
                        if( eightPoints ||
                            (!eightPoints && txt.Name.EndsWith( "4" ) ) ) {
                            int b;
                            if( !int.TryParse( txt.Text, out b ) ) b = az;
                            b -= az;

                            // Undoes the north wrap: entering 357 at az 0 gives b = 357, then -3,
                            // which is stored as 3 and matches what the constructor shows.
                            if( az == 0 && b > 180 )
                                b -= 360;
                            this.Corrections[index++] = -b;
                        }
                    }
                    this.DialogResult = true;
                }
                else {
                    ToolTip tip = new ToolTip();
                    tip.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
                    tip.StaysOpen = false;

                    // Limits are checked first, so if both are wrong only the limits tip appears.
                    if( (ccw < 0 || ccw > 359 || cw < 0 || cw > 359 || ccw == cw) ) {
                        txtLimitCCW.ToolTip = tip;
                        tip.PlacementTarget = txtLimitCCW;
                        tip.Content = "Limits values must differ and be between 0 and 359 degrees!";
                    }
                    else if( offset < -BORDER || offset > BORDER ) {
                        txtOffset.ToolTip = tip;
                        tip.PlacementTarget = txtOffset;
                        tip.Content = "Offset value must be between -180 and 180 degrees!";

                    }
                    tip.IsOpen = true;
                }
            }
            catch {
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Clamps a box's text to within CMAX of its nominal azimuth and wraps values around north
        /// for the az 0 box.
        /// </summary>
        private void TextBox_LostFocus( object sender, RoutedEventArgs e )
        {
            TextBox txt = (TextBox)sender;
            int az = int.Parse( (string)txt.Tag );
            int newaz;
            // Text that cannot be parsed resets to the nominal azimuth.
            if( !int.TryParse( txt.Text, out newaz ) ) newaz = az;

            // For the north box, values above 180 or below 0 are measured from 360: -10 becomes
            // 350 against 360, a difference of -10.
            if( az == 0 && (newaz > 180 || newaz < 0 ) ) {
                az = 360;
                if( newaz < 0 ) newaz += 360;
            }
            int dif = newaz - az;
            bool neg = dif < 0;
            // Example with four points: az 90 entered as 200 gives a difference of 110, which is
            // cut to 90 + 89 = 179.
            if( Math.Abs( dif ) > CMAX )
                newaz = az + CMAX * (neg ? -1 : 1);
            // Brings north values back into 0..359, so 360 entered at az 0 ends up as 0.
            if( (az == 0 || az == 360) && (newaz >= 360) )
                newaz -= 360;

            txt.Text = newaz.ToString();
        }

        private void TextBox_GotFocus( object sender, RoutedEventArgs e )
        {
            TextBox txt = (TextBox)sender;
            txt.SelectAll();
        }

        private void TextBox_KeyDown( object sender, KeyEventArgs e )
        {
            if( e.Key == Key.Return )
                MoveToNextUIElement( e );
        }

        /// <summary>
        /// Moves keyboard focus to the next focusable element.
        /// </summary>
        /// <param name="e"></param>
        private void MoveToNextUIElement( KeyEventArgs e )
        {
            // Creating a FocusNavigationDirection object and setting it to a
            // local field that contains the direction selected.
            FocusNavigationDirection focusDirection = FocusNavigationDirection.Next;

            // MoveFocus takes a TraveralReqest as its argument.
            TraversalRequest request = new TraversalRequest( focusDirection );

            // Gets the element with keyboard focus.
            UIElement elementWithFocus = Keyboard.FocusedElement as UIElement;

            // Change keyboard focus.
            if( elementWithFocus != null ) {
                // Handled is set only if focus actually moved; otherwise the Return key keeps
                // routing.
                if( elementWithFocus.MoveFocus( request ) ) {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Re-clamps every box against the new CMAX before changing visibility, so going from four
        /// to eight points can tighten existing entries.
        /// </summary>
        private void cmbPositions_SelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            int i = cmbPositions.SelectedIndex;
            foreach( TextBox txt in this.correctionGrid.Children.OfType<TextBox>() ) {
                TextBox_LostFocus( txt, new RoutedEventArgs() );
                txt.Visibility = i == 1 || (i == 0 && txt.Name.EndsWith("4") )? Visibility.Visible : Visibility.Hidden;
                // A hidden box that shows 0 is reset to its nominal azimuth, which means zero
                // correction.
                if( txt.Visibility == Visibility.Hidden && txt.Text == "0" ) {
                    int az = int.Parse( (string)txt.Tag );
                    txt.Text = az.ToString();
                }
            }
        }
    }
}
