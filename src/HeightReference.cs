namespace LoggerLib
{
	/// <summary>
	/// Ways to record heights (MSL/GEOD).
	/// </summary>
	public enum HeightReference
	{
		/// <summary>Unknown</summary>
		UNKNOWN,
		/// <summary>WGS84</summary>
		WGS84,
		/// <summary>MSL</summary>
		MSL,
	};
}
