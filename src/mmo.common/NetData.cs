/*
 * Message payloads exchanged with the reception and game servers. Each is a class of public fields
 * only, grouped by direction. Rc parses incoming event text into these types through Parse, and
 * BaseWeapon builds AttackData to send. Inheritance lets one handler serve several replies: the
 * login and vehicle responses extend AccountResponse, which extends OperationResult, so
 * Rc.OnAccountChanged takes any of them. A few types from the client assembly appear here,
 * GameServerInfo and EWeaponState.
 */
using System.Collections.Generic;
using MMO.Common.Mathv;
using MMO.Common.Operations;

namespace MMO.Common.NetData
{
    #region Reception: requests

    public class Cl2Rc_LoginData { public string m_accessToken; public int m_protocolId; }
    public class Cl2Rc_VehicleData { public int m_iVehicleId; public string m_skin; public string m_color0; public string m_color1; }
    public class Cl2Rc_ServersInfoData { public Dictionary<string, int> m_pings; }
    public class Cl2Rc_AccountData { public int m_accId; }
    public class Cl2Rc_GroupActionData { public EGroupAction m_action; }
    public class Cl2Rc_QuestionResultData { public string m_guid; public bool m_result; }
    public class Cl2Sv_BuyGoldsData { public string m_productId; public string m_receipt; }

    #endregion

    #region Reception: responses and events

    public class OperationResult { public bool m_bSuccess; }

    /// <summary>
    /// A null m_items tells Rc to keep its current item list, while golds and money are always
    /// applied.
    /// </summary>
    public class AccountResponse : OperationResult
    {
        public int m_golds;
        public int m_money;
        public List<StaticData.item> m_items;
    }

    /// <summary>
    /// m_tasks may be null, and Rc.OnLogin replaces it with an empty list.
    /// </summary>
    public class Rc2Cl_LoginResponse : AccountResponse
    {
        public ELoginType m_eLoginType;
        public int m_accountId;
        public string m_name;
        public int m_xp;
        public int m_selectedVehicleId;
        public int m_accountCreateSeconds;
        public List<Rc2Cl_QuestionTask> m_tasks;
    }

    public class Rc2Cl_VehicleResponse : AccountResponse { public int m_iVehicleId; }

    /// <summary>
    /// Reuses the client's GameServerInfo, whose ping starts at -1.
    /// </summary>
    public class Rc2Cl_GameServersResponse { public List<MMO.Client.Unity.Reseption.GameServerInfo> m_servers; }

    public class ClanInfo { public string m_name; public int m_members; public int m_score; }
    public class Rc2Cl_TopClansResponse { public List<ClanInfo> m_clans; }

    /// <summary>
    /// Unlike the other payloads, these fields have no m_ prefix.
    /// </summary>
    public class TopPlayerInfo { public int pos; public string name; public int xp; }
    /// <summary>
    /// Top5Info copies all four fields on a successful request.
    /// </summary>
    public class Rc2Cl_Top5Response
    {
        public TopPlayerInfo[] m_top5;
        public TopPlayerInfo m_myPos;
        public TopPlayerInfo m_relativeTop;
        public TopPlayerInfo m_relativeBottom;
    }

    public class GroupMember { public int accountId; public string name; public bool ready; }
    /// <summary>
    /// m_state is an int compared with EGroupStateCommand values. Every state except DeleteGroup
    /// gives Rc a new Group built from m_members.
    /// </summary>
    public class Rc2Cl_ChangeGroupState { public int m_state; public GroupMember[] m_members; }
    public class Rc2Cl_GroupRequest { public int m_accId; public string m_name; }
    public class Rc2Cl_QuestionTask { public string m_guid; public string m_text; }
    public class Rc2Cl_RequestJoinGame { public string m_host; public string m_level; }

    #endregion

    #region Game server

    public class Cl2Sv_EnterWorldData { public int m_accountId; public string m_name; public int m_iVehicleId; }
    public class Sv2Cl_EnterWorldResponse { public int m_itemId; }

    public class ItemData
    {
        public int m_id;
        public bool m_isMine;
        public EItemStates m_state;
        public Vec4 m_position;
        public float m_rotation;
        /// <summary>
        /// Values are typed only as object, so readers have to cast.
        /// </summary>
        public Dictionary<string, object> m_properties;
        public int[] m_weapons;
        public int m_activeWeaponId;
    }

    public class ItemMoved { public int m_id; public Vec4 m_position; public float m_rotation; public float m_speed; }
    public class ItemSynchPos { public int m_id; public Vec4 m_position; }
    public class ItemLook { public int m_id; public Vec4 m_point; }
    public class ItemState { public int m_id; public EItemStates m_state; public Vec4 m_position; public float m_rotation; }
    public class ItemProperty { public int m_id; public string m_name; public object m_value; }
    public class ItemVisibility { public int m_id; public bool m_visible; }
    public class ItemEmoji { public int m_id; public string m_emoji; }
    public class ItemInteractor { public int m_id; public int m_interactorId; public int m_instanceId; }
    /// <summary>
    /// The state uses the client's EWeaponState enum directly.
    /// </summary>
    public class WeaponChange { public int m_id; public int m_weaponId; public byte m_slot; public MMO.Client.Unity.Weapon.EWeaponState m_state; }
    /// <summary>
    /// BaseWeapon fills every field except m_aiType, which therefore stays 0.
    /// </summary>
    public class AttackData { public int m_id; public int m_weaponId; public int m_slot; public Vec4 m_from; public Vec4 m_to; public int m_destId; public int m_chunkId; public int m_aiType; }
    public class BulletData { public int m_id; public int m_slotId; public int m_bulletId; public Vec4 m_from; public Vec4 m_to; }
    public class KillData { public string m_killer; public string m_target; }

    #endregion
}
