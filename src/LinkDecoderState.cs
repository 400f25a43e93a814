namespace LoggerLib
{
    /// <summary>
    /// Contract for device link decoder state.
    /// </summary>
    public interface LinkDecoderState
    {
        /// <summary>
        /// Get byte read from device
        /// </summary>
        /// <param name="context">the device context</param>
        /// <returns>read packet with header and data</returns>
        object getDataPacket(DeviceContext context);

        /// <summary>
        /// State interface: called before exit from a state
        /// </summary>
        /// <param name="context">the device context</param>
        void exitState(DeviceContext context);

        /// <summary>
        /// State interface: called after entering a new state
        /// </summary>
        /// <param name="context">the device context</param>
        void enterState(DeviceContext context);
    }

}
