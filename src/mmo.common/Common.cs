/*
 * Enums and string and number constants shared by client and servers. Among them are item
 * lifecycle states, operation result codes, login and group enums, and property name keys.
 * IOperationHandler is the contract through which a server reply reaches the client, as a result
 * code plus the raw response text.
 */
namespace MMO.Common
{
    public enum EItemStates
    {
        Spawning,
        Parachute,
        Live,
        Action,
        Dead,
    }

    /// <summary>
    /// TryUpdateData treats every value other than Success as a failure.
    /// </summary>
    public enum EOpRet
    {
        Success,
        Failed,
        NotConnected,
    }

    public enum ESalePackType
    {
        STARTER,
        FREEDOM,
    }

    /// <summary>
    /// Принимает ответ сервера на операцию.
    /// </summary>
    public interface IOperationHandler
    {
        void OnResponse(EOpRet retCode, string data);
    }

    public static class ItemPropertiesName
    {
        public const string Xp = "xp";
        public const string Name = "name";
        public const string ServerAi = "server_ai";
    }
}

namespace MMO.Common.Mathv
{
    /// <summary>
    /// Carries vectors in network messages such as ItemData and AttackData. BaseWeapon fills them
    /// through Item.ToVec.
    /// </summary>
    public class Vec4
    {
        public float x;
        public float y;
        public float z;
        public float w;
    }
}

namespace MMO.Common.World.Rules
{
    public static class CTF
    {
        public const string Property_ItemTeam = "team";
        public const string Property_ItemKills = "kills";
        public const string Property_ItemDeads = "deads";
    }
}

namespace MMO.Common.Operations
{
    public enum ELoginType
    {
        NewCharacter,
        ServerNotWork,
        WrongVersion,
    }

    public static class Login
    {
        public const int PROTOCOL_ID = 17;
    }

    public enum EGroupAction
    {
        ActionExit,
        ADD_MEMBER_STATE_READ,
        REMOVE_MEMBER_STATE_READ,
        START_BATTLE,
    }

    /// <summary>
    /// Rc2Cl_ChangeGroupState carries this as an int, and Rc only tests it against DeleteGroup.
    /// </summary>
    public enum EGroupStateCommand
    {
        None,
        CreateGroup,
        DeleteGroup,
        AddMember,
        RemoveMember,
        ChangeReady,
        StartBattle,
    }

    public static class Cl2Sv_AiRequest
    {
        public enum EAiReqType
        {
            Attack,
        }
    }
}
