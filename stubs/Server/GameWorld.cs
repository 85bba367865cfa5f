// Stand-in server (not the real game backend): the game part - avatars entering the world, one server bot,
// spawn sequence with a shield interactor, relays of moves/look/jump/weapons, attacks, AI attacks, kills, respawns.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using MMO.Common;
using MMO.Common.Mathv;
using MMO.Common.NetData;
using MMO.Common.World.Rules;

namespace Server
{
	public partial class StandInServer
	{
		const string PropHp = "hp";
		const string PropHpMax = "hp.max";
		const int BotVehicleId = 2;
		const int MainSlot = 3;

		class GameItem
		{
			public int m_id, m_accountId, m_activeWeaponId, m_life, m_shieldId;
			public Conn m_conn;
			public bool m_bBot;
			public EItemStates m_state;
			public Vec4 m_position, m_home;
			public float m_rotation;
			public Dictionary<string, object> m_properties = new Dictionary<string, object>();
			public int[] m_weapons = new int[8];
			public double m_fLastAiAttack = -1000.0;

			public string Name
			{
				get { return m_properties[ItemPropertiesName.Name] as string; }
			}

			public bool IsAlive
			{
				get { return m_state == EItemStates.Live || m_state == EItemStates.Action; }
			}

			public int GetInt(string strName)
			{
				object value;
				return m_properties.TryGetValue(strName, out value) && value is int ? (int)value : 0;
			}
		}

		readonly Dictionary<int, GameItem> m_items = new Dictionary<int, GameItem>();
		int m_iLastItemId, m_iLastInstanceId;

		Dictionary<string, Func<Conn, JsonElement, object>> GameOps()
		{
			return new Dictionary<string, Func<Conn, JsonElement, object>>
			{
				{ "Cl2Sv_EnterWorld", (c, d) => EnterWorld(c, Data<Cl2Sv_EnterWorldData>(d)) },
				{ "Cl2Sv_Move", (c, d) => Relay<ItemMoved>(c, d, "ItemMoved", (it, moved) =>
					{
						it.m_position = moved.m_position ?? it.m_position;
						it.m_rotation = moved.m_rotation;
						moved.m_id = it.m_id;
						return moved;
					}) },
				{ "Cl2Sv_Look", (c, d) => Relay<ItemLook>(c, d, "ItemLook", (it, look) =>
					{
						look.m_id = it.m_id;
						return look;
					}) },
				{ "Cl2Sv_Jump", (c, d) => Relay<ItemData>(c, d, "ItemJump", (it, jump) => new ItemData { m_id = it.m_id }) },
				{ "Cl2Sv_ChangeActiveWeapon", (c, d) => Relay<WeaponChange>(c, d, "ActiveWeapon", (it, change) =>
					{
						if (change.m_weaponId < 0 || Array.IndexOf(it.m_weapons, change.m_weaponId) < 0)
							return null;
						it.m_activeWeaponId = change.m_weaponId;
						change.m_id = it.m_id;
						return change;
					}) },
				{ "Cl2Sv_ChangeWeaponState", (c, d) => Relay<WeaponChange>(c, d, "WeaponState", (it, change) =>
					{
						change.m_id = it.m_id;
						return change;
					}) },
				{ "Cl2Sv_Attack", (c, d) => Attack(c.m_item, Data<AttackData>(d)) },
				{ "Cl2Sv_AiRequest", (c, d) => AiRequest(Data<AttackData>(d)) },
			};
		}

		// Relays what the sender's avatar did to the other clients; apply gives the event data, or null to refuse.
		object Relay<T>(Conn c, JsonElement data, string strEvent, Func<GameItem, T, object> apply) where T : new()
		{
			object message = c.m_item != null ? apply(c.m_item, Data<T>(data)) : null;
			if (message != null)
				Broadcast(strEvent, message, c);
			return Result(message != null);
		}

		// Sends an event to every client in the world except one.
		void Broadcast(string strEvent, object data, Conn except = null)
		{
			string strLine = EventLine(strEvent, data);
			foreach (var it in m_items.Values.ToList())
			{
				if (it.m_conn != null && it.m_conn != except)
					SendLine(it.m_conn, strLine);
			}
		}

		static ItemData ToData(GameItem it, bool bMine)
		{
			return new ItemData
			{
				m_id = it.m_id, m_isMine = bMine, m_state = it.m_state, m_position = it.m_position, m_rotation = it.m_rotation,
				m_properties = new Dictionary<string, object>(it.m_properties), m_weapons = (int[])it.m_weapons.Clone(),
				m_activeWeaponId = it.m_activeWeaponId
			};
		}

		static Vec4 SpawnPoint(int iIndex)
		{
			double fAngle = iIndex * 1.3;
			return new Vec4 { x = (float)Math.Round(20.0 * Math.Cos(fAngle), 2), y = 10.0f, z = (float)Math.Round(20.0 * Math.Sin(fAngle), 2) };
		}

		#region Enter and leave

		GameItem CreateItem(string strName, StaticData.vehicle vehicle, int iXp, bool bBot)
		{
			// players are balanced between the teams; the bot joins the team other than the first player's
			var players = m_items.Values.Where(i => !i.m_bBot).OrderBy(i => i.m_id).ToList();
			int iTeam1 = players.Count(i => i.GetInt(CTF.Property_ItemTeam) == 1);
			int iTeam = bBot ? (players.Count > 0 && players[0].GetInt(CTF.Property_ItemTeam) == 1 ? 2 : 1)
				: (iTeam1 <= players.Count - iTeam1 ? 1 : 2);
			var it = new GameItem { m_id = ++m_iLastItemId, m_bBot = bBot };
			for (int i = 0; i < it.m_weapons.Length; ++i)
				it.m_weapons[i] = vehicle.weapons != null && i < vehicle.weapons.Length ? vehicle.weapons[i] : -1;
			it.m_activeWeaponId = it.m_weapons[MainSlot];

			int iHp = vehicle.hardness ?? 1000;
			var props = it.m_properties;
			props[ItemPropertiesName.Name] = strName;
			props[CTF.Property_ItemTeam] = iTeam;
			props["vehicleId"] = vehicle.id ?? 0;
			props[PropHp] = iHp;
			props[PropHpMax] = iHp;
			props[CTF.Property_ItemKills] = 0;
			props[CTF.Property_ItemDeads] = 0;
			props[ItemPropertiesName.Xp] = iXp;
			props["c0"] = iTeam == 1 ? new Vec4 { x = 0.2f, y = 0.4f, z = 1.0f, w = 1.0f } : new Vec4 { x = 1.0f, y = 0.3f, z = 0.2f, w = 1.0f };
			props["c1"] = new Vec4 { x = 0.1f * (it.m_id % 10), y = 0.8f, z = 0.8f, w = 1.0f };
			if (bBot)
			{
				props[ItemPropertiesName.ServerAi] = 1;
				props["ai"] = 1;
			}
			m_items[it.m_id] = it;
			return it;
		}

		object EnterWorld(Conn c, Cl2Sv_EnterWorldData data)
		{
			StaticData.vehicle vehicle;
			if (!StaticDb.Instance.vehicle.TryGetValue(data.m_iVehicleId, out vehicle))
				return Result(false);
			if (c.m_item != null)
				RemoveItem(c.m_item);

			var account = FindAccount(data.m_accountId);
			string strName = !string.IsNullOrEmpty(data.m_name) ? data.m_name : account != null ? account.m_name : "Player";
			var it = CreateItem(strName, vehicle, account != null ? account.m_xp : 0, false);
			it.m_conn = c;
			it.m_accountId = account != null ? account.m_id : 0;
			it.m_state = EItemStates.Spawning;
			it.m_position = SpawnPoint(it.m_id);
			c.m_item = it;

			var entered = new List<GameItem> { it };
			if (!m_items.Values.Any(i => i.m_bBot))
			{
				var bot = CreateItem("@bot", StaticDb.Instance.vehicle[BotVehicleId], 0, true);
				bot.m_state = EItemStates.Live;
				bot.m_home = new Vec4 { x = it.m_position.x + 15.0f, y = 0.0f, z = it.m_position.z };
				bot.m_position = bot.m_home;
				entered.Add(bot);
			}

			foreach (var other in m_items.Values.ToList())
				Send(c, "ItemEnter", ToData(other, other == it));
			foreach (var item in entered)
				Broadcast("ItemEnter", ToData(item, false), c);
			Print($"enter {it.m_id} \"{strName}\" team {it.GetInt(CTF.Property_ItemTeam)} vehicle {vehicle.id}");

			StartSpawn(it);
			return new Sv2Cl_EnterWorldResponse { m_itemId = it.m_id };
		}

		void RemoveItem(GameItem it)
		{
			m_items.Remove(it.m_id);
			it.m_life++;
			if (it.m_conn != null)
				it.m_conn.m_item = null;
			Broadcast("ItemExit", new ItemData { m_id = it.m_id }, it.m_conn);
			Print($"exit {it.m_id} \"{it.Name}\"");
		}

		// A connection closed: its avatar leaves the world, its account goes offline and leaves its group.
		void OnClosed(Conn c)
		{
			if (c.m_item != null)
				RemoveItem(c.m_item);
			var account = c.m_account;
			if (account != null && account.m_conn == c)
			{
				account.m_conn = null;
				LeaveGroup(account);
			}
		}

		#endregion

		#region Spawn

		bool IsCurrent(GameItem it, int iLife)
		{
			GameItem current;
			return m_items.TryGetValue(it.m_id, out current) && current == it && it.m_life == iLife;
		}

		// Spawning now, Live after 1 s, Action after 2 s.
		void StartSpawn(GameItem it)
		{
			int iLife = it.m_life;
			After(1.0, () =>
			{
				if (IsCurrent(it, iLife))
					GoLive(it, true);
			});
		}

		// Live with a shield interactor for 3 s; a player goes on to Action after 1 s.
		void GoLive(GameItem it, bool bThenAction)
		{
			it.m_state = EItemStates.Live;
			Broadcast("ItemState", new ItemState { m_id = it.m_id, m_state = EItemStates.Live, m_position = it.m_position, m_rotation = it.m_rotation });

			int iShieldId = it.m_shieldId = ++m_iLastInstanceId;
			Broadcast("AddInteractor", new ItemInteractor { m_id = it.m_id, m_interactorId = 0, m_instanceId = iShieldId });
			After(3.0, () =>
			{
				if (!m_items.ContainsKey(it.m_id) || it.m_shieldId != iShieldId)
					return;
				it.m_shieldId = 0;
				Broadcast("RemoveInteractor", new ItemInteractor { m_id = it.m_id, m_interactorId = 0, m_instanceId = iShieldId });
			});

			int iLife = it.m_life;
			if (bThenAction)
			{
				After(1.0, () =>
				{
					if (!IsCurrent(it, iLife) || it.m_state != EItemStates.Live)
						return;
					it.m_state = EItemStates.Action;
					Broadcast("ItemState", new ItemState { m_id = it.m_id, m_state = EItemStates.Action });
				});
			}
		}

		#endregion

		#region Combat

		object Attack(GameItem it, AttackData data)
		{
			return Result(it != null && it.IsAlive && data.m_weaponId >= 0 && Array.IndexOf(it.m_weapons, data.m_weaponId) >= 0 &&
						  Shoot(it, data.m_weaponId, data.m_slot, data.m_from, data.m_to, data.m_destId, data.m_chunkId));
		}

		object AiRequest(AttackData data)
		{
			GameItem bot;
			if (!m_items.TryGetValue(data.m_id, out bot) || bot.GetInt(ItemPropertiesName.ServerAi) == 0 || !bot.IsAlive ||
				Now - bot.m_fLastAiAttack < 1.0)
				return Result(false);
			bot.m_fLastAiAttack = Now;

			GameItem target = null;
			double fBest = 3.0;
			foreach (var it in m_items.Values)
			{
				double fDist = Distance(it.m_position, data.m_to);
				if (!it.m_bBot && it.IsAlive && fDist <= fBest)
				{
					fBest = fDist;
					target = it;
				}
			}
			return Result(Shoot(bot, bot.m_weapons[MainSlot], MainSlot, data.m_from, data.m_to, target != null ? target.m_id : -1, 0));
		}

		// Distance on the ground plane (heights of the client and of the server may differ while falling).
		static double Distance(Vec4 a, Vec4 b)
		{
			if (a == null || b == null)
				return double.MaxValue;
			double fX = a.x - b.x, fZ = a.z - b.z;
			return Math.Sqrt(fX * fX + fZ * fZ);
		}

		// A shot: the bullet to everybody, then damage to an alive, unshielded target of the other team.
		bool Shoot(GameItem attacker, int iWeaponId, int iSlot, Vec4 from, Vec4 to, int iDestId, int iChunkId)
		{
			StaticData.weapon weapon;
			if (!StaticDb.Instance.weapon.TryGetValue(iWeaponId, out weapon))
				return false;
			Broadcast("Bullet", new BulletData { m_id = attacker.m_id, m_slotId = iSlot, m_bulletId = weapon.bullet_id ?? 0, m_from = from, m_to = to });

			GameItem target;
			if (!m_items.TryGetValue(iDestId, out target) || target == attacker || !target.IsAlive || target.m_shieldId != 0 ||
				target.GetInt(CTF.Property_ItemTeam) == attacker.GetInt(CTF.Property_ItemTeam))
				return true;

			int iHp = Math.Max(0, target.GetInt(PropHp) - (weapon.damage ?? 0) * (iChunkId == 1 ? 2 : 1));
			SetProperty(target, PropHp, iHp);
			if (iHp <= 0)
				Kill(attacker, target);
			return true;
		}

		void SetProperty(GameItem it, string strName, object value)
		{
			it.m_properties[strName] = value;
			Broadcast("ItemProperty", new ItemProperty { m_id = it.m_id, m_name = strName, m_value = value });
		}

		void Kill(GameItem killer, GameItem target)
		{
			target.m_state = EItemStates.Dead;
			target.m_life++;
			Broadcast("ItemState", new ItemState { m_id = target.m_id, m_state = EItemStates.Dead });

			SetProperty(killer, CTF.Property_ItemKills, killer.GetInt(CTF.Property_ItemKills) + 1);
			SetProperty(killer, ItemPropertiesName.Xp, killer.GetInt(ItemPropertiesName.Xp) + 10);
			var account = FindAccount(killer.m_accountId);
			if (account != null)
				account.m_xp += 10;
			SetProperty(target, CTF.Property_ItemDeads, target.GetInt(CTF.Property_ItemDeads) + 1);
			Broadcast("Kill", new KillData { m_killer = killer.Name, m_target = target.Name });
			Print($"kill {killer.m_id} \"{killer.Name}\" -> {target.m_id} \"{target.Name}\"");

			int iLife = target.m_life;
			After(3.0, () =>
			{
				if (!IsCurrent(target, iLife))
					return;
				SetProperty(target, PropHp, target.GetInt(PropHpMax));
				if (target.m_bBot)
				{
					target.m_position = target.m_home;
					GoLive(target, false);
					return;
				}
				target.m_state = EItemStates.Spawning;
				target.m_position = SpawnPoint(target.m_id + iLife);
				Broadcast("ItemState", new ItemState
				{
					m_id = target.m_id, m_state = EItemStates.Spawning, m_position = target.m_position, m_rotation = target.m_rotation
				});
				StartSpawn(target);
			});
		}

		#endregion
	}
}
