/*
 * Shows a preset's name and its azimuth with a degree sign appended, both set once when the label
 * is constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace JalviRio.ZalveRex.Rotator.Controls
{
	/// <summary>
	/// Interaction logic for PresetLabel.xaml
	/// </summary>
	public partial class PresetLabel : UserControl
	{
		public PresetLabel(string name, string azimuth)
		{
			InitializeComponent();
			this.lblName.Content = name;
			this.lblAz.Content = azimuth + "°";
        }
	}
}
