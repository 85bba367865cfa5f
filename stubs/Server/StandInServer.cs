// Stand-in server (not the real game backend): one object that listens on 127.0.0.1 for the web part
// (router, message, ping over plain HTTP/1.1), the reception and the game server (one JSON object a line),
// keeps all state in memory under one lock, runs scheduled actions on a timer thread and the console commands.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using MMO.Common;
using MMO.Common.NetData;

namespace Server
{
	public partial class StandInServer : IDisposable
	{
		class Conn
		{
			public TcpClient m_client;
			public StreamWriter m_writer;
			public readonly object m_writeLock = new object();
			public bool m_bGame;
			public Account m_account;
			public GameItem m_item;
		}

		readonly object m_lock = new object();
		readonly int m_iWebPort, m_iRcPort, m_iGamePort, m_iProtocolId, m_iServers;
		readonly string m_strLevel;
		readonly List<Conn> m_conns = new List<Conn>();
		readonly List<KeyValuePair<double, Action>> m_timers = new List<KeyValuePair<double, Action>>();
		readonly Stopwatch m_clock = Stopwatch.StartNew();
		readonly Dictionary<string, Func<Conn, JsonElement, object>> m_rcOps, m_gameOps;
		TcpListener[] m_listeners = new TcpListener[0];
		Thread m_timerThread;
		List<KeyValuePair<Conn, string>> m_deferred;
		volatile bool m_bStopped;

		public int WebPort { get; private set; }
		public int RcPort { get; private set; }
		public int GamePort { get; private set; }
		public string Message { get; set; }

		/// <summary>
		/// Where the log lines go (logins, purchases, groups, answers, enters, kills); Console.Out by default.
		/// </summary>
		public TextWriter Log { get; set; }

		/// <summary>
		/// A port 0 means any free port (see WebPort, RcPort, GamePort after Start).
		/// </summary>
		public StandInServer(int webPort = 0, int rcPort = 0, int gamePort = 0, string message = "",
			int protocolId = MMO.Common.Operations.Login.PROTOCOL_ID, string level = "Level1", int servers = 2)
		{
			m_iWebPort = webPort;
			m_iRcPort = rcPort;
			m_iGamePort = gamePort;
			Message = message ?? "";
			m_iProtocolId = protocolId;
			m_strLevel = level;
			m_iServers = servers;
			Log = Console.Out;
			m_rcOps = ReceptionOps();
			m_gameOps = GameOps();
			LoadClans();
		}

		public void Start()
		{
			m_listeners = new[] { Listen(m_iWebPort, ServeWeb), Listen(m_iRcPort, c => ServeLines(c, false)), Listen(m_iGamePort, c => ServeLines(c, true)) };
			WebPort = ((IPEndPoint)m_listeners[0].LocalEndpoint).Port;
			RcPort = ((IPEndPoint)m_listeners[1].LocalEndpoint).Port;
			GamePort = ((IPEndPoint)m_listeners[2].LocalEndpoint).Port;
			m_timerThread = new Thread(TimerLoop) { IsBackground = true };
			m_timerThread.Start();
		}

		public void Dispose()
		{
			Conn[] conns;
			lock (m_lock)
			{
				if (m_bStopped)
					return;
				m_bStopped = true;
				m_timers.Clear();
				conns = m_conns.ToArray();
			}
			foreach (var listener in m_listeners)
				listener.Stop();
			foreach (var c in conns)
				c.m_client.Close();
			if (m_timerThread != null)
				m_timerThread.Join(1000);
		}

		#region Sockets

		TcpListener Listen(int iPort, Action<TcpClient> serve)
		{
			var listener = new TcpListener(IPAddress.Loopback, iPort);
			listener.Start();
			new Thread(() =>
			{
				try
				{
					while (!m_bStopped)
					{
						var client = listener.AcceptTcpClient();
						new Thread(() => serve(client)) { IsBackground = true }.Start();
					}
				}
				catch (Exception)
				{
				}
			}) { IsBackground = true }.Start();
			return listener;
		}

		void ServeWeb(TcpClient client)
		{
			using (client)
			{
				try
				{
					client.ReceiveTimeout = 5000;
					var stream = client.GetStream();
					var reader = new StreamReader(stream, Encoding.UTF8);
					string[] arRequest = (reader.ReadLine() ?? "").Split(' ');
					while (!string.IsNullOrEmpty(reader.ReadLine()))
					{
					}

					// "GET /path?q HTTP/1.1", or through a proxy "GET http://host/path?q HTTP/1.1"
					string strPath = arRequest.Length > 1 ? arRequest[1] : "/";
					int iScheme = strPath.IndexOf("://", StringComparison.Ordinal);
					if (iScheme >= 0)
					{
						int iSlash = strPath.IndexOf('/', iScheme + 3);
						strPath = iSlash < 0 ? "/" : strPath.Substring(iSlash);
					}
					strPath = strPath.Split('?', '#')[0];

					string strBody = strPath == "/rest/game/router.php" ? "127.0.0.1:" + RcPort
						: strPath == "/rest/game/message" ? Message ?? ""
						: strPath == "/ping" ? "pong" : null;
					byte[] body = Encoding.UTF8.GetBytes(strBody ?? "not found");
					stream.Write(Encoding.ASCII.GetBytes(string.Format(
						"HTTP/1.1 {0}\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: {1}\r\nConnection: close\r\n\r\n",
						strBody != null ? "200 OK" : "404 Not Found", body.Length)));
					if (arRequest[0] != "HEAD")
						stream.Write(body);
					client.Client.Shutdown(SocketShutdown.Send);
				}
				catch (Exception)
				{
				}
			}
		}

		void ServeLines(TcpClient client, bool bGame)
		{
			var c = new Conn { m_client = client, m_bGame = bGame, m_writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true } };
			lock (m_lock)
			{
				if (m_bStopped)
				{
					client.Close();
					return;
				}
				m_conns.Add(c);
			}
			try
			{
				var reader = new StreamReader(client.GetStream(), new UTF8Encoding(false));
				string strLine;
				while ((strLine = reader.ReadLine()) != null)
				{
					if (strLine.Trim().Length > 0)
						Dispatch(c, strLine);
				}
			}
			catch (Exception)
			{
			}
			client.Close();
			lock (m_lock)
			{
				m_conns.Remove(c);
				if (!m_bStopped)
					OnClosed(c);
			}
		}

		// Runs one request; the response goes out before the events that the request caused.
		void Dispatch(Conn c, string strLine)
		{
			int iId = 0;
			string strOp = "?";
			object response = null;
			lock (m_lock)
			{
				m_deferred = new List<KeyValuePair<Conn, string>>();
				try
				{
					using (var doc = JsonDocument.Parse(strLine))
					{
						JsonElement id, op, data;
						if (doc.RootElement.TryGetProperty("id", out id) && id.ValueKind == JsonValueKind.Number)
							iId = id.GetInt32();
						if (doc.RootElement.TryGetProperty("op", out op) && op.ValueKind == JsonValueKind.String)
							strOp = op.GetString();
						doc.RootElement.TryGetProperty("data", out data);
						Func<Conn, JsonElement, object> handler;
						if ((c.m_bGame ? m_gameOps : m_rcOps).TryGetValue(strOp, out handler))
							response = handler(c, data);
						else
							Print("unknown op " + strOp);
					}
				}
				catch (Exception e)
				{
					Print("op " + strOp + " failed: " + e.Message);
				}
				var result = (response ?? (response = Result(false))) as OperationResult;
				var ret = result != null && !result.m_bSuccess ? EOpRet.Failed : EOpRet.Success;
				Write(c, Json(new Dictionary<string, object> { { "id", iId }, { "ret", (int)ret }, { "data", response } }));
				var deferred = m_deferred;
				m_deferred = null;
				foreach (var pair in deferred)
					Write(pair.Key, pair.Value);
			}
		}

		void Write(Conn c, string strLine)
		{
			lock (c.m_writeLock)
			{
				try
				{
					c.m_writer.Write(strLine + "\n");
				}
				catch (Exception)
				{
					c.m_client.Close();
				}
			}
		}

		static string Json(object o)
		{
			return JsonSerializer.Serialize(o, StaticDb.JsonOptions);
		}

		static string EventLine(string strEvent, object data)
		{
			return Json(new Dictionary<string, object> { { "ev", strEvent }, { "data", data } });
		}

		// Sends an event line; while a request runs, it is held until the response is written.
		void SendLine(Conn c, string strLine)
		{
			if (c != null && m_deferred != null)
				m_deferred.Add(new KeyValuePair<Conn, string>(c, strLine));
			else if (c != null)
				Write(c, strLine);
		}

		void Send(Conn c, string strEvent, object data)
		{
			SendLine(c, EventLine(strEvent, data));
		}

		static T Data<T>(JsonElement data) where T : new()
		{
			return data.ValueKind == JsonValueKind.Object ? data.Deserialize<T>(StaticDb.JsonOptions) : new T();
		}

		static OperationResult Result(bool bSuccess)
		{
			return new OperationResult { m_bSuccess = bSuccess };
		}

		void Print(string strText)
		{
			var log = Log;
			if (log != null)
				log.WriteLine(strText);
		}

		#endregion

		#region Timer and console

		double Now
		{
			get { return m_clock.Elapsed.TotalSeconds; }
		}

		// Runs the action on the timer thread, under the state lock, after the delay.
		void After(double fSeconds, Action action)
		{
			m_timers.Add(new KeyValuePair<double, Action>(Now + fSeconds, action));
		}

		void TimerLoop()
		{
			while (!m_bStopped)
			{
				Thread.Sleep(50);
				lock (m_lock)
				{
					double fNow = Now;
					var due = m_timers.Where(t => t.Key <= fNow).OrderBy(t => t.Key).ToList();
					m_timers.RemoveAll(t => t.Key <= fNow);
					foreach (var timer in due)
					{
						try
						{
							if (!m_bStopped)
								timer.Value();
						}
						catch (Exception e)
						{
							Print("timer: " + e.Message);
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs one console command and returns what it printed.
		/// </summary>
		public string Command(string strLine)
		{
			var output = new StringWriter();
			string[] arWords = (strLine ?? "").Trim().Split((char[])null, 3, StringSplitOptions.RemoveEmptyEntries);
			int iA = 0, iB = 0;
			bool bA = arWords.Length > 1 && int.TryParse(arWords[1], out iA);
			bool bB = arWords.Length > 2 && int.TryParse(arWords[2], out iB);
			lock (m_lock)
			{
				switch (arWords.Length > 0 ? arWords[0] : "")
				{
					case "":
						break;
					case "invite":
						output.WriteLine(bA && bB ? Invite(iA, iB) : "usage: invite FROM TO");
						break;
					case "ask":
						output.WriteLine(bA && arWords.Length > 2 ? Ask(iA, arWords[2]) : "usage: ask ACCOUNT TEXT");
						break;
					case "answers":
						m_answers.ForEach(output.WriteLine);
						break;
					case "accounts":
						foreach (var a in m_accounts)
							output.WriteLine("{0} {1} {2} {3} {4} {5}", a.m_id, a.m_name, a.m_golds, a.m_money, a.m_xp, string.Join(",", a.m_items.Select(i => i.vehicle_id)));
						break;
					default:
						output.WriteLine("commands: invite FROM TO | ask ACCOUNT TEXT | answers | accounts | quit");
						break;
				}
			}
			return output.ToString();
		}

		#endregion
	}
}
