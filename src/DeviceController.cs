using LoggerLib.Cmds;

namespace LoggerLib
{
	/// <summary>
	/// Contract for a class controlling instances of a given type.
	/// </summary>
	public interface DeviceController
	{
		/// <summary>
		/// Execute the command
		/// </summary>
		/// <param name="cmd">the command to execute</param>
		void execute(DeviceCommand cmd);

		/// <summary>
		/// Run an infinite loop that wakes up periodically
		/// until the execution is finished
		/// </summary>
		void run();

	}
}
