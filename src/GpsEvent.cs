namespace LoggerLib
{
	/// <summary>
	/// Events from the GPS that may be returned to clients
	/// </summary>
	public enum GpsEvent
	{
		/// <summary>
		/// No Event
		/// </summary>
		NO_EVENT,

		/// <summary>
		/// Event sent when the data being downloaded are not
		/// the same in the flash and our hardware buffer or
		/// whenever the download is completed
		/// </summary>
		LOG_DOWNLOAD_DONE,

		/// <summary>
		/// Event sent when the data being downloaded are 
		/// the same in the flash and our hardware buffer
		/// </summary>
		LOG_DOWNLOAD_SUCCESS,

		/// <summary>
		/// Event sent when the data being sent are mismatched 
		/// somewhere.
		/// </summary>
		DOWNLOAD_DATA_NOT_SAME_NEEDS_REPLY,

		/// <summary>
		/// Event sent when the download state changes.
		/// </summary>
		DOWNLOAD_STATE_CHANGE,

		/// <summary>
		/// Event sent when the GPS sent its response to the
		/// log download command - GPS will soon start
		/// streaming log data to the logger
		/// </summary>
		LOG_DOWNLOAD_STARTED,

		/// <summary>
		/// A problem was encountered and the model does not
		/// know of its own recovery path, the success of this
		/// command has been compromised and actions
		/// must be taken.
		/// </summary>
		EXCEPTION,
		
		/// <summary>
		/// The log download has failed. This state is
		/// not recoverable: the download may be tried 
		/// again or the debugging process left with a
		/// END_DATA_DEBUG command sent.
		/// </summary>
		LOG_DOWNLOAD_FAIL,

		/// <summary>
		/// Log download canceled by user
		/// </summary>
		LOG_DOWNLOAD_CANCELED,

		/// <summary>
		/// Log overwrite is disabled and log memory full, cannot start logging
		/// </summary>
		LOG_DOWNLOAD_NO_OVERWRITE
	};

}
