namespace JalviRio.ZalveRex.Rotator.Client
{
    /// <summary>
    /// A rotator's position corrections as the device stores them.
    /// </summary>
    public class RotatorCorrection
    {
        public enum CorrectionPositions { Four, Eight }

        public CorrectionPositions Positions { get; internal set; }
        /// <summary>
        /// One value per position, in grid order from north.
        /// </summary>
        public int[] Corrections { get; internal set; }
        public bool IsActive { get; internal set; }
    }
}
