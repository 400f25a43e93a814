namespace LoggerLib.Cmds
{
	/// <summary>
	/// Visitor to visit commands. 
	/// Allows code to deal with specific aspects of the communications
	/// with different GPS chipsets
	/// </summary>
	public interface CmdVisitor
	{
		/// <summary>
		/// Check that the packet we got back is a reply
		/// to the command that was just issued.
		/// Note: packages already filtered for validity and matching length.
		/// </summary>
		/// <param name="cmd">the command the visitor wants to validate</param>
		/// <returns>true if the command passed as parameter is an ack of the command this visitor was written for</returns>
		bool IsAcknowledgeOf(DeviceCommand cmd);
	}

}
