using System.Drawing;
using System.Windows.Forms;
using JalviRio.ZalveRex.Rotator.Classes;

namespace JalviRio.ZalveRex.Rotator
{
    /// <summary>
    /// Shows an InfoNetwork's rows, grouped by category, in a read-only property grid.
    /// </summary>
    public class frmProperties : Form
    {
        public frmProperties(string title, InfoNetwork info)
        {
            Text = title;
            Icon = Properties.Resources.logo_rotator;
            Size = new Size(400, 450);
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(new PropertyGrid { Dock = DockStyle.Fill, ToolbarVisible = false, SelectedObject = info });
        }
    }
}
