// Stand-in for the remote-control server's console: prints what the devices report and loads the scene typed on each line
// (or given as an argument: sent to every device when it connects) on every connected device.
// Usage: dotnet run --project stubs/RemoteControl [scene] [port]
using System;
using System.Threading;
using System.Threading.Tasks;
using RemoteControl;

static class Program
{
	static int Main(string[] args)
	{
		var server = new RemoteControlServer();
		int port = RemoteControlServer.DefaultPort;
		foreach(var arg in args)
		{
			if(int.TryParse(arg, out var number))
				port = number;
			else
				server.SceneOnConnect = arg;
		}
		if(!server.Start(port))
		{
			Console.Error.WriteLine("RemoteControl | cannot bind 127.0.0.1:" + port);
			return 1;
		}
		Console.WriteLine("RemoteControl | port " + port + ", broadcasting to 23456; type a scene name to load it");

		// Standard input is read on another thread, so polling never waits for a line; at its end the server keeps running.
		Task<string> line = Task.Run(Console.ReadLine);
		while(true)
		{
			server.Poll();
			if(line != null && line.IsCompleted)
			{
				if(!string.IsNullOrWhiteSpace(line.Result))
				{
					if(server.Connections.Count == 0)
						Console.WriteLine("RemoteControl | no device connected");
					server.SendChangeScene(line.Result.Trim());
				}
				line = line.Result == null ? null : Task.Run(Console.ReadLine);
			}
			Thread.Sleep(5);
		}
	}
}
