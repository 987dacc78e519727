/*
 * Code-behind for a user control that only loads its XAML-defined content and adds no behavior of
 * its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace JalviRio.ZalveRex.Rotator.Controls
{
    /// <summary>
    /// Логика взаимодействия для ConnectItem.xaml
    /// </summary>
    public partial class ConnectItem : UserControl
    {
        public ConnectItem()
        {
            InitializeComponent();
        }
    }
}
