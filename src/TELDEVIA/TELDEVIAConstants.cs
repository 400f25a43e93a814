namespace LoggerLib.TELDEVIA
{
	/// <summary>
	/// Data constants in the TELDEVIA GPS protocol
	/// </summary>
	public static class TELDEVIAConstants
	{
		/// <summary>
		/// TELDEVIA_CMD_OPT_WRITE
		/// </summary>
		public const int TELDEVIA_CMD_OPT_WRITE = 1;

		/// <summary>
		/// TELDEVIA_CMD_OPT_QUERY
		/// </summary>
		public const int TELDEVIA_CMD_OPT_QUERY = 2;

		/// <summary>
		/// TELDEVIA_Q_MODEL - query device model
		/// </summary>
		public const int TELDEVIA_CMD_Q_MODEL = 0;

		/// <summary>
		/// TELDEVIA_SUPPORTED_MODEL_PARAM
		/// </summary>
		public const string TELDEVIA_CMD_Q_MODEL_PARAM = "TELDEVIA";

		/// <summary>
		/// TELDEVIA_DT_MODE
		/// </summary>
		public const int TELDEVIA_CMD_DT_MODEL = 1;

		/// <summary>
		/// TELDEVIA_UID_STRING
		/// </summary>
		public const int TELDEVIA_CMD_USER_ID_STR = 2;
 
		/// <summary>
		/// TELDEVIA_AUTOGEAR
		/// </summary>
		public const int TELDEVIA_CMD_AUTOGEAR = 11;

		/// <summary>
		/// QUERY
		/// </summary>
		public const int TELDEVIA_AUTOGEAR_QUERY = 1;

		/// <summary>
		/// ON_OFF
		/// </summary>
		public const int TELDEVIA_AUTOGEAR_ON_OFF = 1;

		/// <summary>
		/// SET
		/// </summary> 
		public const int TELDEVIA_AUTOGEAR_SET = 1;

		/// <summary>
		/// TELDEVIA_LOGMODE_SETTING
		/// </summary>
		public const int TELDEVIA_LOGMODE_SETTING = 760;

		/// <summary>
		/// TELDEVIA_LOGMODE_QUERY
		/// </summary>
		public const int TELDEVIA_LOGMODE_QUERY = 0;
	}
}
