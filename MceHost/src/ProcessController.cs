using System;
using System.IO;
using System.Net;
using System.Threading;

namespace MceHost
{
    /// <summary>
    /// The host's remote controller. While it lives it runs the host's file server, which answers
    /// HTTP GET with the files under the host's working directory.
    /// </summary>
    public class ProcessController : MarshalByRefObject, IDisposable
    {
        private HttpListener fileServer;
        private string root;

        public ProcessController(int fileServerPort)
        {
            root = Directory.GetCurrentDirectory();
            fileServer = new HttpListener();
            fileServer.Prefixes.Add("http://" + (DefaultMceHostSettings.CurrentBindTo ?? "+") + ":" + fileServerPort + "/");
            fileServer.Start();
            Thread serverThread = new Thread(new ThreadStart(ServeFiles));
            serverThread.IsBackground = true;
            serverThread.Start();
        }

        private void ServeFiles()
        {
            while (fileServer.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = fileServer.GetContext();
                }
                catch (Exception)
                {
                    // The listener was stopped by Dispose.
                    return;
                }

                HttpListenerResponse response = context.Response;
                try
                {
                    string path = Path.Combine(root, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/'));
                    if (!File.Exists(path))
                    {
                        response.StatusCode = 404;
                    }
                    else
                    {
                        byte[] content = File.ReadAllBytes(path);
                        response.ContentLength64 = content.Length;
                        response.OutputStream.Write(content, 0, content.Length);
                    }
                    response.Close();
                }
                catch (Exception)
                {
                    // This request failed (the client went away, or it was already answered):
                    // end it alone and go on with the next one.
                    response.Abort();
                }
            }
        }

        public void Dispose()
        {
            if (fileServer.IsListening)
            {
                fileServer.Close();
            }
        }
    }
}
