namespace LoggerLib.Common
{
	/// <summary>
	/// GPS Action Command Enum Type
	/// </summary>
	public enum ActionCommandType
	{
		/// <summary>
		/// hotstart
		/// </summary>
		HOTSTART,
		/// <summary>
		/// warmstart
		/// </summary>
		WARMSTART,
		/// <summary>
		/// coldstart
		/// </summary>
		COLDSTART,
		/// <summary>
		/// factoryreset hw
		/// </summary>
		FACTORYRESET,
		/// <summary>
		/// start logging
		/// </summary>
		STARTLOG,
		/// <summary>
		/// stop logging
		/// </summary>
		STOPLOG,
		/// <summary>
		/// autolog off
		/// </summary>
		AUTOLOG_OFF,
		/// <summary>
		/// autolog on
		/// </summary>
		AUTOLOG_ON,
		/// <summary>
		/// set the time interval between logged records (every nn seconds)
		/// </summary>
		SET_LOG_TIME_INTERVAL,

		/// <summary>
		/// set the distance interval between logged records (every nn nautical miles) 0 to 255
		/// </summary>
		SET_LOG_DISTANCE_INTERVAL,

		/// <summary>
		/// set the speed interval between logged records (every time we are moving nn KPH faster) 0 to 255
		/// </summary>
		SET_LOG_SPEED_INTERVAL,

		/// <summary>
		/// assigns an 4 character alphabetic device name
		/// </summary>
		SET_DEVICE_NAME,

		/// <summary>
		/// stop waiting for logging to stop before erasing ...
		/// </summary>
		STOP_WAITING_FOR_ERASE,


		/// <summary>
		/// erase flash
		/// </summary>
		ERASE_LOG,
		
		/// <summary>
		/// set gps on Fix Interval 1 to 10 seconds
		/// </summary>
		SET_GPS_FIX_INTERVAL,

		/// <summary>
		/// set overwrite 0 = disable and 1 = enable
		/// </summary>
		SET_LOG_OVERWRITE,
		
		/// <summary>
		/// disable sbas test mode 0 = disable and 1 = enable
		/// </summary>
		SET_SBAS_TEST_ENABLED,

		/// <summary>
		/// disable sbas 0 = disable and 1 = enable
		/// </summary>
		SET_SBAS_ENABLED,

		/// <summary>
		/// disable powersave 0 = disable and 1 = enable
		/// </summary>
		SET_POWERSAVE_ENABLED,

		/// <summary>
		/// cancel a download
		/// </summary>
		CANCEL_GETLOG,

		/// <summary>
		/// epo_clear
		/// </summary>
		EPO_CLEAR
	}
}
