// Stand-in for the game's multiplayer server, as a console program: parses its arguments and polls the GameServer.
// Usage: dotnet run --project stubs/GameServer [port] [mode] [match seconds] [capture limit]
using System;
using System.Globalization;
using System.Threading;
using Oblerio;

static class Program
{
	static int Main(string[] args)
	{
		int port = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 10422;
		RoomType mode = args.Length > 1 ? Enum.Parse<RoomType>(args[1], true) : RoomType.DeathMatch;
		float seconds = args.Length > 2 ? float.Parse(args[2], CultureInfo.InvariantCulture) : 300;
		int captures = args.Length > 3 ? int.Parse(args[3], CultureInfo.InvariantCulture) : 3;

		var server = new GameServer();
		if (!server.Start(port, mode, seconds, captures))
		{
			Console.Error.WriteLine("[GameServer] cannot bind " + UnityEngine.Host.NetworkAddress + ":" + port);
			return 1;
		}
		while (true)
		{
			server.Poll();
			Thread.Sleep(5);
		}
	}
}
