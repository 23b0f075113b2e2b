/*
 * Serves SOAP over HTTP on a free loopback port for the tester's tests: each request is recorded
 * with its SOAPAction header and answered with the same fault. The constructor picks a port
 * through FreePort, starts the HttpListener and queues the first Answer. Each Answer queues the
 * next one before handling its own request, so the listener keeps accepting until Dispose closes
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace HybridStoreTester.Tests
{
    /// <summary>
    /// An HTTP endpoint on 127.0.0.1 that keeps each SOAP request it gets and answers it with a
    /// HybridStoreFault, as the service does for an unknown file.
    /// </summary>
    sealed class FakeService : IDisposable
    {
        /// <summary>
        /// The fault is fixed, so every call, whatever its operation, gets the same FileNotFound
        /// error.
        /// </summary>
        const string Fault = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><s:Fault>" +
            "<faultcode>s:Client</faultcode><faultstring>FileNotFound</faultstring><detail>" +
            "<HybridStoreFault xmlns=\"http://schemas.datacontract.org/2004/07/HybridStore.API\">" +
            "<ErrorCode>FileNotFound</ErrorCode><ErrorMessage>No file 4711</ErrorMessage><Operation>readFile</Operation>" +
            "</HybridStoreFault></detail></s:Fault></s:Body></s:Envelope>";

        readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Filled from listener callbacks on other threads; Answer adds to it under a lock on the
        /// list itself.
        /// </summary>
        public readonly List<string> Requests = new List<string>();

        public FakeService()
        {
            Port = FreePort();
            listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            listener.Start();
            listener.BeginGetContext(Answer, null);
        }

        public int Port { get; }

        public string Url => $"http://127.0.0.1:{Port}/HybridStore";

        public static int FreePort()
        {
            // Port 0 lets the system choose a free port; stopping the probe releases it for the
            // HttpListener.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        void Answer(IAsyncResult ar)
        {
            HttpListenerContext context;
            // Once Dispose has closed the listener, EndGetContext throws; returning here ends the
            // callback chain without queuing another.
            try { context = listener.EndGetContext(ar); }
            catch (Exception) { return; }
            // The next wait is queued before this request is handled, so a second request is not
            // left waiting.
            listener.BeginGetContext(Answer, null);

            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                // Each entry is the SOAPAction header, a newline, then the request body.
                var request = context.Request.Headers["SOAPAction"] + "\n" + reader.ReadToEnd();
                lock (Requests)
                    Requests.Add(request);
            }
            // The bindings encode with MTOM, so the fault goes back as one XOP part.
            var body = Encoding.UTF8.GetBytes("--part\r\nContent-ID: <fault>\r\nContent-Transfer-Encoding: 8bit\r\n" +
                "Content-Type: application/xop+xml;charset=utf-8;type=\"text/xml\"\r\n\r\n" + Fault + "\r\n--part--\r\n");
            // Status 500 is what SOAP over HTTP uses for faults; KeepAlive off closes the
            // connection after every reply.
            context.Response.StatusCode = 500;
            context.Response.KeepAlive = false;
            // The boundary and start values must match the "--part" delimiters and the Content-ID
            // written into body.
            context.Response.ContentType = "multipart/related;type=\"application/xop+xml\";boundary=\"part\";start=\"<fault>\";start-info=\"text/xml\"";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        public void Dispose() => listener.Close();
    }
}
