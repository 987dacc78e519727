using System;

namespace JalviRio.ZalveRex.Rotator.Client
{
    public class Rotator
    {
        /// <summary>
        /// 1-based, as the device numbers its rotators.
        /// </summary>
        public int Number { get; set; }
        public string Name { get; set; }
        public int Limit_CW { get; set; }
        public int Limit_CCW { get; set; }
        public int Offset { get; set; }
        /// <summary>
        /// 999 when the rotator has no position sensor.
        /// </summary>
        public int Azimuth { get; private set; }
        /// <summary>
        /// 999 when no move to an azimuth runs.
        /// </summary>
        public int Target { get; private set; }
        public bool IsRotating { get { return Moving != 0; } }
        /// <summary>
        /// The rotator stands outside its allowed sweep and takes no move.
        /// </summary>
        public bool Limited { get; private set; }
        /// <summary>
        /// The dial that shows this rotator.
        /// </summary>
        public object Dial { get; set; }
        /// <summary>
        /// 0 stopped, 1 clockwise, 2 counter-clockwise.
        /// </summary>
        internal int Moving { get; private set; }
        private int Start { get; set; }

        /// <summary>
        /// The allowed sweep runs clockwise from Limit_CCW to Limit_CW, crossing 0° when
        /// Limit_CW is below Limit_CCW.
        /// </summary>
        public bool CanRotate(int azimuth)
        {
            if (azimuth < 0 || azimuth > 359)
                return false;
            if (Limit_CW < Limit_CCW)
                return azimuth >= Limit_CCW || azimuth <= Limit_CW;
            return azimuth >= Limit_CCW && azimuth <= Limit_CW;
        }

        /// <summary>
        /// How far the running move has come from its start to its target, 0..100, measured the
        /// way it turns.
        /// </summary>
        public int GetPercents()
        {
            if (!IsRotating || Target == 999 || Start == 999)
                return 0;
            int sign = Moving == 1 ? 1 : -1;
            int done = (sign * (Azimuth - Start) + 360) % 360, total = (sign * (Target - Start) + 360) % 360;
            return total == 0 ? 100 : Math.Min(100, done * 100 / total);
        }

        /// <summary>
        /// Reads one 34-character status block and tells whether the name, a limit or the
        /// offset changed.
        /// </summary>
        internal bool Update(string block)
        {
            string name = block.Substring(22).TrimEnd();
            int cw = int.Parse(block.Substring(3, 3)), ccw = int.Parse(block.Substring(6, 3)), offset = int.Parse(block.Substring(11, 4));
            bool changed = name != Name || cw != Limit_CW || ccw != Limit_CCW || offset != Offset;
            Name = name;
            Limit_CW = cw;
            Limit_CCW = ccw;
            Offset = offset;
            Azimuth = int.Parse(block.Substring(0, 3));
            Limited = block[9] == '1';
            Moving = block[10] - '0';
            Target = int.Parse(block.Substring(15, 3));
            Start = int.Parse(block.Substring(18, 3));
            return changed;
        }
    }
}
