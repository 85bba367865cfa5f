// Stand-in server (not the real game backend): the reception part - accounts by access token, vehicle and
// store purchases, game server list and join requests, tops, friends, groups and question tasks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using MMO.Client.Unity.Reseption;
using MMO.Common.NetData;
using MMO.Common.Operations;

namespace Server
{
	public partial class StandInServer
	{
		class Account
		{
			public int m_id, m_golds, m_money, m_xp, m_selectedVehicle;
			public string m_name;
			public DateTime m_created;
			public List<StaticData.item> m_items = new List<StaticData.item>();
			public List<Rc2Cl_QuestionTask> m_tasks = new List<Rc2Cl_QuestionTask>();
			public HashSet<int> m_friends = new HashSet<int>(), m_invites = new HashSet<int>();
			public Dictionary<string, int> m_pings = new Dictionary<string, int>();
			public List<Account> m_group;
			public bool m_bReady;
			public Conn m_conn;

			public bool Owns(int iVehicleId)
			{
				return m_items.Exists(i => i.vehicle_id == iVehicleId);
			}
		}

		readonly List<Account> m_accounts = new List<Account>();
		readonly Dictionary<string, Account> m_tokens = new Dictionary<string, Account>();
		readonly HashSet<string> m_receipts = new HashSet<string>();
		readonly List<string> m_answers = new List<string>();
		List<ClanInfo> m_clans = new List<ClanInfo>();
		int m_iLastInventoryId;

		Dictionary<string, Func<Conn, JsonElement, object>> ReceptionOps()
		{
			return new Dictionary<string, Func<Conn, JsonElement, object>>
			{
				{ "Login", (c, d) => Login(c, Data<Cl2Rc_LoginData>(d)) },
				{ "TryBuyVehicle", (c, d) => Acc(c, a => BuyVehicle(a, Data<Cl2Rc_VehicleData>(d).m_iVehicleId)) },
				{ "Cl2Sv_BuyGolds", (c, d) => Acc(c, a => BuyGolds(a, Data<Cl2Sv_BuyGoldsData>(d))) },
				{ "Cl2Rc_GetGameServersList", (c, d) => Acc(c, a => ServersList()) },
				{ "Cl2Rc_UpdateGameServersInfo", (c, d) => Acc(c, a =>
					{
						a.m_pings = Data<Cl2Rc_ServersInfoData>(d).m_pings ?? a.m_pings;
						return Result(true);
					}) },
				{ "GameRequest", (c, d) => Acc(c, a => GameRequest(a, Data<Cl2Rc_VehicleData>(d).m_iVehicleId)) },
				{ "Cl2Rc_GetTopClans", (c, d) => Acc(c, a => new Rc2Cl_TopClansResponse { m_clans = m_clans.OrderByDescending(x => x.m_score).ToList() }) },
				{ "Cl2Rc_GetTop5", (c, d) => Acc(c, Top5) },
				{ "Cl2Rc_TryAddFriend", (c, d) => Acc(c, a => AddFriend(a, Data<Cl2Rc_AccountData>(d).m_accId)) },
				{ "Cl2Rc_AddToGroupSuccess", (c, d) => Acc(c, a => AcceptInvite(a, Data<Cl2Rc_AccountData>(d).m_accId)) },
				{ "Cl2Rc_GroupAction", (c, d) => Acc(c, a => GroupAction(a, Data<Cl2Rc_GroupActionData>(d).m_action)) },
				{ "Cl2Rc_ServerQuestionResult", (c, d) => Acc(c, a => Answer(a, Data<Cl2Rc_QuestionResultData>(d))) },
			};
		}

		void LoadClans()
		{
			string strPath = Path.Combine(Path.GetDirectoryName(typeof(StandInServer).Assembly.Location), "clans.json");
			if (!File.Exists(strPath))
				return;
			using (var doc = JsonDocument.Parse(File.ReadAllText(strPath)))
				m_clans = doc.RootElement.GetProperty("clans").Deserialize<List<ClanInfo>>(StaticDb.JsonOptions);
		}

		static object Acc(Conn c, Func<Account, object> op)
		{
			return c.m_account == null ? Result(false) : op(c.m_account);
		}

		Account FindAccount(int iId)
		{
			return iId >= 1 && iId <= m_accounts.Count ? m_accounts[iId - 1] : null;
		}

		T Fill<T>(T response, Account a) where T : AccountResponse
		{
			response.m_golds = a.m_golds;
			response.m_money = a.m_money;
			response.m_items = new List<StaticData.item>(a.m_items);
			return response;
		}

		StaticData.item NewInventoryItem(int iVehicleId)
		{
			return new StaticData.item { id = ++m_iLastInventoryId, vehicle_id = iVehicleId };
		}

		#region Account and store

		object Login(Conn c, Cl2Rc_LoginData data)
		{
			if (data.m_protocolId != m_iProtocolId)
				return new Rc2Cl_LoginResponse { m_eLoginType = ELoginType.WrongVersion };
			if (string.IsNullOrEmpty(data.m_accessToken))
				return new Rc2Cl_LoginResponse { m_eLoginType = ELoginType.ServerNotWork };

			Account a;
			bool bNew = !m_tokens.TryGetValue(data.m_accessToken, out a);
			if (bNew)
			{
				a = new Account { m_id = m_accounts.Count + 1, m_golds = 1000, m_money = 20, m_created = DateTime.UtcNow };
				a.m_name = "Player" + a.m_id;
				a.m_items.Add(NewInventoryItem(0));
				m_accounts.Add(a);
				m_tokens[data.m_accessToken] = a;
			}
			if (c.m_account != null && c.m_account != a && c.m_account.m_conn == c)
				c.m_account.m_conn = null;
			if (a.m_conn != null && a.m_conn != c)
				a.m_conn.m_account = null;
			a.m_conn = c;
			c.m_account = a;
			Print($"login {a.m_id} {a.m_name}{(bNew ? " (new)" : "")}");

			return Fill(new Rc2Cl_LoginResponse
			{
				m_bSuccess = true, m_eLoginType = ELoginType.NewCharacter, m_accountId = a.m_id, m_name = a.m_name, m_xp = a.m_xp,
				m_selectedVehicleId = a.m_selectedVehicle, m_accountCreateSeconds = (int)(DateTime.UtcNow - a.m_created).TotalSeconds,
				m_tasks = new List<Rc2Cl_QuestionTask>(a.m_tasks)
			}, a);
		}

		object BuyVehicle(Account a, int iVehicleId)
		{
			StaticData.vehicle vehicle;
			bool bForSale = StaticDb.Instance.vehicle.TryGetValue(iVehicleId, out vehicle) && !a.Owns(iVehicleId);
			int iPrice = bForSale ? vehicle.price ?? 0 : 0;
			bool bHard = bForSale && vehicle.is_hard_price == 1;
			if (!bForSale || (bHard ? a.m_money : a.m_golds) < iPrice)
				return Fill(new Rc2Cl_VehicleResponse { m_iVehicleId = iVehicleId }, a);

			if (bHard)
				a.m_money -= iPrice;
			else
				a.m_golds -= iPrice;
			a.m_items.Add(NewInventoryItem(iVehicleId));
			a.m_selectedVehicle = iVehicleId;
			Print($"buy {a.m_id} vehicle {iVehicleId} for {iPrice} {(bHard ? "money" : "golds")}");
			return Fill(new Rc2Cl_VehicleResponse { m_bSuccess = true, m_iVehicleId = iVehicleId }, a);
		}

		object BuyGolds(Account a, Cl2Sv_BuyGoldsData data)
		{
			StaticData.product product = null;
			bool bValid = data.m_productId != null && StaticDb.Instance.products.TryGetValue(data.m_productId, out product) &&
						  data.m_receipt != null && data.m_receipt.StartsWith(data.m_productId + ":", StringComparison.Ordinal) &&
						  m_receipts.Add(data.m_receipt);
			int iVehicleId = product != null && product.vehicle_id.HasValue ? product.vehicle_id.Value : -1;
			if (!bValid)
				return Fill(new Rc2Cl_VehicleResponse { m_iVehicleId = iVehicleId }, a);

			a.m_golds += product.golds ?? 0;
			a.m_money += product.money ?? 0;
			if (iVehicleId >= 0 && !a.Owns(iVehicleId))
				a.m_items.Add(NewInventoryItem(iVehicleId));
			Print($"purchase {a.m_id} {data.m_productId}");
			return Fill(new Rc2Cl_VehicleResponse { m_bSuccess = true, m_iVehicleId = iVehicleId }, a);
		}

		#endregion

		#region Servers and tops

		object ServersList()
		{
			var response = new Rc2Cl_GameServersResponse { m_servers = new List<GameServerInfo>() };
			for (int i = 1; i <= m_iServers; ++i)
				response.m_servers.Add(new GameServerInfo { name = "Game " + i, connectionString = "127.0.0.1:" + WebPort, ping = -1 });
			return response;
		}

		object GameRequest(Account a, int iVehicleId)
		{
			a.m_selectedVehicle = iVehicleId;
			Send(a.m_conn, "RequestJoinGame", new Rc2Cl_RequestJoinGame { m_host = "127.0.0.1:" + GamePort, m_level = m_strLevel });
			return Result(true);
		}

		object Top5(Account me)
		{
			var list = m_accounts.OrderByDescending(a => a.m_xp).ThenBy(a => a.m_id).ToList();
			Func<int, TopPlayerInfo> at = i => i >= 0 && i < list.Count
				? new TopPlayerInfo { pos = i + 1, name = list[i].m_name, xp = list[i].m_xp }
				: new TopPlayerInfo { pos = 0, name = "", xp = 0 };
			int iMe = list.IndexOf(me);
			return new Rc2Cl_Top5Response
			{
				m_top5 = Enumerable.Range(0, 5).Select(at).ToArray(), m_myPos = at(iMe), m_relativeTop = at(iMe - 1),
				m_relativeBottom = at(iMe + 1)
			};
		}

		object AddFriend(Account a, int iFriendId)
		{
			var friend = FindAccount(iFriendId);
			if (friend == null || friend == a)
				return Result(false);
			a.m_friends.Add(friend.m_id);
			return Result(true);
		}

		#endregion

		#region Groups

		string Invite(int iFrom, int iTo)
		{
			Account from = FindAccount(iFrom), to = FindAccount(iTo);
			if (from == null || to == null || from == to)
				return "invite: no such two accounts";
			to.m_invites.Add(iFrom);
			Send(to.m_conn, "GroupRequest", new Rc2Cl_GroupRequest { m_accId = iFrom, m_name = from.m_name });
			return $"invite {iFrom} -> {iTo} {(to.m_conn != null ? "sent" : "recorded (offline)")}";
		}

		void SendGroup(IEnumerable<Account> to, EGroupStateCommand command, List<Account> group)
		{
			var members = new GroupMember[4];
			for (int i = 0; group != null && i < group.Count && i < members.Length; ++i)
				members[i] = new GroupMember { accountId = group[i].m_id, name = group[i].m_name, ready = group[i].m_bReady };
			string strLine = EventLine("ChangeGroupState", new Rc2Cl_ChangeGroupState { m_state = (int)command, m_members = members });
			foreach (var a in to.ToList())
				SendLine(a.m_conn, strLine);
			Print($"group {command}: {(group == null ? "-" : string.Join(",", group.Select(m => m.m_id + (m.m_bReady ? "r" : ""))))}");
		}

		object AcceptInvite(Account a, int iInviter)
		{
			var inviter = FindAccount(iInviter);
			if (inviter == null || a.m_group != null || !a.m_invites.Contains(iInviter) ||
				(inviter.m_group != null && inviter.m_group.Count >= 4))
				return Result(false);

			a.m_invites.Remove(iInviter);
			var command = EGroupStateCommand.AddMember;
			if (inviter.m_group == null)
			{
				inviter.m_group = new List<Account> { inviter };
				inviter.m_bReady = false;
				command = EGroupStateCommand.CreateGroup;
			}
			a.m_bReady = false;
			a.m_group = inviter.m_group;
			a.m_group.Add(a);
			SendGroup(a.m_group.Where(m => m != a), command, a.m_group);
			SendGroup(new[] { a }, EGroupStateCommand.CreateGroup, a.m_group);
			return Result(true);
		}

		void LeaveGroup(Account a)
		{
			var group = a.m_group;
			if (group == null)
				return;
			group.Remove(a);
			a.m_group = null;
			a.m_bReady = false;
			SendGroup(new[] { a }, EGroupStateCommand.DeleteGroup, null);
			if (group.Count >= 2)
			{
				SendGroup(group, EGroupStateCommand.RemoveMember, group);
				return;
			}
			foreach (var member in group)
			{
				member.m_group = null;
				member.m_bReady = false;
			}
			SendGroup(group, EGroupStateCommand.DeleteGroup, null);
		}

		object GroupAction(Account a, EGroupAction action)
		{
			var group = a.m_group;
			if (group == null)
				return Result(false);
			switch (action)
			{
				case EGroupAction.ActionExit:
					LeaveGroup(a);
					return Result(true);
				case EGroupAction.ADD_MEMBER_STATE_READ:
				case EGroupAction.REMOVE_MEMBER_STATE_READ:
					a.m_bReady = action == EGroupAction.ADD_MEMBER_STATE_READ;
					SendGroup(group, EGroupStateCommand.ChangeReady, group);
					return Result(true);
				case EGroupAction.START_BATTLE:
					if (group[0] != a || !group.Exists(m => m.m_bReady))
						return Result(false);
					SendGroup(group, EGroupStateCommand.StartBattle, group);
					return Result(true);
			}
			return Result(false);
		}

		#endregion

		#region Question tasks

		string Ask(int iAccountId, string strText)
		{
			var a = FindAccount(iAccountId);
			if (a == null)
				return "ask: no account " + iAccountId;
			var task = new Rc2Cl_QuestionTask { m_guid = Guid.NewGuid().ToString(), m_text = strText };
			a.m_tasks.Add(task);
			Send(a.m_conn, "QuestionTask", task);
			return $"task {task.m_guid} for {iAccountId} {(a.m_conn != null ? "sent" : "pending")}";
		}

		object Answer(Account a, Cl2Rc_QuestionResultData data)
		{
			var task = a.m_tasks.Find(t => t.m_guid == data.m_guid);
			if (task == null)
				return Result(false);
			a.m_tasks.Remove(task);
			string strAnswer = $"{a.m_id} {task.m_guid} {(data.m_result ? "yes" : "no")} {task.m_text}";
			m_answers.Add(strAnswer);
			Print("answer " + strAnswer);
			return Result(true);
		}

		#endregion
	}
}
