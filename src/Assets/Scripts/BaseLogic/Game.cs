/*
 * Keeps the client side of a game-server session. A lazily made singleton wires itself to the
 * network layer, and Service pumps the connection and then updates every item. Server events
 * arrive as a name plus a data string. Entering items create a model item paired with a factory
 * view under the same id, leaving items remove both, kills are passed to listeners, bullets spawn
 * effects, and any other name is forwarded to the item whose id the data carries. m_items and
 * m_views share keys, and RemoveItem clears both. XP is also turned into level ids and names from
 * the static database.
 */
using System;
using System.Collections.Generic;
using LevelObjects;
using MMO.Client.Unity;
using MMO.Client.Unity.Items;
using MMO.Client.Unity.Reseption;
using MMO.Common.NetData;
using UI;
using UnityEngine;

namespace Core
{
    /// <summary>
    /// Игра на игровом сервере: соединение, объекты мира и их представления.
    /// </summary>
    public class Game
    {
        static Game s_instance;

        /// <summary>
        /// Model items and their views, both keyed by server item id.
        /// </summary>
        readonly Dictionary<int, Item> m_items = new Dictionary<int, Item>();
        readonly Dictionary<int, LevelObjects.ItemView> m_views = new Dictionary<int, LevelObjects.ItemView>();

        public static Game Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new Game();
                return s_instance;
            }
        }

        public GameSettings Settings { get; private set; }
        public GameRules Rules { get; set; }

        public NetGame NetGame
        {
            get { return NetGame.Instance; }
        }

        public Vector3 LocalPlayerPos
        {
            get { return Rules != null && Rules.LocalPlayer != null ? Rules.LocalPlayer.transform.position : Vector3.zero; }
        }

        public Action<int> OnChangeControlsMode;

        public event Action<bool> OnConnectingResult;
        public event Action<string, string> GameRules_OnKill;

        Game()
        {
            // Server events are subscribed on the NetGame created here, while the connection-state
            // handler is attached through NetGame.Instance.
            new NetGame().OnServerEvent += OnServerEvent;
            NetGame.OnChangeConnectState += NetGame_OnChangeConnectState;
        }

        public void Init(GameSettings settings)
        {
            Settings = settings;
            // Settings are stored before connecting, so they are set by the time a connection
            // result arrives.
            NetGame.Connect(settings.ServerAddress);
        }

        public void Service()
        {
            NetGame.Service();
            // The cast holds because CreateItem is the only writer of m_items, and it stores only
            // AvatarItem instances.
            foreach (AvatarItem item in m_items.Values)
                item.Update();
        }

        void NetGame_OnChangeConnectState(ERcConnectState state)
        {
            // Connecting raises nothing. Disconnected removes all items and reports false,
            // Connected reports true, and any other state reports false.
            if (state == ERcConnectState.Connecting)
                return;
            if (state == ERcConnectState.Disconnected)
                ClearItems();
            if (OnConnectingResult != null)
                OnConnectingResult(state == ERcConnectState.Connected);
        }

        /// <summary>
        /// Уровень загружен: входим в мир.
        /// </summary>
        public void OnLoadingWorldComplite()
        {
            // Items left from an earlier world are removed before the enter-world request is sent.
            ClearItems();
            var rc = Reseption.RcClient.Instance.Rc;
            // The request carries the account id and name from RcClient and the mech selected in
            // LocalStorage. No callback is passed.
            NetGame.SendOperation<OperationHandler<Sv2Cl_EnterWorldResponse>>("Cl2Sv_EnterWorld", new Cl2Sv_EnterWorldData
            {
                m_accountId = rc.AccountId, m_name = rc.UserName, m_iVehicleId = LocalStorage.Instance.m_selectedMech
            }, null);
        }

        public void OnDeathLocalPlayer()
        {
            Utils.AdsManager.Instance.Show();
        }

        void OnServerEvent(string strName, string data)
        {
            switch (strName)
            {
                case "ItemEnter":
                    CreateItem(Peer.Parse<ItemData>(data));
                    return;
                case "ItemExit":
                    RemoveItem(Peer.Parse<ItemData>(data).m_id);
                    return;
                case "Kill":
                    var kill = Peer.Parse<KillData>(data);
                    if (GameRules_OnKill != null)
                        GameRules_OnKill(kill.m_killer, kill.m_target);
                    return;
                case "Bullet":
                    OnBullet(Peer.Parse<BulletData>(data));
                    return;
            }

            // Any other event name must carry a payload that parses as ItemData so its id can be
            // read. Events for unknown ids are dropped.
            var itemEvent = Peer.Parse<ItemData>(data);
            Item item;
            if (m_items.TryGetValue(itemEvent.m_id, out item))
                item.OnServerEvent(strName, data);
        }

        void CreateItem(ItemData data)
        {
            // A repeated ItemEnter for the same id first removes the old item and view, so the new
            // pair replaces them.
            RemoveItem(data.m_id);

            AvatarItem item = data.m_isMine ? (AvatarItem)new MyItem(data) : new ForeignItem(data);
            m_items[item.Id] = item;

            // Only the item's yaw is applied, as a rotation about Y.
            var view = Factory.Instance.InstanceObject(data.m_isMine ? "Player" : "ForeignPlayer", item.Position,
                Quaternion.Euler(0.0f, item.Rotation, 0.0f)).GetComponent<LevelObjects.ItemView>();
            m_views[item.Id] = view;
            view.AttachTo(item);
            // This call comes after AttachTo, so the view is already bound when the item raises
            // its properties.
            item.RaiseSetProperty();

            // The team list is optional; with none in the scene this step is skipped.
            var teamList = UnityEngine.Object.FindObjectOfType<TeamListDlg>();
            if (teamList != null)
                teamList.OnConnectPlayer(item);
        }

        void RemoveItem(int iId)
        {
            Item item;
            if (!m_items.TryGetValue(iId, out item))
                return;
            m_items.Remove(iId);
            item.Destroy();

            LevelObjects.ItemView view;
            if (m_views.TryGetValue(iId, out view) && view != null)
                UnityEngine.Object.Destroy(view.gameObject, view.DestroyDelay);
            m_views.Remove(iId);
        }

        void ClearItems()
        {
            // Keys are copied first because RemoveItem changes m_items during the loop.
            foreach (var iId in new List<int>(m_items.Keys))
                RemoveItem(iId);
        }

        void OnBullet(BulletData data)
        {
            var bullet = new Bullet
            {
                SlotId = data.m_slotId, BulletId = data.m_bulletId, From = Item.ToVector(data.m_from), To = Item.ToVector(data.m_to)
            };
            LevelObjects.ItemView view;
            if (m_views.TryGetValue(data.m_id, out view) && view != null)
                view.OnCastBullet(bullet);

            var vDir = bullet.To - bullet.From;
            // When From equals To the direction is zero and the identity rotation is used, since
            // LookRotation needs a non-zero vector.
            Factory.Instance.InstanceBullet(bullet.BulletId, bullet.From,
                vDir == Vector3.zero ? Quaternion.identity : Quaternion.LookRotation(vDir));
        }

        public string LocalizeString(string strKey)
        {
            string strValue;
            // A null or missing key comes back unchanged, so an untranslated key is shown as is.
            if (strKey != null && StaticDb.Instance.strings.TryGetValue(strKey, out strValue))
                return strValue;
            return strKey;
        }

        /// <summary>
        /// Counts the level records whose xp threshold iXp reaches, with a floor of 1. With
        /// thresholds 0, 100 and 300, iXp 150 gives 2, while iXp -5 counts 0 and is raised to 1.
        /// </summary>
        public static int Xp2LevelId(int iXp)
        {
            int iLevel = 0;
            foreach (var level in StaticDb.Instance.player_level)
            {
                if (iXp >= level.xp.Value)
                    iLevel++;
            }
            return Math.Max(iLevel, 1);
        }

        public static string Xp2LevelName(int iXp)
        {
            // Level ids are 1-based, so the record at index id-1 supplies the name.
            return StaticDb.Instance.player_level[Xp2LevelId(iXp) - 1].name.Value;
        }
    }
}
