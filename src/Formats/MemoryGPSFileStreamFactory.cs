using System;
using System.IO;
using LoggerLib.Common;

namespace LoggerLib.Formats
{
	/// <summary>
	/// Gives each output a stream in memory that stays readable after the writer closes it.
	/// </summary>
	public class MemoryGPSFileStreamFactory : AbstractGPSFileStreamFactory
	{
		public Stream GetStream(DateTime time, String converterReference, String defaultExtension, bool isNew)
		{
			return new MemoryStreamAlwaysOpen();
		}
	}
}
