/*
 * Checks the generated COM event provider for the Slinkx control against a hand-written connection
 * point. Adding a handler makes the provider find the connection point and advise a sink, removing
 * a handler unadvises its sink, and disposing the provider releases the rest. Events fired at the
 * sinks must reach the handlers, including values the handlers write back through ref parameters.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;
using SLINKXLib;
using Xunit;

public class SlinkxTests
{
    // A control's connection point: keeps the advised sinks by cookie, as COM does.
    class ConnectionPoint : IConnectionPointContainer, IConnectionPoint
    {
        /// <summary>
        /// Keyed by the cookie Advise hands out, so Unadvise can find the sink again.
        /// </summary>
        public readonly Dictionary<int, _DSlinkxEvents> Sinks = new Dictionary<int, _DSlinkxEvents>();
        public Guid Asked;
        /// <summary>
        /// Cookies start at 100 and rise by one with each Advise, so none is zero and none repeats.
        /// </summary>
        int next = 100;

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP) { Asked = riid; ppCP = this; }
        public void Advise(object pUnkSink, out int pdwCookie) { pdwCookie = next++; Sinks.Add(pdwCookie, (_DSlinkxEvents)pUnkSink); }
        /// <summary>
        /// The assertion fails the test if the provider unadvises a cookie it was never given or
        /// gives one back twice.
        /// </summary>
        public void Unadvise(int dwCookie) { Assert.True(Sinks.Remove(dwCookie)); }
        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum) { throw new NotImplementedException(); }
        public void GetConnectionInterface(out Guid pIID) { throw new NotImplementedException(); }
        public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC) { throw new NotImplementedException(); }
        public void EnumConnections(out IEnumConnections ppEnum) { throw new NotImplementedException(); }

        public void FireDevice(string device, string message)
        {
            // Copied to a list first, so a handler that unadvises while events fire does not
            // change the dictionary during the enumeration.
            foreach (_DSlinkxEvents sink in new List<_DSlinkxEvents>(Sinks.Values))
                sink.SlinkeDeviceEvent(ref device, ref message);
        }
    }

    [Fact]
    public void HandlersReceiveEventsFiredAtTheConnectionPoint()
    {
        ConnectionPoint control = new ConnectionPoint();
        _DSlinkxEvents_Event events = new _DSlinkxEvents_EventProvider(control);
        List<string> got = new List<string>();
        _DSlinkxEvents_SlinkeDeviceEventEventHandler onDevice = (ref string d, ref string m) => got.Add(d + ":" + m);
        events.SlinkeDeviceEvent += onDevice;
        events.Error += (short n, ref string desc, int sc, string src, string help, int ctx, ref bool cancel) => { desc = "handled " + n; cancel = true; };

        // The provider must ask the container for the events interface by this GUID.
        Assert.Equal(new Guid("8671AC35-F9AC-11D1-A181-0040055DB487"), control.Asked);
        // One sink for each subscribed handler: the device handler and the error handler.
        Assert.Equal(2, control.Sinks.Count);
        control.FireDevice("tv", "power");
        Assert.Equal(new[] { "tv:power" }, got);

        string description = "bad code";
        bool cancelDisplay = false;
        foreach (_DSlinkxEvents sink in control.Sinks.Values)
            sink.Error(7, ref description, 0, "src", "", 0, ref cancelDisplay);
        Assert.Equal("handled 7", description);
        Assert.True(cancelDisplay);

        events.SlinkeDeviceEvent -= onDevice;
        Assert.Single(control.Sinks);
        control.FireDevice("tv", "mute");
        // The removed handler's sink is gone, so "mute" is not recorded.
        Assert.Single(got);

        ((IDisposable)events).Dispose();
        Assert.Empty(control.Sinks);
    }
}
