using System;

namespace LoggerLib
{
	/// <summary>
	/// Singleton factory to provide all kinds of DeviceContext instances
	/// </summary>
	public interface DeviceContextFactoryInterface 
	{
		/// <summary>
		/// Get an instance of a DeviceContext
		/// </summary>
		/// <param name="deviceType">the device type used to find the right context</param>
		/// <param name="deviceReference">reference such as serial port</param>
		/// <returns>the device context</returns>
		DeviceContext GetInstance(String deviceType, String deviceReference);

		/// <summary>
		/// Can only handle certain context types.
		/// </summary>
		/// <param name="deviceType">the type of device this factory must handle</param>
		/// <returns>true if it can handle it</returns>
		bool CanHandle(String deviceType);
	}
}
