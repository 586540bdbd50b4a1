/*
 * Runs a throwaway HTTP server on the loopback address so that a test can point the game's URL
 * settings at it and inspect what was sent. The constructor picks a free port, starts the listener
 * and arms the first accept. Serve handles each request: it re-arms the accept first, records the
 * method, path and body in Requests, and answers with the handler's status and body. Dispose
 * closes the listener, which ends the accept loop.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

/// <summary>A small HTTP server on this machine for the URL settings of a run; it answers with the test's handler.</summary>
public sealed class LocalHttp : IDisposable
{
	readonly HttpListener listener = new HttpListener();
	public readonly ConcurrentQueue<(string Method, string Path, string Body)> Requests = new ConcurrentQueue<(string, string, string)>();
	public readonly string Url;

	public LocalHttp(Func<string, (int Status, string Body)> handler)
	{
		// Binding a TcpListener to port 0 lets the OS choose a free port, which the HttpListener
		// then takes over once the probe stops.
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		Url = "http://127.0.0.1:" + port;
		listener.Prefixes.Add(Url + "/");
		listener.Start();
		// The handler rides along as the async state, so every later accept can reach it without a
		// field.
		listener.BeginGetContext(Serve, handler);
	}

	void Serve(IAsyncResult result)
	{
		HttpListenerContext context;
		try
		{
			context = listener.EndGetContext(result);
			// The next accept is armed before this request is handled, so a second request can
			// arrive while the handler runs.
			listener.BeginGetContext(Serve, result.AsyncState);
		}
		catch (Exception)
		{
			// EndGetContext throws once Dispose has closed the listener, and returning here stops
			// the loop.
			return;
		}
		string body = new StreamReader(context.Request.InputStream).ReadToEnd();
		Requests.Enqueue((context.Request.HttpMethod, context.Request.Url.AbsolutePath, body));
		// The handler sees only the path; the method and body are available to the test through
		// Requests.
		var (status, answer) = ((Func<string, (int, string)>)result.AsyncState)(context.Request.Url.AbsolutePath);
		context.Response.StatusCode = status;
		var bytes = Encoding.UTF8.GetBytes(answer);
		context.Response.OutputStream.Write(bytes, 0, bytes.Length);
		context.Response.Close();
	}

	public void Dispose()
	{
		listener.Close();
	}
}
