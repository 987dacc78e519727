namespace JalviRio.ZalveRex.Rotator.Client
{
    public class Preset
    {
        public string Name { get; set; }
        /// <summary>
        /// A whole number 0..359, kept as text.
        /// </summary>
        public string Azimuth { get; set; }

        public Preset Clone()
        {
            return (Preset)MemberwiseClone();
        }
    }
}
