/*
 * Checks the device context's named parameters and its decoder state. Every set reports a change,
 * even to the same value or to null, and parameters read back both through GetProperty and as
 * dynamic members. Replacing the state calls exit on the old state before enter on the new one.
 */
using System.Collections.Generic;
using Microsoft.CSharp.RuntimeBinder;
using Xunit;

namespace LoggerLib.Tests
{
    public class DeviceContextTests
    {
        /// <summary>
        /// Adds each enter and exit, with its name, to a shared list, so the order of calls across
        /// states can be compared.
        /// </summary>
        private class RecordingState : LinkDecoderState
        {
            private readonly string name;
            private readonly List<string> calls;

            public RecordingState(string name, List<string> calls)
            {
                this.name = name;
                this.calls = calls;
            }

            public object getDataPacket(DeviceContext context) { return null; }
            public void exitState(DeviceContext context) { calls.Add("exit " + name); }
            public void enterState(DeviceContext context) { calls.Add("enter " + name); }
        }

        [Fact]
        public void ParametersReportChangesAndReadAsMembers()
        {
            using (DeviceContext dc = DeviceContextFactory.GetNewDeviceContext(DeviceContext.DEVICE_TYPE_TELDEVIA, null))
            {
                var changes = new List<string>();
                dc.PropertyChanged += (s, e) => changes.Add(e.PropertyName);
                dc.SetProperty("interval", 5);
                dc.SetProperty("interval", 5);
                // Members of the context used as a dynamic object map to the same parameters as
                // SetProperty and GetProperty.
                dynamic d = dc;
                d.interval = 6;
                d.owner = null;
                d.owner = "Ann";
                Assert.Equal(new[] {"interval", "interval", "owner", "owner"}, changes);
                Assert.Equal(6, dc.GetProperty("interval"));
                Assert.Equal("Ann", (string) d.owner);

                object value;
                // An unknown name gives false from the out form, a LoggerException from the plain
                // form and a RuntimeBinderException when read as a dynamic member.
                Assert.False(dc.GetProperty("unknown", out value));
                Assert.Throws<LoggerException>(() => dc.GetProperty("unknown"));
                Assert.Throws<RuntimeBinderException>(() => (object) d.unknown);
            }
        }

        [Fact]
        public void StateChangeExitsTheOldAndEntersTheNew()
        {
            var calls = new List<string>();
            var a = new RecordingState("a", calls);
            using (DeviceContext dc = DeviceContextFactory.GetNewDeviceContext(DeviceContext.DEVICE_TYPE_TELDEVIA, null))
            {
                dc.state = a;
                // Setting the state it already holds calls neither exit nor enter: the list holds
                // only one "enter a".
                dc.state = a;
                dc.state = new RecordingState("b", calls);
                // Null exits b and enters nothing, leaving the context without a state.
                dc.state = null;
                Assert.Null(dc.state);
            }
            Assert.Equal(new[] {"enter a", "exit a", "enter b", "exit b"}, calls);
        }
    }
}
