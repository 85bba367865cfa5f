/*
 * Models game-server objects on the client. NetGame receives server events and re-raises them
 * through OnServerEvent. Each Item keeps an id, state, position, rotation and a property map,
 * which its OnServerEvent updates by event name before raising the matching C# event. Property
 * values arriving as JSON elements are narrowed to int, float, string, Vec4 or 0/1. AvatarItem
 * adds eight weapon slots and the active weapon id, handles weapon events itself and passes the
 * rest to Item. ForeignItem mirrors state into a replication record through the OnStateChanged
 * hook.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using MMO.Client.Unity.Weapon;
using MMO.Common;
using MMO.Common.Mathv;
using MMO.Common.NetData;
using MMO.Common.World.Rules;
using UnityEngine;

namespace MMO.Client.Unity
{
    /// <summary>
    /// Соединение с игровым сервером.
    /// </summary>
    public class NetGame : Peer
    {
        /// <summary>
        /// Instance points at the most recently constructed NetGame, so creating a second one
        /// replaces it.
        /// </summary>
        public static NetGame Instance { get; private set; }

        public event Action<string, string> OnServerEvent;

        public NetGame()
        {
            Instance = this;
        }

        protected override void OnEvent(string strName, string data)
        {
            if (OnServerEvent != null)
                OnServerEvent(strName, data);
        }
    }

    public class Bullet
    {
        public int SlotId;
        public int BulletId;
        public Vector3 From;
        public Vector3 To;
    }

    /// <summary>
    /// Объект игрового мира, состояние которого приходит с игрового сервера.
    /// </summary>
    public class Item
    {
        public int Id { get; private set; }
        public EItemStates State { get; private set; }
        public Vector3 Position { get; private set; }
        public float Rotation { get; private set; }
        public bool IsMine { get; private set; }
        /// <summary>
        /// Keys are server property names. Values are whatever ToValue produced, so readers must
        /// check the type, as GetInt does.
        /// </summary>
        public Dictionary<string, object> Property = new Dictionary<string, object>();

        /// <summary>
        /// A missing name property gives an empty string.
        /// </summary>
        public string Name { get { return Property.ContainsKey(ItemPropertiesName.Name) ? (string)Property[ItemPropertiesName.Name] : string.Empty; } }
        public int Team { get { return GetInt(CTF.Property_ItemTeam); } }
        /// <summary>
        /// These flags count as set only when the property holds a nonzero int. JSON true becomes 1
        /// in ToValue, so boolean properties work too.
        /// </summary>
        public bool IsAiUser { get { return GetInt("ai") != 0; } }
        public bool IsServerAiUser { get { return GetInt(ItemPropertiesName.ServerAi) != 0; } }
        public bool IsStaticPos { get { return GetInt("static_pos") != 0; } }

        public event Action<Item, ItemMoved> Moved;
        public event Action<ItemSynchPos> onItemSynchPos;
        public event Action<EItemStates, EItemStates> StateChanged;
        public event Action<Item> Teleported;
        public event Action<Item, string, object> PropertyChanged;
        public event Action<Item> SetProperty;
        public event Action<string> OnShowEmoji;
        public event Action<Item, Vector3> LookingTo;
        public event Action<Item, bool> VisibilityChanged;
        public event Action onJump;
        public event Action<Item, int, int> AddInteractor;
        public event Action<Item, int> RemoveInteractor;
        public event Action<Item> OnDestroy;

        /// <summary>
        /// Initial property values pass through ToValue just as later ItemProperty events do, so
        /// both sources store the same value types.
        /// </summary>
        public Item(ItemData data)
        {
            Id = data.m_id;
            IsMine = data.m_isMine;
            State = data.m_state;
            Position = ToVector(data.m_position);
            Rotation = data.m_rotation;
            foreach (var prop in data.m_properties)
                Property[prop.Key] = ToValue(prop.Value);
        }

        public int GetInt(string strName)
        {
            object value;
            // Returns 0 both when the property is missing and when it holds a non-int. A value of
            // 3.5 is stored as a float by ToValue and therefore reads as 0.
            return Property.TryGetValue(strName, out value) && value is int ? (int)value : 0;
        }

        /// <summary>
        /// Событие игрового сервера, относящееся к этому объекту.
        /// </summary>
        public virtual void OnServerEvent(string strName, string data)
        {
            // Event names not listed fall through with no effect.
            switch (strName)
            {
                case "ItemMoved":
                    // Subscribers get the parsed message after the item's own position and
                    // rotation have been updated.
                    var moved = Peer.Parse<ItemMoved>(data);
                    Position = ToVector(moved.m_position);
                    Rotation = moved.m_rotation;
                    if (Moved != null) Moved(this, moved);
                    break;
                case "ItemSynchPos":
                    // A position sync changes only Position and leaves Rotation as it was.
                    var synch = Peer.Parse<ItemSynchPos>(data);
                    Position = ToVector(synch.m_position);
                    if (onItemSynchPos != null) onItemSynchPos(synch);
                    break;
                case "ItemLook":
                    if (LookingTo != null) LookingTo(this, ToVector(Peer.Parse<ItemLook>(data).m_point));
                    break;
                case "ItemJump":
                    if (onJump != null) onJump();
                    break;
                case "ItemState":
                    // The state is stored and the OnStateChanged hook runs first. An optional
                    // relocation follows, and StateChanged fires last with (new, old), so its
                    // handlers already see the final position.
                    var state = Peer.Parse<ItemState>(data);
                    var oldState = State;
                    State = state.m_state;
                    OnStateChanged(state.m_state);
                    // A null position means a state change without relocation, so Teleported is
                    // not raised.
                    if (state.m_position != null)
                    {
                        Position = ToVector(state.m_position);
                        Rotation = state.m_rotation;
                        if (Teleported != null) Teleported(this);
                    }
                    if (StateChanged != null) StateChanged(State, oldState);
                    break;
                case "ItemProperty":
                    var prop = Peer.Parse<ItemProperty>(data);
                    // PropertyChanged receives the stored, converted value, not the raw message
                    // value.
                    Property[prop.m_name] = ToValue(prop.m_value);
                    if (PropertyChanged != null) PropertyChanged(this, prop.m_name, Property[prop.m_name]);
                    break;
                // Visibility, emoji, look and jump events change no stored field; they only notify
                // subscribers.
                case "ItemVisibility":
                    if (VisibilityChanged != null) VisibilityChanged(this, Peer.Parse<ItemVisibility>(data).m_visible);
                    break;
                case "ItemEmoji":
                    if (OnShowEmoji != null) OnShowEmoji(Peer.Parse<ItemEmoji>(data).m_emoji);
                    break;
                case "AddInteractor":
                    var add = Peer.Parse<ItemInteractor>(data);
                    if (AddInteractor != null) AddInteractor(this, add.m_interactorId, add.m_instanceId);
                    break;
                case "RemoveInteractor":
                    if (RemoveInteractor != null) RemoveInteractor(this, Peer.Parse<ItemInteractor>(data).m_instanceId);
                    break;
            }
        }

        /// <summary>
        /// Все свойства получены: сообщает подписчикам.
        /// </summary>
        public virtual void RaiseSetProperty()
        {
            // AvatarItem extends this to also announce the active weapon after the SetProperty
            // subscribers run.
            if (SetProperty != null)
                SetProperty(this);
        }

        public void Destroy()
        {
            if (OnDestroy != null)
                OnDestroy(this);
        }

        protected virtual void OnStateChanged(EItemStates newState)
        {
        }

        public static Vector3 ToVector(Vec4 v)
        {
            // A missing vector becomes the origin, so an absent position field places the item at
            // (0,0,0).
            return v == null ? Vector3.zero : new Vector3(v.x, v.y, v.z);
        }

        public static Vec4 ToVec(Vector3 v)
        {
            return new Vec4 { x = v.x, y = v.y, z = v.z };
        }

        static object ToValue(object value)
        {
            // Values that are not JSON elements pass through unchanged.
            if (!(value is JsonElement))
                return value;
            var element = (JsonElement)value;
            int iValue;
            switch (element.ValueKind)
            {
                case JsonValueKind.Number:
                    // Whole numbers that fit in int become int and anything else becomes float. 42
                    // stays int 42, while 1.5 or 3000000000 become float.
                    if (element.TryGetInt32(out iValue))
                        return iValue;
                    return (float)element.GetDouble();
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Object:
                    // JSON objects are read as Vec4 with the shared static-database JSON options.
                    return element.Deserialize<Vec4>(StaticDb.JsonOptions);
                case JsonValueKind.True:
                    return 1;
                case JsonValueKind.False:
                    return 0;
            }
            // Arrays, JSON null and any other kind are stored as null.
            return null;
        }
    }
}

namespace MMO.Client.Unity.Items
{
    /// <summary>
    /// Боец: оружие по слотам, активное оружие, статистика.
    /// </summary>
    public class AvatarItem : Item
    {
        /// <summary>
        /// The slot number is the array index, and an empty slot is null. There are always eight
        /// slots, however many ids the server sends.
        /// </summary>
        public BaseWeapon[] Weapons = new BaseWeapon[8];

        public int ActiveWeaponId { get; private set; }
        public int KillsStats { get { return GetInt(CTF.Property_ItemKills); } }
        public int DeathStats { get { return GetInt(CTF.Property_ItemDeads); } }
        public int Xp { get { return GetInt(ItemPropertiesName.Xp); } }

        public event Action onChangeWeapon;
        public event Action<int> onChangeActiveWeapon;

        public AvatarItem(ItemData data) : base(data)
        {
            ActiveWeaponId = data.m_activeWeaponId;
            SetWeapons(data.m_weapons);
        }

        void SetWeapons(int[] arWeapons)
        {
            for (int i = 0; i < Weapons.Length; ++i)
            {
                // Missing entries and negative ids clear the slot. With ids [3, -1, 7], slots 0
                // and 2 hold weapons 3 and 7, and slot 1 and slots 3 to 7 are null.
                int iId = arWeapons != null && i < arWeapons.Length ? arWeapons[i] : -1;
                // Each rebuild creates new BaseWeapon objects, so state held by the previous
                // objects is not carried over.
                Weapons[i] = iId < 0 ? null : new BaseWeapon(this, iId, i);
            }
        }

        /// <summary>
        /// Вид создал оружие по свойствам: сообщает ему активное оружие.
        /// </summary>
        public override void RaiseSetProperty()
        {
            base.RaiseSetProperty();
            // Runs after the base SetProperty event, so onChangeActiveWeapon subscribers get the
            // id once SetProperty handlers have finished.
            if (onChangeActiveWeapon != null) onChangeActiveWeapon(ActiveWeaponId);
        }

        public override void OnServerEvent(string strName, string data)
        {
            switch (strName)
            {
                case "ItemWeapons":
                    // ItemWeapons reuses the ItemData shape and only its weapon list is read.
                    var weapons = Peer.Parse<ItemData>(data);
                    SetWeapons(weapons.m_weapons);
                    if (onChangeWeapon != null) onChangeWeapon();
                    break;
                case "ActiveWeapon":
                    ActiveWeaponId = Peer.Parse<WeaponChange>(data).m_weaponId;
                    if (onChangeActiveWeapon != null) onChangeActiveWeapon(ActiveWeaponId);
                    break;
                case "WeaponState":
                    // The new state goes to every slot whose weapon has the given id. An id that
                    // is in no slot is ignored.
                    var change = Peer.Parse<WeaponChange>(data);
                    foreach (var weapon in Weapons)
                    {
                        if (weapon != null && weapon.Id == change.m_weaponId)
                            weapon.SetState(change.m_state);
                    }
                    break;
                default:
                    // Other event names go to Item's handling, so an avatar still gets moves,
                    // state, property and interactor updates.
                    base.OnServerEvent(strName, data);
                    break;
            }
        }

        /// <summary>
        /// Each call gives every filled slot one Update; nothing here calls it per frame.
        /// </summary>
        public void Update()
        {
            foreach (var weapon in Weapons)
            {
                if (weapon != null)
                    weapon.Update();
            }
        }
    }

    public class MyItem : AvatarItem
    {
        public MyItem(ItemData data) : base(data)
        {
        }
    }

    public class ForeignItem : AvatarItem
    {
        public class ReplicationData
        {
            public int m_state;
        }

        /// <summary>
        /// Holds State as an int. It is set from the initial data and refreshed through
        /// OnStateChanged before StateChanged subscribers run.
        /// </summary>
        public ReplicationData Replication = new ReplicationData();

        public ForeignItem(ItemData data) : base(data)
        {
            Replication.m_state = (int)data.m_state;
        }

        protected override void OnStateChanged(EItemStates newState)
        {
            Replication.m_state = (int)newState;
        }
    }

    public class ItemView : MonoBehaviour
    {
        /// <summary>
        /// Only derived view classes can set Item.
        /// </summary>
        public Item Item { get; protected set; }
    }
}
