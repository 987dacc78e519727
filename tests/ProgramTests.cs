using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using JalviRio.ZalveRex.Rotator.Classes;
using JalviRio.ZalveRex.Rotator;
using Device = JalviRio.ZalveRex.Rotator.Client.Device;
using JalviRio.ZalveRex.Rotator.Client;
using Xunit;

namespace RotatorGeniusDesktop.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void SavesAndLoadsDevicesWithPresetsAndBackground()
        {
            // A fresh folder per run keeps runs apart. The nested directory does not exist yet, so
            // Save has to create it.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string path = Path.Combine(folder, "Rotator Genius", "Configuration.xml");
            try
            {
                // Loading a path with no file must give an empty device list, not fail.
                Configuration.Load(path);
                Assert.Empty(Configuration.Current.Devices);
                var device = new Device { Name = "Mast", Address = "localhost", Port = 9106, BackgroundImage = "/maps/world.png", IsSimulator = true };
                device.Presets = new List<Preset> { new Preset { Name = "Europe", Azimuth = "45" }, new Preset { Name = "Asia", Azimuth = "90" } };
                Configuration.Current.Devices.Add(device);
                Configuration.Current.Save();

                Configuration.Load(path);
                var loaded = Assert.Single(Configuration.Current.Devices);
                Assert.Equal(new object[] { "Mast", "localhost", 9106, "/maps/world.png", true }, new object[] { loaded.Name, loaded.Address, loaded.Port, loaded.BackgroundImage, loaded.IsSimulator });
                Assert.Equal(new[] { "Europe 45", "Asia 90" }, loaded.Presets.Select(it => it.Name + " " + it.Azimuth));
                Assert.DoesNotContain("Rotators", File.ReadAllText(path));
            }
            finally
            {
                // The check is needed because the folder may not exist if the test failed before
                // saving.
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }
    }

    public class InfoNetworkTests
    {
        [Fact]
        public void GivesTheGridOnePropertyPerRow()
        {
            var info = new InfoNetwork();
            info.Add(new InfoNetworkitem { Category = "eth0", Name = "IP address", Description = "Interface IPv4 address", Value = "127.0.0.2" });
            info.Add(new InfoNetworkitem { Category = "eth1", Name = "IP address", Description = "Interface IPv4 address", Value = "127.0.0.3" });
            info.Add(new InfoNetworkitem { Category = "eth1", Name = "Subnet mask", Description = "Interface subnet mask", Value = "255.0.0.0" });
            // InfoNetwork must expose one descriptor per added item in insertion order, so the
            // repeated name "IP address" stays as two rows.
            var properties = TypeDescriptor.GetProperties(info).Cast<PropertyDescriptor>().ToList();
            Assert.Equal(new[] { "eth0", "eth1", "eth1" }, properties.Select(it => it.Category));
            Assert.Equal(new[] { "IP address", "IP address", "Subnet mask" }, properties.Select(it => it.DisplayName));
            Assert.Equal(new object[] { "127.0.0.2", "127.0.0.3", "255.0.0.0" }, properties.Select(it => it.GetValue(info)));
            Assert.All(properties, it => Assert.True(it.IsReadOnly));
        }
    }

    /// <summary>
    /// The Windows Forms dialogs, shown for real (under Xvfb on Linux).
    /// </summary>
    public class DialogTests
    {
        private static T Find<T>(Form form, string name) where T : Control
        {
            // Single throws if the name is missing or used twice anywhere in the control tree.
            return (T)form.Controls.Find(name, true).Single();
        }

        [Fact]
        public void AboutLoadsItsResources()
        {
            using (var about = new frmAbout())
            {
                about.Show();
                // The pictures sit inside the form's first child control, not on the form itself.
                var pictures = about.Controls[0].Controls.OfType<PictureBox>().ToList();
                Assert.Equal(2, pictures.Count);
                Assert.All(pictures, it => Assert.NotNull(it.Image));
                Assert.Equal("About Rotator Genius", about.Text);
            }
        }

        [Fact]
        public void DiscoverListsTheAnnouncementAndHandsBackItsEndPoint()
        {
            var controller = StandIn.Start();
            try
            {
                using (var discover = new frmDiscover())
                {
                    discover.Show();
                    var list = Find<ListBox>(discover, "listDevices");
                    StandIn.Until(() =>
                    {
                        Application.DoEvents();
                        list.SelectedItem = list.Items.Cast<frmDiscover.DiscoveredDevice>().FirstOrDefault(it => it.EndPoint.Port == controller.Port);
                        return list.SelectedItem != null;
                    });
                    // The stand-in announces once a second; the list keeps one entry for it.
                    for (int i = 0; i < 60; i++)
                    {
                        Application.DoEvents();
                        System.Threading.Thread.Sleep(20);
                    }
                    Assert.Single(list.Items.Cast<frmDiscover.DiscoveredDevice>(), it => it.EndPoint.Port == controller.Port);
                    Find<Button>(discover, "btnOK").PerformClick();
                    Assert.Equal(DialogResult.OK, discover.DialogResult);
                    Assert.Equal("127.0.0.1:" + controller.Port, discover.Device.EndPoint.ToString());
                    Assert.Equal(ControllerStandIn.Controller.Name, discover.Device.Name);
                }
            }
            finally
            {
                controller.Stop();
            }
        }

        [Fact]
        public void UpgradeUploadsToTheBootLoaderAndChecksTheSum()
        {
            var controller = StandIn.Start(recovery: true);
            string file = Path.GetTempFileName();
            // The 5000 bytes vary (it * 7 wraps as a byte, e.g. 40 * 7 = 280 becomes 24), so a
            // wrong sum or dropped block shows up in the checksum.
            File.WriteAllBytes(file, Enumerable.Range(0, 5000).Select(it => (byte)(it * 7)).ToArray());
            try
            {
                using (var upgrade = new frmUpgrade(new Device { Address = "127.0.0.1", Port = controller.Port }))
                {
                    upgrade.Show();
                    Find<TextBox>(upgrade, "txtFile").Text = file;
                    Find<Button>(upgrade, "btnUpgrade").PerformClick();
                    var status = Find<Label>(upgrade, "lblStatus");
                    StandIn.Until(() =>
                    {
                        Application.DoEvents();
                        return status.Text.Contains("successfully");
                    });
                }
                Assert.False(controller.BootLoader);
                // Showing a form made Windows Forms the thread's context, so the client's events
                // need the message pump.
                var device = new Device { Address = "127.0.0.1", Port = controller.Port };
                // Counting status messages shows the controller answers as a normal device once it
                // has been upgraded.
                int statuses = 0;
                device.OnDataReceived += (sender, response) => statuses++;
                device.Connect();
                StandIn.Until(() =>
                {
                    Application.DoEvents();
                    return statuses > 0;
                });
                device.Disconnect();
            }
            finally
            {
                controller.Stop();
                File.Delete(file);
            }
        }
    }
}
