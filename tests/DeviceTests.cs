using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ControllerStandIn;
using JalviRio.ZalveRex.Rotator.Client;
using Xunit;

namespace RotatorGeniusDesktop.Tests
{
    public class DeviceTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so each test gets its own controller, which
        /// Dispose stops.
        /// </summary>
        private readonly Controller controller = StandIn.Start();
        private Device device;

        public void Dispose()
        {
            device?.Disconnect();
            controller.Stop();
        }

        [Fact]
        public void ConnectReadsTheVersionAndBothRotators()
        {
            device = new Device { Address = "127.0.0.1", Port = controller.Port };
            int updates = 0, statuses = 0;
            string versionAtUpdate = null;
            // The version is captured inside the handler, which shows it is already known when the
            // first configuration update is raised.
            device.OnConfigurationUpdate += (sender, e) => { updates++; versionAtUpdate = device.Version; };
            device.OnDataReceived += (sender, response) => statuses++;
            device.Connect();
            StandIn.Until(() => statuses >= 2);
            // Statuses keep arriving, but the configuration update is expected only once.
            Assert.Equal(1, updates);
            Assert.Equal(Controller.Version, versionAtUpdate);
            Assert.Equal(new[] { "Rotator 1", "Rotator 2" }, device.Rotators.Select(it => it.Name));
            Assert.Equal(new[] { 1, 2 }, device.Rotators.Select(it => it.Number));
            Assert.Equal(90, device.Rotators[1].Limit_CW);
            Assert.Equal(270, device.Rotators[1].Limit_CCW);
        }

        [Fact]
        public void GoToReachesTheTargetAlongTheSweepWithRisingProgress()
        {
            device = StandIn.Connect(controller);
            var progress = new List<int>[] { new List<int>(), new List<int>() };
            var clockwise = new List<bool>();
            device.OnDataReceived += (sender, response) =>
            {
                foreach (var rotator in device.Rotators.Where(it => it.IsRotating))
                    progress[rotator.Number - 1].Add(rotator.GetPercents());
                // Rotator 1 turns clockwise from 0 to 90, so direction is recorded only while
                // rotator 2 turns alone.
                if (device.Rotators[1].IsRotating && !device.Rotators[0].IsRotating)
                    clockwise.Add(device.IsRotatingCW);
            };
            device.GoTo(0, 90);
            // Rotator 2's sweep runs from 270 through 0 to 90, so from 0 it turns back to 300.
            device.GoTo(1, 300);
            StandIn.Until(() => device.Rotators[0].Azimuth == 90 && device.Rotators[1].Azimuth == 300 && !device.IsRotating);
            foreach (var percents in progress)
            {
                Assert.True(percents.Count > 2);
                Assert.Equal(percents.OrderBy(it => it), percents);
                Assert.True(percents.First() < percents.Last());
            }
            Assert.DoesNotContain(true, clockwise);
        }

        [Fact]
        public void ManualTurnsGoEachWayUntilStopped()
        {
            device = StandIn.Connect(controller);
            var rotator = device.Rotators[0];
            device.GoCW(0);
            // Waiting past 60 makes sure the turn has run for several ticks before Stop.
            StandIn.Until(() => rotator.Azimuth > 60 && device.IsRotatingCW);
            device.Stop();
            StandIn.Until(() => !device.IsRotating);
            int stopped = rotator.Azimuth;
            device.GoCCW(0);
            StandIn.Until(() => rotator.Azimuth < stopped && rotator.IsRotating && !device.IsRotatingCW);
            device.Stop();
            StandIn.Until(() => !device.IsRotating);
            // The pause shows that the rotator stays where it stopped. Being above 0 shows the
            // turn ended before the CCW limit.
            Thread.Sleep(300);
            Assert.True(rotator.Azimuth > 0 && rotator.Azimuth < stopped);
            // A manual turn has no target, so Target stays 999.
            Assert.Equal(999, rotator.Target);
        }

        [Fact]
        public void ConfigureIsReportedByTheNextStatus()
        {
            device = StandIn.Connect(controller);
            var rotator = device.Rotators[0];
            int updates = 0;
            device.OnConfigurationUpdate += (sender, e) => updates++;
            device.Configure(1, new Rotator { Name = "A name longer than twelve", Limit_CW = 180, Limit_CCW = 10, Offset = -15 });
            StandIn.Until(() => updates == 1);
            // The existing Rotator object is updated in place, not replaced.
            Assert.Same(rotator, device.Rotators[0]);
            // The controller keeps only 12 characters: "A name longer than twelve" becomes "A name
            // longe".
            Assert.Equal("A name longe", rotator.Name);
            Assert.Equal(new[] { 180, 10, -15 }, new[] { rotator.Limit_CW, rotator.Limit_CCW, rotator.Offset });
        }

        [Fact]
        public void CorrectionsAreReadOnConnectAndAfterBeingStored()
        {
            controller.Rotators[0].Corrections = "04   1   2  -3   4";
            device = StandIn.Connect(controller);
            StandIn.Until(() => device.GetCorrections().ContainsKey(1));
            var first = device.GetCorrections()[1];
            Assert.False(first.IsActive);
            Assert.Equal(RotatorCorrection.CorrectionPositions.Four, first.Positions);
            Assert.Equal(new[] { 1, 2, -3, 4 }, first.Corrections);
            // Rotator 2 has nothing stored, so the controller answers its stored value as "00" and
            // no entry is listed.
            Assert.False(device.GetCorrections().ContainsKey(2));

            // Per the assertions below, the first two values become IsActive and the position
            // count, and the remaining eight become the corrections.
            device.SetCorrections(2, new[] { 1, 8, -5, 3, 0, 10, 0, 0, -2, 44 });
            StandIn.Until(() => device.GetCorrections().ContainsKey(2));
            var second = device.GetCorrections()[2];
            Assert.True(second.IsActive);
            Assert.Equal(RotatorCorrection.CorrectionPositions.Eight, second.Positions);
            Assert.Equal(new[] { -5, 3, 0, 10, 0, 0, -2, 44 }, second.Corrections);
        }

        [Fact]
        public void RefusedOrDroppedConnectionRaisesAnErrorAndIsRetried()
        {
            // Binding port 0 and releasing it gives a port that nothing listens on, so the
            // connection is refused.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            device = new Device { Address = "127.0.0.1", Port = port };
            var errors = new List<string>();
            int statuses = 0;
            device.OnConnectionError += (sender, response) => errors.Add(response.Data);
            device.OnDataReceived += (sender, response) => statuses++;
            device.Connect();
            // Two errors show that the connection is retried after the first failure.
            StandIn.Until(() => errors.Count >= 2);
            Assert.All(errors, it => Assert.False(string.IsNullOrEmpty(it)));
            // The device reaches this late controller on its own, without a new Connect.
            var late = StandIn.Start(port: port);
            try
            {
                StandIn.Until(() => statuses > 0);
                int before = errors.Count;
                // Stop ends each served connection at its next line, so the device sees the
                // connection drop.
                late.Stop();
                StandIn.Until(() => errors.Count > before);
            }
            finally
            {
                device.Disconnect();
                late.Stop();
            }
        }

        [Fact]
        public void UpgradeRaisesOnUpgradeAndEndsTheLoop()
        {
            device = StandIn.Connect(controller);
            bool upgrading = false;
            int errors = 0;
            device.OnUpgrade += (sender, response) => upgrading = true;
            device.OnConnectionError += (sender, response) => errors++;
            device.Upgrade();
            // This is asserted right away, so OnUpgrade must be raised inside Upgrade itself.
            Assert.True(upgrading);
            StandIn.Until(() => controller.BootLoader);
            // The boot loader closed the connection: a loop still running would report it now.
            Thread.Sleep(1000);
            Assert.Equal(0, errors);
        }

        [Fact]
        public void StatusShowsARotatorWithoutSensorAndALimitedOne()
        {
            // 999 marks a rotator without a position sensor.
            controller.Rotators[1].Azimuth = 999;
            device = StandIn.Connect(controller);
            // With CCW 10 and CW 180, azimuth 0 lies 350 degrees along the sweep, past the CW
            // limit's 170, so rotator 1 becomes Limited and refuses moves.
            device.Configure(1, new Rotator { Name = "Limited", Limit_CW = 180, Limit_CCW = 10 });
            StandIn.Until(() => device.Rotators[0].Limited);
            device.GoTo(0, 90);
            device.GoTo(1, 0);
            Thread.Sleep(500);
            Assert.False(device.IsRotating);
            Assert.Equal(0, device.Rotators[0].Azimuth);
            Assert.Equal(999, device.Rotators[1].Azimuth);
            Assert.False(device.Rotators[1].Limited);
            Assert.Equal(0, device.Rotators[1].GetPercents());
        }
    }

    public class RotatorTests
    {
        /// <summary>
        /// The second row's sweep runs through 0. The third row checks that values beyond 0 to 359,
        /// including 999, are rejected.
        /// </summary>
        [Theory]
        [InlineData(10, 180, new[] { 10, 95, 180 }, new[] { 0, 9, 181, 359 })]
        [InlineData(270, 90, new[] { 270, 359, 0, 90 }, new[] { 91, 180, 269 })]
        [InlineData(0, 359, new[] { 0, 359 }, new[] { -1, 360, 999 })]
        public void CanRotateOnlyWithinTheSweep(int ccw, int cw, int[] inside, int[] outside)
        {
            var rotator = new Rotator { Limit_CCW = ccw, Limit_CW = cw };
            Assert.All(inside, it => Assert.True(rotator.CanRotate(it)));
            Assert.All(outside, it => Assert.False(rotator.CanRotate(it)));
        }
    }
}
