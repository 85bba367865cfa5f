// Stand-in server (not the real game backend): the console program - parses the options, starts the
// StandInServer, prints its three addresses and runs the console commands read from standard input.
using System;
using System.Threading;

namespace Server
{
	public static class Program
	{
		const string Usage = "usage: Server [--web-port N] [--rc-port N] [--game-port N] [--message TEXT] [--protocol N] [--level NAME] [--servers N]";

		public static int Main(string[] args)
		{
			int iWebPort = 8780, iRcPort = 8781, iGamePort = 8782, iProtocol = MMO.Common.Operations.Login.PROTOCOL_ID, iServers = 2;
			string strMessage = "", strLevel = "Level1";
			try
			{
				for (int i = 0; i < args.Length; i += 2)
				{
					if (i + 1 >= args.Length)
						throw new ArgumentException("no value for " + args[i]);
					string strValue = args[i + 1];
					switch (args[i])
					{
						case "--web-port": iWebPort = int.Parse(strValue); break;
						case "--rc-port": iRcPort = int.Parse(strValue); break;
						case "--game-port": iGamePort = int.Parse(strValue); break;
						case "--message": strMessage = strValue; break;
						case "--protocol": iProtocol = int.Parse(strValue); break;
						case "--level": strLevel = strValue; break;
						case "--servers": iServers = int.Parse(strValue); break;
						default: throw new ArgumentException("unknown option " + args[i]);
					}
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e.Message);
				Console.Error.WriteLine(Usage);
				return 2;
			}

			using (var server = new StandInServer(iWebPort, iRcPort, iGamePort, strMessage, iProtocol, strLevel, iServers))
			{
				server.Start();
				Console.WriteLine("web http://127.0.0.1:" + server.WebPort);
				Console.WriteLine("reception 127.0.0.1:" + server.RcPort);
				Console.WriteLine("game 127.0.0.1:" + server.GamePort);

				string strLine;
				while ((strLine = Console.ReadLine()) != null)
				{
					if (strLine.Trim() == "quit")
						return 0;
					Console.Write(server.Command(strLine));
				}
				// standard input closed (e.g. "< /dev/null &"): keep serving until killed
				Thread.Sleep(Timeout.Infinite);
			}
			return 0;
		}
	}
}
