/*
 * The firmware file is read on the UI thread, then uploaded from a background thread.
 * ConnectBootLoader retries the TCP connection, and Upload sends the header and the bytes in
 * 1024-byte chunks. It then reads the reply up to a carriage return and compares it with a sum
 * computed locally. Progress and the final message go back through BeginInvoke. The uploading flag
 * is set before the thread starts and cleared only in the final UI callback, so the controls stay
 * disabled and the form stays open for the whole upload.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace JalviRio.ZalveRex.Rotator
{
    /// <summary>
    /// Uploads a firmware file to the device's boot loader (|F&lt;size&gt; and the bytes; the
    /// device answers |F&lt;byte sum modulo 65536&gt;) and reports whether the sums match.
    /// </summary>
    public class frmUpgrade : Form
    {
        private readonly Client.Device device;
        private readonly TextBox txtFile = new TextBox { Name = "txtFile", Width = 300 };
        private readonly Button btnBrowse = new Button { Text = "...", Width = 30 };
        private readonly Button btnUpgrade = new Button { Name = "btnUpgrade", Text = "Upgrade" };
        private readonly ProgressBar progress = new ProgressBar { Width = 340 };
        private readonly Label lblStatus = new Label { Name = "lblStatus", Width = 340, Height = 40, Text = "Choose the firmware file." };
        private bool uploading;

        public frmUpgrade(Client.Device device)
        {
            this.device = device;
            Text = "Upgrade firmware - " + device.Address;
            Icon = Properties.Resources.logo_rotator;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            var layout = new FlowLayoutPanel { FlowDirection = FlowDirection.LeftToRight, AutoSize = true, Width = 360, Padding = new Padding(5) };
            layout.Controls.AddRange(new Control[] { txtFile, btnBrowse, progress, lblStatus, btnUpgrade });
            layout.SetFlowBreak(btnBrowse, true);
            layout.SetFlowBreak(progress, true);
            layout.SetFlowBreak(lblStatus, true);
            Controls.Add(layout);
            btnBrowse.Click += (ss, ee) =>
            {
                var dialog = new OpenFileDialog { Filter = "Firmware files (*.bin)|*.bin|All files (*.*)|*.*" };
                if (dialog.ShowDialog() == DialogResult.OK)
                    txtFile.Text = dialog.FileName;
            };
            btnUpgrade.Click += (ss, ee) => Upgrade();
            // The boot loader takes only one upload, so the form stays open until it has ended.
            FormClosing += (ss, ee) => ee.Cancel = uploading;
        }

        private void Upgrade()
        {
            byte[] firmware;
            try
            {
                // A missing or unreadable path only shows the exception text; nothing has been
                // disabled yet, so the user can retry at once.
                firmware = File.ReadAllBytes(txtFile.Text);
            }
            catch (Exception ex)
            {
                lblStatus.Text = ex.Message;
                return;
            }
            uploading = true;
            btnUpgrade.Enabled = btnBrowse.Enabled = txtFile.Enabled = false;
            // The bar counts bytes, so the value set after each chunk never exceeds this maximum.
            progress.Maximum = firmware.Length;
            lblStatus.Text = "Connecting to the boot loader...";
            new Thread(() => Upload(firmware)) { IsBackground = true }.Start();
        }

        private void Upload(byte[] firmware)
        {
            string result;
            try
            {
                using (var client = ConnectBootLoader())
                {
                    var stream = client.GetStream();
                    var header = Encoding.ASCII.GetBytes("|F" + firmware.Length + "\r");
                    stream.Write(header, 0, header.Length);
                    for (int sent = 0; sent < firmware.Length; )
                    {
                        // For example, a 2500-byte file goes out as 1024, 1024 and 452 bytes.
                        int chunk = Math.Min(1024, firmware.Length - sent);
                        stream.Write(firmware, sent, chunk);
                        sent += chunk;
                        // The lambda captures the single loop variable sent, so it shows the count
                        // at the moment the UI thread runs it, which may already include later
                        // chunks.
                        BeginInvoke((Action)(() => { progress.Value = sent; lblStatus.Text = "Uploading..."; }));
                    }
                    var answer = new StringBuilder();
                    // Reading stops at a carriage return or at the end of the stream, so a device
                    // that closes without answering yields an empty reply and the mismatch
                    // message.
                    for (int b = stream.ReadByte(); b >= 0 && b != '\r'; b = stream.ReadByte())
                        answer.Append((char)b);
                    // For example, bytes 200, 100 and 5 sum to 305, giving an expected reply of
                    // |F305; the modulo keeps the sum in the 16-bit range the reply carries.
                    string expected = "|F" + firmware.Sum(it => it) % 65536;
                    result = answer.ToString() == expected
                        ? "The firmware was upgraded successfully."
                        : "The upgrade failed: the device answered " + answer + " where " + expected + " was expected.";
                }
            }
            catch (Exception ex)
            {
                // Connection failures, timeouts and write errors all end here and are shown in the
                // status label.
                result = "The upgrade failed: " + ex.Message;
            }
            BeginInvoke((Action)(() =>
            {
                uploading = false;
                lblStatus.Text = result;
                btnUpgrade.Enabled = btnBrowse.Enabled = txtFile.Enabled = true;
            }));
        }

        /// <summary>
        /// The device may still be restarting into its boot loader, so refused connections are
        /// retried for 15 seconds.
        /// </summary>
        private TcpClient ConnectBootLoader()
        {
            // Each refused attempt waits 500 ms. Once 15 seconds have passed the exception filter
            // no longer matches, and the SocketException goes on to Upload's catch.
            for (var clock = Stopwatch.StartNew(); ; Thread.Sleep(500))
                try
                {
                    // The 15-second timeouts bound each write and the wait for the reply, so a
                    // silent device ends in an exception rather than a hung thread.
                    return new TcpClient(device.Address, device.Port) { ReceiveTimeout = 15000, SendTimeout = 15000 };
                }
                catch (SocketException) when (clock.Elapsed.TotalSeconds < 15)
                {
                }
        }
    }
}
