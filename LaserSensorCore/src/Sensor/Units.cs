namespace LaserSensorCore.Sensor
{
    /// <summary>
    /// Available units system
    /// </summary>
    public enum Units
    {
        /// <summary>
        /// Dimension is in pixels
        /// </summary>
        Pixels,
        /// <summary>
        /// Dimension is in milimeters
        /// </summary>
        Milimeters,
        /// <summary>
        /// Dimension is in inchas
        /// </summary>
        Inches
    }
}
