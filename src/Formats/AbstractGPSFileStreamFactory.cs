using System;
using System.IO;

namespace LoggerLib.Formats
{
	/// <summary>
	/// Incapsulate stream creation specific to particular client.
	/// The factory should also deal with file numbering for the streams here.
	/// </summary>
	public interface AbstractGPSFileStreamFactory
	{
		/// <summary>
		/// One call per stream. time and isNew let the factory choose the file's number.
		/// </summary>
		Stream GetStream(DateTime time, String converterReference, String defaultExtension, bool isNew);
	}
}
