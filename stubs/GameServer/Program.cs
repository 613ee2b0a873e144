// Stand-in for the studio's game server (plain, in memory): runs the Server on 127.0.0.1 until
// Ctrl+C. Usage: GameServer [port] [--latest-client-version VERSION] [--lowest-stamp STAMP]
// [--maintenance], port 8080 by default; the options set the server's settings of those names.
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
			int first = args.Length > 0 && !args[0].StartsWith("--", StringComparison.Ordinal) ? 1 : 0;
			if (first == 1 && (!int.TryParse(args[0], NumberStyles.None, CultureInfo.InvariantCulture, out port) || port > 65535))
			{
				return Usage();
			}

			ManualResetEvent done = new ManualResetEvent(false);
			Console.CancelKeyPress += (sender, e) => { e.Cancel = true; done.Set(); };
			using (Server server = new Server(port))
			{
				for (int i = first; i < args.Length; i++)
				{
					int stamp;
					if (args[i] == "--maintenance")
					{
						server.Maintenance = true;
					}
					else if (args[i] == "--latest-client-version" && i + 1 < args.Length)
					{
						server.LatestClientVersion = args[++i];
					}
					else if (args[i] == "--lowest-stamp" && i + 1 < args.Length && int.TryParse(args[++i], NumberStyles.None, CultureInfo.InvariantCulture, out stamp))
					{
						server.LowestStamp = stamp;
					}
					else
					{
						return Usage();
					}
				}
				server.Start();
				Console.WriteLine("game server stand-in listening on http://127.0.0.1:" + server.Port + "/vmh/gate (Ctrl+C ends it)");
				done.WaitOne();
				Console.WriteLine("game server stand-in stopping");
			}
			return 0;
		}

		private static int Usage()
		{
			Console.Error.WriteLine("usage: GameServer [port] [--latest-client-version VERSION] [--lowest-stamp STAMP] [--maintenance]");
			return 2;
		}
	}
}
