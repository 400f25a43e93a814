namespace LoggerLib.Common
{
	/// <summary>
	/// Enumerate possible BaudRate values
	/// </summary>
	public enum BaudRate
	{
		/// <summary>
		/// value if not set
		/// </summary>
		None = 0, 
		/// <summary>
		/// 4800 baud
		/// </summary>
		BAUD_4800 = 4800,
		/// <summary>
		/// 9600 baud
		/// </summary>
		BAUD_9600 = 9600,
		/// <summary>
		/// 38400 baud
		/// </summary>
		BAUD_38400 = 38400,
		/// <summary>
		/// 115200 baud
		/// </summary>
		BAUD_115200 = 115200,
		/// <summary>
		/// 230400 baud
		/// </summary>
		BAUD_230400 = 230400
	}
}
