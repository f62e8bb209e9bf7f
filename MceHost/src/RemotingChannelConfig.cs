using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;

namespace MceHost
{
    /// <summary>
    /// Registers the host's remoting channel of one protocol under one name.
    /// </summary>
    public class RemotingChannelConfig
    {
        private string name;
        private string protocol;

        public RemotingChannelConfig(string name, string protocol)
        {
            this.name = name;
            this.protocol = protocol;
        }

        /// <summary>
        /// Registers the channel on port, or on the next free port after it, which is handed
        /// back; returns the channel's name.
        /// </summary>
        public string CreateChannelOnPort(ref int port)
        {
            for (int tryPort = port; tryPort <= IPEndPoint.MaxPort; tryPort++)
            {
                IDictionary properties = new Hashtable();
                properties["name"] = name;
                properties["port"] = tryPort;
                if (DefaultMceHostSettings.CurrentBindTo != null)
                {
                    properties["bindTo"] = DefaultMceHostSettings.CurrentBindTo;
                }

                IChannelReceiver channel;
                try
                {
                    channel = CreateChannel(properties);
                }
                catch (SocketException)
                {
                    // The port is taken: try the next one.
                    continue;
                }

                try
                {
                    ChannelServices.RegisterChannel(channel, false);
                }
                catch (RemotingException)
                {
                    channel.StopListening(null);
                    throw;
                }
                port = tryPort;
                return name;
            }
            throw new RemotingException("No free port for channel " + name + " from port " + port + ".");
        }

        private IChannelReceiver CreateChannel(IDictionary properties)
        {
            switch (protocol.ToLower())
            {
                case "tcp":
                    return new TcpChannel(properties, null, null);
                default:
                    throw new RemotingException("Unknown remoting protocol: " + protocol);
            }
        }

        /// <summary>
        /// Unregisters the channel of that name; an empty or unknown name does nothing.
        /// </summary>
        public void UnregisterChannel(string channelName)
        {
            IChannel channel = string.IsNullOrEmpty(channelName) ? null : ChannelServices.GetChannel(channelName);
            if (channel != null)
            {
                ChannelServices.UnregisterChannel(channel);
            }
        }
    }
}
