namespace LoggerLib.Formats
{
	/// <summary>
	/// Marks a class that writes GPS records into an output file format.
	/// </summary>
	public interface GPSFileInterface
	{
	}
}
