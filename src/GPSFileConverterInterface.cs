using System;


namespace LoggerLib
{
	/// <summary>
	/// Contract for a converter that can convert raw device data into
	/// any type of output format (GPX, CSV, etc.)
	/// </summary>
	public interface GPSFileConverterInterface
	{
		/// <summary>
		/// Add and remove take EventHandler delegates, so removal needs a delegate equal to the one
		/// added.
		/// </summary>
		void addListener(EventHandler<ProgressEventArgs> progressListener);

		void removeListener(EventHandler<ProgressEventArgs> progressListener);

		void writeLogFmtHeader(GPSRecord fmt);

		void addLogRecord(GPSRecord r);

		bool needPassToFindFieldsActivatedInLog();
		
		void setActiveFileFields(GPSRecord activeFileFieldsFormat);
		
		bool NextPass();
		
		void Stop();
		
		void NewTrack();
		
		void FinaliseFile();
	}
}
