using System;
using System.Diagnostics;
using System.Threading;
using ControllerStandIn;
using JalviRio.ZalveRex.Rotator.Client;

namespace RotatorGeniusDesktop.Tests
{
    /// <summary>
    /// Starts the controller stand-in in-process on a free port and waits on what it does.
    /// </summary>
    public static class StandIn
    {
        public static Controller Start(bool recovery = false, int port = 0)
        {
            var controller = new Controller(port, recovery, "127.0.0.1", 5);
            controller.Start();
            return controller;
        }

        public static Device Connect(Controller controller)
        {
            var device = new Device { Address = "127.0.0.1", Port = controller.Port };
            int statuses = 0;
            device.OnDataReceived += (sender, response) => statuses++;
            device.Connect();
            Until(() => statuses > 0);
            return device;
        }

        /// <summary>
        /// Waits until the condition holds and fails after ten seconds.
        /// </summary>
        public static void Until(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > 10)
                    throw new TimeoutException("The condition did not hold within ten seconds.");
                Thread.Sleep(20);
            }
        }
    }
}
