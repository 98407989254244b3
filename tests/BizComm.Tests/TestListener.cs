/*
 * Serves HTTP on a loopback port for tests, answering each request on a background task. Every
 * request body and the JSESSIONID cookie it carried are appended to public lists, with null
 * meaning no cookie. A request that carries no cookie is given JSESSIONID=S1, and its reply is
 * whatever the answer function returns for its body. Dispose closes the listener, which ends the
 * serving loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace BizComm.Tests
{
    /// <summary>
    /// An HttpListener on 127.0.0.1 at a free port. It records each body and the JSESSIONID it
    /// brought, hands out JSESSIONID=S1 to a request without one, and answers what answer returns.
    /// </summary>
    sealed class TestListener : IDisposable
    {
        private readonly HttpListener m_oListener = new HttpListener();
        /// <summary>
        /// The port is fixed when the instance is created, and the constructor then registers this
        /// exact prefix.
        /// </summary>
        public readonly string Url = string.Format("http://127.0.0.1:{0}/", FreePort());
        public readonly List<byte[]> Bodies = new List<byte[]>();
        public readonly List<string> Sessions = new List<string>();

        public TestListener(Func<byte[], byte[]> answer)
        {
            m_oListener.Prefixes.Add(Url);
            m_oListener.Start();
            Task.Run(() =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    try
                    {
                        // GetContext throws once Dispose has closed the listener; returning here
                        // ends the background loop.
                        context = m_oListener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }

                    MemoryStream stream = new MemoryStream();
                    context.Request.InputStream.CopyTo(stream);
                    byte[] body = stream.ToArray();
                    // These lists are filled on the background task; the tests read them only
                    // after their post has returned.
                    Bodies.Add(body);
                    Cookie session = context.Request.Cookies["JSESSIONID"];
                    Sessions.Add(session == null ? null : session.Value);
                    if (session == null)
                    {
                        // Every new session gets the same id, S1, so tests can expect it exactly.
                        context.Response.AppendHeader("Set-Cookie", "JSESSIONID=S1; Path=/");
                    }

                    byte[] reply = answer(body);
                    context.Response.OutputStream.Write(reply, 0, reply.Length);
                    // Closing the response completes it, so the client's read of the reply can
                    // finish.
                    context.Response.Close();
                }
            });
        }

        public static int FreePort()
        {
            // Binding to port 0 lets the system choose an unused port, which is read back and
            // released.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            m_oListener.Close();
        }
    }
}
