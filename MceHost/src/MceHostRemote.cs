using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Threading;


namespace MceHost
{
    public class MceHostRemote
    {
        [STAThread]
        private static void Main(string[] args)
        {
            MceHostRemote host = new MceHostRemote();

            DefaultMceHostSettings.Global = null;

            if (args.Length > 0)
            {
                if (args[0] == "-?" || args[0] == "/?")
                {
                    host.ShowUsage();
                    return;
                }
            }

            // Script-process mode only starts when the flag is the second argument, so the first
            // argument is still read as the port.
            if (args.Length > 1 && args[1] == "-ScriptProcessHost")
            {
                host.RunScriptProcessHost(args);
            }
            else
            {
                host.RunHostRemote(args);
            }
        }

        public MceHostRemote()
        {
            try
            {
                // The lease setters can throw RemotingException once remoting has started in this
                // AppDomain; catching it keeps construction going with the lease values already in
                // effect.
                LifetimeServices.LeaseTime = new TimeSpan(8, 0, 0, 0);
                LifetimeServices.RenewOnCallTime = new TimeSpan(1, 0, 0, 0);
            }
            catch(RemotingException)
            {
            }
        }

        public void ShowUsage()
        {
            Console.WriteLine("Use MceHostRemote to start a remote listening session, which");
            Console.WriteLine("listens for incoming requests from MceHost.exe UI.\n");
            Console.WriteLine("Usage:");
            Console.WriteLine("\nMceHostRemote [port]\n");
            Console.WriteLine("port    - the port number on which to listen.  If not specified,");
            Console.WriteLine("          port 8085 is used.\n");
        }

        /// <summary>
        /// This usage expects a specific set of arguments.  It will not
        /// work for command line calls.
        /// </summary>
        public void RunScriptProcessHost(string[] args)
        {
            int port = (args.Length > 0 ? int.Parse(args[0]) : 8085);
            string channelNameOut = "";

            RemotingChannelConfig remotingConfig = new RemotingChannelConfig("MceHostRemote", "tcp");
            ManualResetEvent shutdownEvent = new ManualResetEvent(false);
            ScriptController scriptController = new ScriptController(shutdownEvent);


            try
            {
                // The port goes in by ref, so any later use of it sees the value
                // CreateChannelOnPort leaves there.
                channelNameOut = remotingConfig.CreateChannelOnPort(ref port);

                RemotingServices.Marshal(scriptController, "MceHostRemote_ScriptProcess");
            }
            catch (RemotingException e)
            {
                remotingConfig.UnregisterChannel(channelNameOut);
                Console.WriteLine(e.ToString());

                return;
            }

            // Blocks until the ScriptController sets shutdownEvent; the channel stays registered
            // the whole time.
            shutdownEvent.WaitOne();
            shutdownEvent.Close();
            Console.WriteLine("Finished waiting.");
            remotingConfig.UnregisterChannel(channelNameOut);
            Console.WriteLine("Unregistered channel.");
        }

        public void RunHostRemote(string[] args)
        {
            int port = (args.Length > 0 ? int.Parse(args[0]) : 8085);

            RemotingChannelConfig remotingConfig =
                new RemotingChannelConfig("MceHostRemote", "tcp");
            string channelName = remotingConfig.CreateChannelOnPort(ref port);
            // Computed after the channel is created, so it follows the updated port, e.g. 8085
            // gives 8086.
            int fileServerPort =
                (args.Length > 1 ? int.Parse(args[1]) : port + 1);
            ProcessController procController = new ProcessController(fileServerPort);

            using (procController)
            {
                RemotingServices.Marshal(procController, "MceHostRemote_ProcessController");

                Console.WriteLine("Listening on port: " + port);
                Console.WriteLine("Hit Enter to exit...");
                Console.ReadLine();
                // Unregistering inside the using block closes the channel before procController is
                // disposed.
                remotingConfig.UnregisterChannel(channelName);
            }
        }
    }
}
