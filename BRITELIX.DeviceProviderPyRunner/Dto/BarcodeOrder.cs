namespace BRITELIX.DeviceProviderPyRunner.Dto
{
    /// <summary>
    /// Defines the <see cref="BarcodeOrder" />
    /// </summary>
    public class BarcodeOrder
    {
        /// <summary>
        /// Gets or sets the FirstPriority
        /// </summary>
        public int FirstPriority { get; set; }

        /// <summary>
        /// Gets or sets the LastPriority
        /// </summary>
        public int LastPriority { get; set; }

        /// <summary>
        /// Gets or sets the LeftPriority
        /// </summary>
        public int LeftPriority { get; set; }

        /// <summary>
        /// Gets or sets the RightPriority
        /// </summary>
        public int RightPriority { get; set; }
    }
}
