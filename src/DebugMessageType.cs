namespace LoggerLib
{
	/// <summary>
	/// The types of debug message possible 
	/// </summary>
	public enum DebugMessageType
	{
		/// <summary>NONE</summary>
		NONE,
		/// <summary>SERIAL_READ</summary>
		SERIAL_READ, 
		/// <summary>SERIAL_WRITE</summary>
		SERIAL_WRITE, 
		/// <summary>INFO</summary>
		INFO
	}
}
