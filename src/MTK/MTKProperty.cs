namespace LoggerLib.MTK
{
	/// <summary>
	/// MTK property name
	/// </summary>
	public enum MTKProperty
	{
		/// <summary>
		/// Value if unset
		/// </summary>
		DATA_NONE,

		/// <summary>
		/// flash type
		/// </summary>
		DATA_FLASH_TYPE,

		/// <summary>
		/// memory points logged
		/// </summary>
		DATA_MEM_PTS_LOGGED,

		/// <summary>
		/// memory used
		/// </summary>
		DATA_MEM_USED,

		/// <summary>
		/// file format
		/// </summary>
		DATA_LOG_FORMAT,

		/// <summary>
		/// version
		/// </summary>
		DATA_MTK_VERSION,

		/// <summary>
		/// release
		/// </summary>
		DATA_MTK_RELEASE,

		/// <summary>
		/// initial log
		/// </summary>
		DATA_INITIAL_LOG,

		/// <summary>
		/// log status
		/// </summary>
		DATA_LOG_STATUS,

		/// <summary>
		/// log version
		/// </summary>
		DATA_LOG_VERSION,

		/// <summary>
		/// log flash address
		/// </summary>
		DATA_LAST_LOG_BLOCK,

		/// <summary>
		/// device name
		/// </summary>
		DATA_DEVICE_NAME,

		/// <summary>
		/// log interval seconds
		/// </summary>
		DATA_LOG_TIME_INTERVAL,

		/// <summary>
		/// log speed interval KPH
		/// </summary>
		DATA_LOG_SPEED_INTERVAL,

		/// <summary>
		/// log distance interval NMI
		/// </summary>
		DATA_LOG_DISTANCE_INTERVAL,

		/// <summary>
		/// flash_status
		/// </summary>
		DATA_LOG_FLASH_STATUS,

		/// <summary>
		/// sector erase status
		/// </summary>
		DATA_LOG_FLASH_SECTOR_STATUS,

		/// <summary>
		/// GPS Fix interval
		/// </summary>
		DATA_FIX_PERIOD,

		/// <summary>
		/// AGPS Stored Range
		/// </summary>
		DATA_AGPS_STORED_RANGE,

		/// <summary>
		/// log_overwrite
		/// </summary>
		DATA_LOG_OVERWRITE_STATUS,
	
		/// <summary>
		/// disable sbas test mode
		/// </summary>
		DATA_SBAS_TEST_STATUS,

		/// <summary>
		/// sbas_status
		/// </summary>
		DATA_SBAS_STATUS,

		/// <summary>
		/// powersave_status
		/// </summary>
		DATA_POWERSAVE_STATUS,
		
		/// <summary>
		/// DATUM MODe
		/// </summary>
		DATA_DATUM_MODE,
		
		/// <summary>
		/// NMEA output period
		/// </summary>
		DATA_NMEA_OUTPUT_PERIOD,
		
		/// <summary>
		/// DGPS mode
		/// </summary>
		DATA_DGPS_MODE,
		
		/// <summary>
		/// BT MAC address
		/// </summary>
		DATA_BT_MAC_ADDR,

		/// <summary>
		/// Flash packet header user option
		/// </summary>
		DATA_FLASH_USER_OPTION,
		
		/// <summary>
		/// Flash Ack on Storage Completion
		/// </summary>
		DATA_FLASH_STATUS,

		/// <summary>
		/// latitude, the last member: MTKController's polling cycle ends here
		/// </summary>
		DATA_LATITUDE
	}
}
