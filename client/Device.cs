using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Serialization;

namespace JalviRio.ZalveRex.Rotator.Client
{
    /// <summary>
    /// The rotator controller, reached over TCP (the wire format stands at the top of
    /// stubs/Controller/Program.cs). Name, Address, Port, Presets, BackgroundImage and IsSimulator
    /// are what the configuration file keeps; everything else is runtime state.
    /// </summary>
    public class Device
    {
        public delegate void RotatorResponseHandler(object sender, RotatorDeviceResponse response);

        public class RotatorDeviceResponse
        {
            public string Data { get; set; }
        }

        #region "Properties"
        public string Name { get; set; }
        public string Address { get; set; }
        public int Port { get; set; }
        public List<Preset> Presets { get; set; }
        public string BackgroundImage { get; set; }
        public bool IsSimulator { get; set; }

        /// <summary>
        /// Filled by the first status and then updated in place, so callers may keep references.
        /// </summary>
        [XmlIgnore]
        public List<Rotator> Rotators { get; } = new List<Rotator>();
        /// <summary>
        /// Null until the device has reported it.
        /// </summary>
        [XmlIgnore]
        public string Version { get; private set; }
        public bool IsRotating { get { return Rotators.Any(it => it.IsRotating); } }
        public bool IsRotatingCW { get { return Rotators.Any(it => it.Moving == 1); } }
        #endregion

        public event RotatorResponseHandler OnDataReceived;
        public event RotatorResponseHandler OnConnectionError;
        public event RotatorResponseHandler OnUpgrade;
        public event EventHandler OnConfigurationUpdate;

        private Dictionary<int, RotatorCorrection> corrections = new Dictionary<int, RotatorCorrection>();
        private SynchronizationContext context;
        /// <summary>
        /// Marks the running loop; Disconnect and Upgrade clear it, which ends that loop.
        /// </summary>
        private object session;
        private Stream stream;
        private readonly object writing = new object();

        #region "Connection"
        /// <summary>
        /// Returns at once. A background loop connects, polls the status and raises the events
        /// through the SynchronizationContext current here, retrying until Disconnect.
        /// </summary>
        public void Connect()
        {
            context = SynchronizationContext.Current;
            var token = session = new object();
            new Thread(() => Run(token)) { IsBackground = true }.Start();
        }

        public void Disconnect()
        {
            session = null;
            lock (writing)
                stream?.Close();
        }

        /// <summary>
        /// Sends the device into its boot loader and ends the loop until Connect is called again.
        /// </summary>
        public void Upgrade()
        {
            Send("|U");
            session = null;
            OnUpgrade?.Invoke(this, new RotatorDeviceResponse { Data = "|U" });
        }

        private void Run(object token)
        {
            while (session == token)
            {
                try
                {
                    using (var client = new TcpClient(Address, Port))
                    {
                        client.ReceiveTimeout = 5000;
                        var input = new BufferedStream(client.GetStream());
                        lock (writing)
                            stream = client.GetStream();
                        Send("|V");
                        for (bool connected = true; session == token; connected = false)
                        {
                            Send("|h");
                            string line;
                            while (!(line = ReadLine(input)).StartsWith("|h"))
                                Receive(line);
                            if (Update(line) || connected)
                                Raise(() => OnConfigurationUpdate?.Invoke(this, EventArgs.Empty));
                            if (connected)
                                foreach (var rotator in Rotators)
                                    Send("|K" + rotator.Number);
                            Raise(() => OnDataReceived?.Invoke(this, new RotatorDeviceResponse { Data = line }));
                            Thread.Sleep(200);
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (session != token)
                        return;
                    Raise(() => OnConnectionError?.Invoke(this, new RotatorDeviceResponse { Data = ex.Message }));
                    Thread.Sleep(2000);
                }
            }
        }

        private void Raise(Action raise)
        {
            if (context == null)
                raise();
            else
                context.Send(_ => raise(), null);
        }

        private void Send(string command)
        {
            var bytes = Encoding.ASCII.GetBytes(command + "\r");
            lock (writing)
            {
                // A lost connection is found and reported by the loop's next read.
                try { stream?.Write(bytes, 0, bytes.Length); }
                catch (IOException) { }
                catch (ObjectDisposedException) { }
            }
        }

        private static string ReadLine(Stream input)
        {
            var line = new StringBuilder();
            for (int b = input.ReadByte(); b != '\r'; b = input.ReadByte())
            {
                if (b < 0)
                    throw new IOException("The device closed the connection.");
                line.Append((char)b);
            }
            return line.ToString();
        }

        private void Receive(string line)
        {
            if (line.StartsWith("|V"))
                Version = line.Substring(2);
            if (line.StartsWith("|K"))
            {
                int number = line[2] - '0', count = line[4] - '0';
                if (count == 0)
                    corrections.Remove(number);
                else
                    corrections[number] = new RotatorCorrection
                    {
                        IsActive = line[3] == '1',
                        Positions = count == 8 ? RotatorCorrection.CorrectionPositions.Eight : RotatorCorrection.CorrectionPositions.Four,
                        Corrections = Enumerable.Range(0, count).Select(i => int.Parse(line.Substring(5 + 4 * i, 4))).ToArray()
                    };
            }
        }

        /// <summary>
        /// Applies a status to the rotators and tells whether their count, a name, a limit or an
        /// offset changed.
        /// </summary>
        private bool Update(string status)
        {
            int count = status[2] - '0';
            bool changed = Rotators.Count != count;
            while (Rotators.Count > count)
                Rotators.RemoveAt(count);
            while (Rotators.Count < count)
                Rotators.Add(new Rotator { Number = Rotators.Count + 1 });
            foreach (var rotator in Rotators)
                changed |= rotator.Update(status.Substring(3 + 34 * (rotator.Number - 1), 34));
            return changed;
        }
        #endregion

        #region "Commands"
        /// <summary>
        /// Index is the rotator's position in Rotators.
        /// </summary>
        public void GoTo(int index, int azimuth)
        {
            Send("|A" + (index + 1) + azimuth);
        }

        public void GoCW(int index)
        {
            Send("|P" + (index + 1));
        }

        public void GoCCW(int index)
        {
            Send("|M" + (index + 1));
        }

        public void Stop()
        {
            Send("|S");
        }

        /// <summary>
        /// Stores the limits, offset and name (cut to 12 characters) of rotator number.
        /// </summary>
        public void Configure(int number, Rotator rotator)
        {
            Send(string.Format("|C{0}{1,3}{2,3}{3,4}{4}", number, rotator.Limit_CW, rotator.Limit_CCW, rotator.Offset, (rotator.Name ?? "").PadRight(12).Substring(0, 12)));
        }

        /// <summary>
        /// Values: [0] active 1/0, [1] count 4 or 8, then the corrections. They are read back
        /// from the device afterwards.
        /// </summary>
        public void SetCorrections(int number, int[] values)
        {
            Send("|k" + number + values[0] + values[1] + string.Concat(values.Skip(2).Select(it => it.ToString().PadLeft(4))));
            Send("|K" + number);
        }

        /// <summary>
        /// What was last read from the device, by rotator number; a rotator with none stored has
        /// no entry.
        /// </summary>
        public Dictionary<int, RotatorCorrection> GetCorrections()
        {
            return corrections;
        }
        #endregion
    }
}
