namespace LoggerLib
{
    /// <summary>
    /// Facts about the attached logger's hardware.
    /// </summary>
    public class LoggerInfo
    {
        /// <summary>
        /// Set for hardware whose user id is read with the GSD4e firmware flavour.
        /// </summary>
        public bool IsStaticHardwareModel { get; set; }
    }
}
