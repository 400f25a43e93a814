namespace LoggerLib.MTK
{
	/// <summary>
	/// Constants of the MTK protocol
	/// </summary>
	public static class MTKConstants
	{
		/// <summary>
		/// Meaning of a record's Valid field beyond its fix bits
		/// </summary>
		public enum ValidType
		{
			/// <summary>
			/// no valid field (the record's absent value)
			/// </summary>
			NONE = -1,
			/// <summary>
			/// a value that could not be read
			/// </summary>
			UNKNOWN = -2
		}

		/// <summary>
		/// firmware flavour of the user id query for MTK chipsets
		/// </summary>
		public const int FIRMWARE_MTK = 0;

		/// <summary>
		/// firmware flavour of the user id query for GSD4e chipsets
		/// </summary>
		public const int FIRMWARE_GSD4e = 1;

		/// <summary>
		/// fix control reply (PMTK500), the answer to the PMTK400 query
		/// </summary>
		public const int PMTK_DT_FIX_CTL = 500;

		/// <summary>
		/// area and line buffered mode fix in flash (this library's own command number)
		/// </summary>
		public const int PMTK_CMD_AREALINEFIXFLASH = 999;
	}
}
