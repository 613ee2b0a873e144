// Stand-in for the studio's game server (plain, in memory): runs the Server on 127.0.0.1 until
// Ctrl+C. Usage: GameServer [port], port 8080 by default.
using System;
using System.Globalization;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = 8080;
			if (args.Length > 0 && (!int.TryParse(args[0], NumberStyles.None, CultureInfo.InvariantCulture, out port) || port > 65535))
			{
				Console.Error.WriteLine("usage: GameServer [port]");
				return 2;
			}

			ManualResetEvent done = new ManualResetEvent(false);
			Console.CancelKeyPress += (sender, e) => { e.Cancel = true; done.Set(); };
			using (Server server = new Server(port))
			{
				server.Start();
				Console.WriteLine("game server stand-in listening on http://127.0.0.1:" + server.Port + "/vmh/gate (Ctrl+C ends it)");
				done.WaitOne();
				Console.WriteLine("game server stand-in stopping");
			}
			return 0;
		}
	}
}
