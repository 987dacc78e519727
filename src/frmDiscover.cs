/*
 * A 200 ms WinForms timer drains whatever datagrams have arrived, running on the UI thread so the
 * list box is filled without cross-thread calls. Each valid announcement becomes a
 * DiscoveredDevice keyed by sender address plus announced port. Choosing an entry closes the
 * dialog with OK. Closing the form in any way disposes the timer and the socket.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;

namespace JalviRio.ZalveRex.Rotator
{
    /// <summary>
    /// Lists the controllers that announce themselves (|D&lt;port&gt; &lt;name&gt;) on UDP port
    /// 9006; OK hands the chosen one back in Device.
    /// </summary>
    public class frmDiscover : Form
    {
        public class DiscoveredDevice
        {
            public string Name { get; set; }
            /// <summary>
            /// The announcer's address with the TCP port it announced.
            /// </summary>
            public IPEndPoint EndPoint { get; set; }

            public override string ToString()
            {
                return Name + " - " + EndPoint;
            }
        }

        public DiscoveredDevice Device { get; private set; }

        private readonly UdpClient udp = new UdpClient();
        private readonly ListBox listDevices = new ListBox { Name = "listDevices", Dock = DockStyle.Fill };

        public frmDiscover()
        {
            Text = "Discover devices";
            Icon = Properties.Resources.logo_rotator;
            StartPosition = FormStartPosition.CenterScreen;
            var ok = new Button { Name = "btnOK", Text = "OK", Dock = DockStyle.Bottom };
            ok.Click += (ss, ee) => Choose();
            listDevices.DoubleClick += (ss, ee) => Choose();
            Controls.Add(listDevices);
            Controls.Add(ok);
            Controls.Add(new Label { Text = "Searching for devices on the network...", Dock = DockStyle.Top });

            // ReuseAddress is set before Bind so the port can still be bound when another socket
            // on this machine already holds 9006.
            udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            udp.Client.Bind(new IPEndPoint(IPAddress.Any, 9006));
            var timer = new Timer { Interval = 200, Enabled = true };
            timer.Tick += (ss, ee) => Receive();
            FormClosed += (ss, ee) =>
            {
                timer.Dispose();
                udp.Close();
            };
        }

        private void Receive()
        {
            // Available is checked first because Receive blocks, so a tick never waits on the
            // network.
            while (udp.Available > 0)
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                // Splitting into at most two parts keeps spaces inside the name; for example
                // "|D9000 Tower A" gives port 9000 and name "Tower A".
                var words = Encoding.ASCII.GetString(udp.Receive(ref from)).Split(new[] { ' ' }, 2);
                int port;
                if (!words[0].StartsWith("|D") || !int.TryParse(words[0].Substring(2), out port))
                    continue;
                var found = new DiscoveredDevice { Name = words.Length > 1 ? words[1] : "", EndPoint = new IPEndPoint(from.Address, port) };
                // IPEndPoint.Equals compares address and port. A controller that keeps announcing
                // is therefore listed once, while two on one host with different ports both
                // appear.
                if (!listDevices.Items.Cast<DiscoveredDevice>().Any(it => it.EndPoint.Equals(found.EndPoint)))
                    listDevices.Items.Add(found);
            }
        }

        private void Choose()
        {
            // With nothing selected, OK or a double-click on empty space does nothing and the
            // dialog stays open.
            if (listDevices.SelectedItem == null)
                return;
            Device = (DiscoveredDevice)listDevices.SelectedItem;
            DialogResult = DialogResult.OK;
        }
    }
}
