using System;
using System.Runtime.Remoting.Messaging;
using System.Threading;

namespace MceHost
{
    /// <summary>
    /// Published for the script process: a client's Shutdown lets the host end.
    /// </summary>
    public class ScriptController : MarshalByRefObject
    {
        private ManualResetEvent shutdownEvent;

        public ScriptController(ManualResetEvent shutdownEvent)
        {
            this.shutdownEvent = shutdownEvent;
        }

        // One-way: the host may end before a reply could reach the client.
        [OneWay]
        public void Shutdown()
        {
            shutdownEvent.Set();
        }
    }
}
