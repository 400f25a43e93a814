namespace LoggerLib
{
	/// <summary>
	/// Events from the GPS Devices that may be returned to clients
	/// </summary>
	public enum DevicePropertyEventName
	{
		/// <summary>
		/// Erase in progress
		/// </summary>
		STATE_ERASE_ONGOING 
	};

}
