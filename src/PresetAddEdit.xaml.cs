using System.Windows;
using System.Windows.Input;

using JalviRio.ZalveRex.Rotator.Client;

namespace JalviRio.ZalveRex.Rotator
{
    /// <summary>
    /// Interaction logic for PresetAddEdit.xaml
    /// </summary>
    public partial class PresetAddEdit : Window
    {
        public Preset Preset { get; set; }

        /// <summary>
        /// Edits the preset it is given in place; callers hand it a copy.
        /// </summary>
        public PresetAddEdit( Preset preset )
        {
            this.Preset = preset;
            InitializeComponent();
            DataContext = Preset;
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

        /// <summary>
        /// Closes only for a whole-number azimuth 0..359.
        /// </summary>
        private void Button_Click( object sender, RoutedEventArgs e )
        {
            int azimuth;
            if( int.TryParse( Preset.Azimuth, out azimuth ) && azimuth >= 0 && azimuth < 360 )
                this.DialogResult = true;
            else
                txtAzimuth.SelectAll();
        }

        /// <summary>
        /// A null Name with a false result tells the caller to remove the preset.
        /// </summary>
        private void Button_Delete( object sender, RoutedEventArgs e )
        {
            Preset.Name = null;
            this.DialogResult = false;
        }
    }
}
