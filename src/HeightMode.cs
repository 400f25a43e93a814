namespace LoggerLib
{
	/// <summary>
	/// Ways to translate height (MSL/GEOD).
	/// </summary>
	public enum HeightMode
	{
		/// <summary>
		/// Chooses the conversion automatically.
		/// </summary>
		HEIGHT_AUTOMATIC,
		/// <summary>
		/// Leaves height as is.
		/// </summary>
		HEIGHT_NOCHANGE,
		/// <summary>
		/// Converts height from WGS84 to MSL.
		/// </summary>
		HEIGHT_WGS84_TO_MSL,
		/// <summary>
		/// Converts height from MSL to WGS84.
		/// </summary>
		HEIGHT_MSL_TO_WGS84
	};
}
