/*
 * Builds an about box entirely in code. The product name comes from the executing assembly's
 * AssemblyProductAttribute and the version from its assembly name. Both are stacked top to bottom
 * between two logo images in an auto-sizing flow panel, with an OK button last.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace JalviRio.ZalveRex.Rotator
{
    /// <summary>
    /// Product name, version and logos.
    /// </summary>
    public class frmAbout : Form
    {
        public frmAbout()
        {
            var assembly = Assembly.GetExecutingAssembly();
            var product = ((AssemblyProductAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyProductAttribute))).Product;
            Text = "About " + product;
            Icon = Properties.Resources.logo_rotator;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            // AutoSize with GrowAndShrink makes the form take the panel's size, which in turn
            // follows its images and labels, so no size is set anywhere.
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            var layout = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(10) };
            layout.Controls.Add(new PictureBox { Image = Properties.Resources.logo_signature, SizeMode = PictureBoxSizeMode.AutoSize });
            layout.Controls.Add(new Label { Text = product, AutoSize = true, Font = new Font(Font, FontStyle.Bold) });
            layout.Controls.Add(new Label { Text = "Version " + assembly.GetName().Version, AutoSize = true });
            layout.Controls.Add(new PictureBox { Image = Properties.Resources._bratalin_logo, SizeMode = PictureBoxSizeMode.AutoSize });
            // Giving the button DialogResult.OK closes a modal showing without a click handler,
            // and AcceptButton lets Enter do the same.
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            layout.Controls.Add(ok);
            AcceptButton = ok;
            Controls.Add(layout);
        }
    }
}
