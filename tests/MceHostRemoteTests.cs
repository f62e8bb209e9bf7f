/*
 * Drives the remoting host in-process. The constructor binds hosts to loopback, sends Console
 * output to a StringWriter the tests read, and replaces Console input with a Keyboard whose
 * ReadLine blocks until a test sets Enter. Each host runs on its own thread, and the tests wait
 * for it by polling the captured output or the channel registry. They then talk to it over TCP
 * remoting and HTTP, end it with Enter or a remote Shutdown, and check that it is gone. FreePort
 * supplies the ports, and holding one of them open checks that channel creation steps past a taken
 * port.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using MceHost;
using Xunit;

public class MceHostRemoteTests : IDisposable
{
    // Console.In for the host: ReadLine returns once the test presses Enter.
    class Keyboard : TextReader
    {
        /// <summary>
        /// A manual-reset event stays set, so once a test sets it every later ReadLine also returns
        /// at once; the finally block relies on this to free a host still waiting.
        /// </summary>
        public readonly ManualResetEvent Enter = new ManualResetEvent(false);
        public override string ReadLine() { Enter.WaitOne(); return ""; }
    }

    readonly StringWriter output = new StringWriter();
    readonly Keyboard keyboard = new Keyboard();

    public MceHostRemoteTests()
    {
        DefaultMceHostSettings.Global = new DefaultMceHostSettings { BindTo = "127.0.0.1" };
        Console.SetOut(output);
        Console.SetIn(keyboard);
    }

    public void Dispose()
    {
        // Only Console.Out is put back, pointed at real standard output with AutoFlush so nothing
        // is left buffered.
        Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
    }

    internal static int FreePort()
    {
        // Port 0 lets the OS pick an unused port, and the listener is stopped straight away, so
        // the number is only known to be free at the moment it is read.
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    Thread Run(ThreadStart host)
    {
        Thread t = new Thread(host);
        t.Start();
        return t;
    }

    [Fact]
    public void UsageIsPrintedForQuestionMark()
    {
        // Main is not public, so it is reached by reflection; with "/?" it is expected to print
        // the usage line instead of starting a host.
        typeof(MceHostRemote).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new[] { "/?" } });
        Assert.Contains("MceHostRemote [port]", output.ToString());
    }

    [Fact]
    public void HostPublishesTheControllerAndServesFilesUntilEnter()
    {
        // The asked port is taken: the channel moves on, and the file server takes the port after the channel's.
        int port = FreePort();
        TcpListener taken = new TcpListener(IPAddress.Loopback, port);
        taken.Start();
        // Both names carry the port number; big is a relative path, so it also lands in the
        // current directory, and it holds 5 << 20 = 5,242,880 zero bytes.
        string file = Path.Combine(Directory.GetCurrentDirectory(), "served-" + port + ".txt"), big = "big-" + port + ".bin";
        File.WriteAllText(file, "served bytes");
        File.WriteAllBytes(big, new byte[5 << 20]);
        Thread host = Run(() => new MceHostRemote().RunHostRemote(new[] { port.ToString() }));
        try
        {
            Match listening;
            while (!(listening = Regex.Match(output.ToString(), "Listening on port: (\\d+)")).Success && host.IsAlive) Thread.Sleep(20);
            // The file server is expected on the port right after the channel's: a channel on
            // 50001 puts files on 50002.
            int channelPort = int.Parse(listening.Groups[1].Value), filePort = channelPort + 1;
            Assert.True(channelPort > port);
            // GetObject makes no network call, so the ToString below is the first call that must
            // reach the host through the proxy.
            object controller = Activator.GetObject(typeof(ProcessController), "tcp://localhost:" + channelPort + "/MceHostRemote_ProcessController");
            Assert.True(RemotingServices.IsTransparentProxy(controller));
            Assert.Equal("MceHost.ProcessController", controller.ToString());

            // A download the client cuts short ends that request alone: the next GET gets its file.
            using (TcpClient client = new TcpClient("127.0.0.1", filePort))
            {
                // A small window keeps the server writing when the client resets the connection.
                client.ReceiveBufferSize = 4096;
                // Lingering on with a zero timeout makes Dispose reset the connection instead of
                // closing it gracefully.
                client.LingerState = new LingerOption(true, 0);
                byte[] request = Encoding.ASCII.GetBytes("GET /" + big + " HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n");
                client.GetStream().Write(request, 0, request.Length);
                // Reading part of the response shows that the server has started sending before
                // the client drops.
                client.GetStream().Read(new byte[100], 0, 100);
            }
            HttpWebRequest next = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + filePort + "/" + Path.GetFileName(file));
            // Ten seconds caps the wait if the server is still stuck on the aborted download.
            next.Timeout = 10000;
            using (StreamReader reader = new StreamReader(next.GetResponse().GetResponseStream()))
                Assert.Equal("served bytes", reader.ReadToEnd());
            WebClient web = new WebClient();
            WebException missing = Assert.Throws<WebException>(() => web.DownloadString("http://127.0.0.1:" + filePort + "/nothing.txt"));
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)missing.Response).StatusCode);

            // After Enter the host thread must end, its channel must be unregistered and the file
            // port must stop answering.
            keyboard.Enter.Set();
            Assert.True(host.Join(5000));
            Assert.Null(ChannelServices.GetChannel("MceHostRemote"));
            Assert.Throws<WebException>(() => web.DownloadString("http://127.0.0.1:" + filePort + "/" + Path.GetFileName(file)));
        }
        finally
        {
            // Setting Enter again does no harm after a pass, and it frees a host still blocked on
            // ReadLine when an assertion failed early.
            keyboard.Enter.Set();
            taken.Stop();
            File.Delete(file);
            File.Delete(big);
        }
    }

    [Fact]
    public void ScriptProcessHostEndsWhenAClientShutsItDown()
    {
        int port = FreePort();
        Thread host = Run(() => new MceHostRemote().RunScriptProcessHost(new[] { port.ToString(), "-ScriptProcessHost" }));
        while (ChannelServices.GetChannel("MceHostRemote") == null) Thread.Sleep(20);
        ScriptController controller = (ScriptController)Activator.GetObject(typeof(ScriptController), "tcp://localhost:" + port + "/MceHostRemote_ScriptProcess");
        // No Enter is pressed here, so the remote Shutdown alone has to end the host thread.
        controller.Shutdown();
        Assert.True(host.Join(5000));
        // The two messages must appear in this order on adjacent lines.
        Assert.Contains("Finished waiting." + Environment.NewLine + "Unregistered channel.", output.ToString());
    }

    [Fact]
    public void TakenPortMovesOnAndASecondChannelOfTheSameNameFails()
    {
        int port = FreePort();
        TcpListener taken = new TcpListener(IPAddress.Loopback, port);
        taken.Start();
        RemotingChannelConfig config = new RemotingChannelConfig("PortTest", "tcp");
        int got = port;
        // got goes in as the wanted port and comes back as the port actually used, and the return
        // value is the channel's name.
        Assert.Equal("PortTest", config.CreateChannelOnPort(ref got));
        taken.Stop();
        Assert.True(got > port);
        try
        {
            int again = FreePort();
            // A second channel under a name that is already registered fails with
            // RemotingException.
            Assert.Throws<RemotingException>(() => new RemotingChannelConfig("PortTest", "tcp").CreateChannelOnPort(ref again));
            // The failed create let its port go.
            new TcpListener(IPAddress.Loopback, again).Start();
            // An empty or unknown name must leave the registered channel in place.
            config.UnregisterChannel("");
            config.UnregisterChannel("NoSuchChannel");
            Assert.NotNull(ChannelServices.GetChannel("PortTest"));
        }
        finally
        {
            config.UnregisterChannel("PortTest");
        }
        Assert.Null(ChannelServices.GetChannel("PortTest"));
    }
}
