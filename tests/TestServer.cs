/*
 * Starts an HttpListener on a loopback URL and serves it from a background task. Each request body
 * is read whole and passed with the request to respond, and the returned status code and bytes are
 * sent back. The port comes from FreePort, and Dispose closes the listener, which ends the serving
 * loop.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

/// <summary>
/// An HTTP server on 127.0.0.1, on a free port, answering each request through respond.
/// </summary>
public sealed class TestServer : IDisposable
{
    readonly HttpListener listener = new HttpListener();
    readonly Func<HttpListenerRequest, byte[], (int, byte[])> respond;

    public TestServer(Func<HttpListenerRequest, byte[], (int, byte[])> respond)
    {
        this.respond = respond;
        url = "http://127.0.0.1:" + FreePort() + "/";
        listener.Prefixes.Add(url);
        listener.Start();
        Task.Run(Serve);
    }

    public readonly string url;

    public static int FreePort()
    {
        // Port 0 lets the OS choose an unused port, which is read from the endpoint and then
        // released so the listener can bind it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception)
            {
                // GetContextAsync throws once Dispose closes the listener, and returning here ends
                // Serve.
                return;
            }
            var body = new MemoryStream();
            context.Request.InputStream.CopyTo(body);
            var (status, answer) = respond(context.Request, body.ToArray());
            context.Response.StatusCode = status;
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }
    }

    public void Dispose()
    {
        listener.Close();
    }
}
