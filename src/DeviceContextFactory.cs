/*
 * Keeps a static registry of device context factories and of the contexts they have created, keyed
 * by a reference string. GetNewDeviceContext first reuses a live context stored under the given
 * reference and drops a disposed one. If none is reused, it asks the factories in list order for
 * the first that can handle the type, stores the new context under the reference, and generates a
 * reference when none was given. GetDeviceContext only looks up, and removes disposed entries it
 * finds.
 */
using System;
using System.Collections.Generic;
using LoggerLib.Properties;

namespace LoggerLib {
    public static class DeviceContextFactory {

        private static readonly List<DeviceContextFactoryInterface> factories = new List<DeviceContextFactoryInterface>();

        private static readonly Dictionary<string, DeviceContext> contexts = new Dictionary<string, DeviceContext>();


        static DeviceContextFactory() {
            factories.Add(new DefaultDeviceContextFactory());
        }

        public static void AddDeviceContextFactory(DeviceContextFactoryInterface factory) {
            // Inserting at index 0 means a factory added later is asked before earlier ones and
            // before the default, so it can take over a type the default also handles.
            factories.Insert(0, factory);
        }

        public static DeviceContext GetDeviceContext(string deviceContextReference) {
            DeviceContext context;
            // Dictionary.TryGetValue throws ArgumentNullException for a null key.
            // GetNewDeviceContext avoids this by checking for null first, but this method does
            // not.
            if (contexts.TryGetValue(deviceContextReference, out context)) {
                if (context != null && !context.IsDisposed) {
                    return context;
                } else if (context != null) {
                    contexts.Remove(deviceContextReference);
                }
            }
            return null;
        }

        private static int _refIdx = 0;
        private static string nextReference
        {
            // Post-increment means the first generated reference is "context_0", then "context_1",
            // and so on for the life of the process.
            get { return "context_" + _refIdx++; }
        }

        public static DeviceContext GetNewDeviceContext(string deviceType, string deviceContextReference) {
            DeviceContext context = null;
            if (deviceContextReference != null && contexts.TryGetValue(deviceContextReference, out context)) {
                if (context != null && !context.IsDisposed) {
                    // A live context under the same reference but of another type is an error; it
                    // is not replaced.
                    if (!context.deviceType.Equals(deviceType)) {
                        throw new LoggerException() {Message = string.Format(Resources.ERR_DEVICE_REFERENCE_EXISTS_WITH_OTHER_TYPE, deviceContextReference, context.deviceType)};
                    }
                    return context;
                } else if (context != null && context.IsDisposed) {
                    contexts.Remove(deviceContextReference);
                    context = null;
                }
            }
            foreach (DeviceContextFactoryInterface factory in factories) {
                if (factory.CanHandle(deviceType)) {
                    // A reference is generated only after a factory accepts the type, so an
                    // unsupported type does not use up a number.
                    deviceContextReference = deviceContextReference ?? nextReference;
                    context = factory.GetInstance(deviceType, deviceContextReference);
                    break;
                }
            }
            if (context != null) {
                contexts.Add(deviceContextReference, context);
                return context;
            }
            // Reached when no registered factory's CanHandle accepts the type.
            throw new LoggerException() { Message = string.Format(Resources.ERR_NoHandlerForDeviceTypeX0, deviceType) };
        }
    }
}
