// A plain stand-in for the management server, the host that the servers of other machines register with.
// It listens on a loopback port, accepts the registrations that the Server Configurator posts to "/registration"
// and keeps what it was sent. Start it by hand with: mono ManagementServer.exe [port]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using static System.FormattableString;

namespace VideoOS.ManagementServer
{
    public sealed class ManagementServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly List<string> _registrations = new List<string>();

        /// <summary>
        /// Starts listening on http://localhost:{port}/ and http://127.0.0.1:{port}/.
        /// </summary>
        public ManagementServer(int port)
        {
            _listener.Prefixes.Add(Invariant($"http://localhost:{port}/"));
            _listener.Prefixes.Add(Invariant($"http://127.0.0.1:{port}/"));
            _listener.Start();
            _listener.BeginGetContext(OnRequest, null);
        }

        /// <summary>
        /// Gets the registrations received so far, each as it was sent: "{endpoint name}={endpoint address}".
        /// </summary>
        public IList<string> Registrations
        {
            get
            {
                lock (_registrations)
                {
                    return _registrations.ToArray();
                }
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void OnRequest(IAsyncResult asyncResult)
        {
            HttpListenerContext context;
            try
            {
                context = _listener.EndGetContext(asyncResult);
                _listener.BeginGetContext(OnRequest, null);
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            catch (HttpListenerException)
            {
                return;
            }

            var request = context.Request;
            if (request.HttpMethod == "POST" && request.Url.AbsolutePath.EndsWith("/registration", StringComparison.Ordinal))
            {
                using (var reader = new StreamReader(request.InputStream))
                {
                    var registration = reader.ReadToEnd();
                    lock (_registrations)
                    {
                        _registrations.Add(registration);
                    }
                    Console.WriteLine(Invariant($"Registered {registration}"));
                }
            }
            else
            {
                context.Response.StatusCode = (int)HttpStatusCode.NotFound;
            }
            context.Response.Close();
        }

        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0], System.Globalization.CultureInfo.InvariantCulture) : 8080;
            using (new ManagementServer(port))
            {
                Console.WriteLine(Invariant($"Management server stand-in listening on http://localhost:{port}/. Press Enter to stop."));
                Console.ReadLine();
            }
        }
    }
}
