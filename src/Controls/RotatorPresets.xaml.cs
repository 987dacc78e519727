/*
 * Shows the current device's presets as a horizontal strip of clickable labels and lets the user
 * aim at, move to, edit, delete or add presets. Initialize must run first, because every handler
 * reads Parent. Each label carries its Preset in Tag; the handlers read it back, parse its string
 * Azimuth with int.Parse and call Parent. After any change the strip is rebuilt on every form in
 * Device.ActiveForms and the configuration is saved, so all open windows show the same list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using JalviRio.ZalveRex.Rotator.Classes;
using JalviRio.ZalveRex.Rotator.Client;

namespace JalviRio.ZalveRex.Rotator.Controls
{
    /// <summary>
    /// Логика взаимодействия для RotatorPresets.xaml
    /// </summary>
    public partial class RotatorPresets : UserControl
    {
        private Device Parent { get; set; }

        public RotatorPresets()
        {
            InitializeComponent();
        }

        public void Initialize(Device parent)
        {
            Parent = parent;
            RefreshPresets();
        }

        private void RefreshPresets()
        {
            presetStack.Children.Clear();
            // Creates the list on first use so that later adds and removes have a list to work on.
            if (Parent.CurrentDevice.Presets == null) Parent.CurrentDevice.Presets = new List<Preset>();
            foreach (var preset in Parent.CurrentDevice.Presets)
            {
                var labelPreset = new Label
                {
                    Content = new PresetLabel(preset.Name, preset.Azimuth),
                    Tag = preset,
                    Margin = new Thickness(0, 0, 5, 0),
                    VerticalContentAlignment = VerticalAlignment.Center,
                    FontSize = 20,
                    FontWeight = FontWeights.Bold,
                    Cursor = Cursors.Hand
                };
                labelPreset.MouseEnter += Label_MouseEnter;
                labelPreset.MouseLeave += Label_MouseLeave;
                labelPreset.MouseLeftButtonDown += Label_MouseLeftButtonDown;
                labelPreset.MouseRightButtonDown += Label_MouseRightButtonDown;
                labelPreset.MouseDoubleClick += Label_MouseDoubleClick;
                presetStack.Children.Add(labelPreset);
            }
        }

        private void Label_MouseEnter(object sender, MouseEventArgs e)
        {
            var label = (Label)sender;
            var preset = (Preset)label.Tag;
            var rotator = Parent.CurrentRotator.Rotator;
            // Blue means the preset is reachable: the rotator is not Limited, its azimuth is not
            // 999 and CanRotate accepts the parsed preset azimuth; otherwise the label turns
            // orange-red.
            label.Background =
                !(rotator.Limited || rotator.Azimuth == 999 || !rotator.CanRotate(int.Parse(preset.Azimuth)))
                    ? Brushes.LightSkyBlue
                    : Brushes.OrangeRed;
        }

        private void Label_MouseLeave(object sender, MouseEventArgs e)
        {
            ((Label)sender).Background = Brushes.Transparent;
        }

        private void Label_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var label = (Label)sender;
            var preset = (Preset)label.Tag;
            // A single click only sets the target; a double click calls GoTo instead.
            Parent.SetTarget(int.Parse(preset.Azimuth));
        }

        private void Label_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var label = (Label)sender;
            var preset = (Preset)label.Tag;
            // The dialog edits a clone, so cancelling leaves the stored preset untouched; only a
            // true result copies Name and Azimuth back.
            var currentPreset = preset.Clone();
            var result = new PresetAddEdit(currentPreset).ShowDialog();
            if (result == true)
            {
                preset.Name = currentPreset.Name;
                preset.Azimuth = currentPreset.Azimuth;
                RefreshAllPresets();
                Configuration.Current.Save();
            }
            else if (result == false && currentPreset.Name == null)
            {
                // A false result with a null Name on the clone removes the preset from the
                // device's list.
                Parent.CurrentDevice.Presets.Remove(preset);
                RefreshAllPresets();
                Configuration.Current.Save();
            }
        }

        private void Label_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var label = (Label)sender;
            var preset = (Preset)label.Tag;
            Parent.GoTo(int.Parse(preset.Azimuth));
        }

        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scrollViewer = sender as ScrollViewer;
            // Wheel up scrolls left and wheel down scrolls right; marking the event handled stops
            // the default vertical scrolling.
            if (e.Delta > 0) scrollViewer.LineLeft();
            else scrollViewer.LineRight();
            e.Handled = true;
        }

        private void PresetsMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A new preset starts at the rotator's current azimuth and is added only when the
            // dialog returns true.
            var currentPreset = new Preset
            {
                Azimuth = Parent.CurrentRotator.Rotator.Azimuth.ToString()
            };
            var edit = new PresetAddEdit(currentPreset);
            if (edit.ShowDialog() == true)
            {
                Parent.CurrentDevice.Presets.Add(currentPreset);
                RefreshAllPresets();
                Configuration.Current.Save();
            }
        }

        private void RefreshAllPresets()
        {
            // Rebuilds the preset panel of each active form, including this one.
            foreach (var item in Device.ActiveForms.Select(it => it.presetPanel)) item.RefreshPresets();
        }

        /// <summary>
        /// The header label reads Add while hovered and Presets otherwise.
        /// </summary>
        private void Label_MouseEnter_1(object sender, MouseEventArgs e)
        {
            ((Label)sender).Content = "Add";
        }

        private void Label_MouseLeave_1(object sender, MouseEventArgs e)
        {
            ((Label)sender).Content = "Presets";
        }
    }
}
