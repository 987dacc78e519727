// Part of the controller stand-in (see Program.cs): the server and its two rotators.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ControllerStandIn
{
    public class Controller
    {
        public const string Name = "Stand-in";
        public const string Version = "Stand-in 1.0";
        public List<StandInRotator> Rotators { get; } = new List<StandInRotator>
        {
            new StandInRotator { Name = "Rotator 1", LimitCCW = 0, LimitCW = 359 },
            new StandInRotator { Name = "Rotator 2", LimitCCW = 270, LimitCW = 90 }
        };
        public bool BootLoader { get; private set; }
        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        private readonly TcpListener listener;
        private readonly string announce;
        private readonly int speed;
        private volatile bool running;

        public Controller(int port, bool recovery, string announce, int speed)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            BootLoader = recovery;
            this.announce = announce;
            this.speed = speed;
        }

        public void Start()
        {
            listener.Start();
            running = true;
            new Thread(Accept) { IsBackground = true }.Start();
            new Thread(Tick) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            running = false;
            listener.Stop();
        }

        private void Accept()
        {
            try
            {
                while (running)
                {
                    var client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
        }

        /// <summary>
        /// Turns the rotators every 100 ms and announces the controller every tenth tick.
        /// </summary>
        private void Tick()
        {
            using (var udp = new UdpClient())
                for (int tick = 0; running; tick++)
                {
                    lock (Rotators)
                        foreach (var rotator in Rotators)
                            rotator.Step(speed);
                    if (tick % 10 == 0 && !BootLoader)
                    {
                        var datagram = Encoding.ASCII.GetBytes("|D" + Port + " " + Name);
                        try { udp.Send(datagram, datagram.Length, announce, 9006); }
                        catch (SocketException) { }
                    }
                    Thread.Sleep(100);
                }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                var input = new BufferedStream(stream);
                try
                {
                    while (running)
                    {
                        string line = ReadLine(input);
                        if (BootLoader)
                        {
                            if (line.StartsWith("|F"))
                            {
                                Write(stream, "|F" + Flash(input, int.Parse(line.Substring(2))));
                                BootLoader = false;
                                return;
                            }
                            continue;
                        }
                        string answer = null;
                        try
                        {
                            lock (Rotators)
                                answer = Answer(line);
                        }
                        catch (FormatException) { }
                        catch (ArgumentOutOfRangeException) { }
                        if (answer != null)
                            Write(stream, answer);
                        if (line == "|U")
                        {
                            BootLoader = true;
                            return;
                        }
                    }
                }
                catch (IOException) { }
                catch (FormatException) { }
            }
        }

        private string Answer(string line)
        {
            var rotator = line.Length > 2 && line[2] >= '1' && line[2] <= '0' + Rotators.Count ? Rotators[line[2] - '1'] : null;
            switch (line.Length < 2 ? line : line.Substring(0, 2))
            {
                case "|h": return "|h" + Rotators.Count + string.Concat(Rotators.Select(it => it.Status()));
                case "|V": return "|V" + Version;
                case "|U": return "|U";
                case "|S": Rotators.ForEach(it => it.Halt()); break;
            }
            if (rotator == null)
                return null;
            switch (line.Substring(0, 2))
            {
                case "|A": rotator.GoTo(int.Parse(line.Substring(3))); break;
                case "|P": rotator.Turn(1); break;
                case "|M": rotator.Turn(2); break;
                case "|C": rotator.Configure(line.Substring(3)); break;
                case "|k": rotator.Corrections = line.Substring(3); break;
                case "|K": return line + (rotator.Corrections ?? "00");
            }
            return null;
        }

        private static int Flash(Stream input, int size)
        {
            int sum = 0;
            for (int i = 0; i < size; i++)
            {
                int b = input.ReadByte();
                if (b < 0)
                    throw new IOException("The upload was cut short.");
                sum = (sum + b) % 65536;
            }
            return sum;
        }

        private static string ReadLine(Stream input)
        {
            var line = new StringBuilder();
            for (int b = input.ReadByte(); b != '\r'; b = input.ReadByte())
            {
                if (b < 0)
                    throw new IOException("The client closed the connection.");
                line.Append((char)b);
            }
            return line.ToString();
        }

        private static void Write(Stream stream, string message)
        {
            var bytes = Encoding.ASCII.GetBytes(message + "\r");
            stream.Write(bytes, 0, bytes.Length);
        }
    }

    public class StandInRotator
    {
        public string Name { get; set; }
        public int LimitCW { get; set; }
        public int LimitCCW { get; set; }
        public int Offset { get; set; }
        /// <summary>
        /// 999 stands for a rotator without a position sensor, which takes no move.
        /// </summary>
        public int Azimuth { get; set; }
        public int Target { get; private set; } = 999;
        public int Start { get; private set; } = 999;
        /// <summary>
        /// 0 stopped, 1 clockwise, 2 counter-clockwise.
        /// </summary>
        public int Moving { get; private set; }
        public string Corrections { get; set; }
        public bool Limited { get { return Azimuth != 999 && Along(Azimuth) > Along(LimitCW); } }

        /// <summary>
        /// Where an azimuth lies along the allowed sweep: degrees clockwise from the CCW limit.
        /// </summary>
        private int Along(int azimuth)
        {
            return (azimuth - LimitCCW + 360) % 360;
        }

        public void GoTo(int target)
        {
            if (Azimuth == 999 || Limited || target < 0 || target > 359 || Along(target) > Along(LimitCW))
                return;
            Start = Azimuth;
            Target = target;
            Moving = Along(target) >= Along(Azimuth) ? 1 : 2;
        }

        public void Turn(int direction)
        {
            if (Azimuth == 999 || Limited)
                return;
            Start = Azimuth;
            Target = 999;
            Moving = direction;
        }

        public void Halt()
        {
            Moving = 0;
            Start = Target = 999;
        }

        /// <summary>
        /// One tick: turns by speed degrees along the sweep, stopping at the target or the limit.
        /// </summary>
        public void Step(int speed)
        {
            if (Moving == 0)
                return;
            int from = Along(Azimuth);
            int end = Target != 999 ? Along(Target) : Moving == 1 ? Along(LimitCW) : 0;
            int to = Moving == 1 ? Math.Min(end, from + speed) : Math.Max(end, from - speed);
            Azimuth = (to + LimitCCW) % 360;
            if (to == end)
                Halt();
        }

        public string Status()
        {
            return string.Format("{0,3}{1,3}{2,3}{3}{4}{5,4}{6,3}{7,3} {8,-12}", Azimuth, LimitCW, LimitCCW, Limited ? 1 : 0, Moving, Offset, Target, Start, Name);
        }

        /// <summary>
        /// Takes the fields of |C after the rotator number: cw:3, ccw:3, offset:4, name:12.
        /// </summary>
        public void Configure(string fields)
        {
            LimitCW = int.Parse(fields.Substring(0, 3));
            LimitCCW = int.Parse(fields.Substring(3, 3));
            Offset = int.Parse(fields.Substring(6, 4));
            Name = fields.Substring(10, Math.Min(12, fields.Length - 10)).TrimEnd();
        }
    }
}
