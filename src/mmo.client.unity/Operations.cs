/*
 * Wraps each server operation in a static class whose SendRequest names the operation, builds its
 * data object and picks a handler type for the reply. Reception operations go through an Rc and
 * game-server ones through NetGame. Some attach an onSuccess step that stores or applies the reply
 * on the Rc, and it runs before the caller's callback. Operations sent with a null callback tell
 * no caller about the result.
 */
using System;
using System.Collections.Generic;
using MMO.Client.Unity.Reseption;
using MMO.Client.Unity.Weapon;
using MMO.Common;
using MMO.Common.NetData;
using MMO.Common.Operations;
using UnityEngine;

namespace MMO.Client.Unity.Operations
{
    #region Reception

    public static class Login
    {
        /// <summary>
        /// On Success the reply is passed to rc.OnLogin. The protocol id constant travels with the
        /// access token.
        /// </summary>
        public class Handler : OperationHandler<Rc2Cl_LoginResponse> { }

        public static void SendRequest(Rc rc, string strAccessToken, Action<IOperationHandler, EOpRet> callback)
        {
            rc.SendOperation<Handler>("Login", new Cl2Rc_LoginData
            {
                m_accessToken = strAccessToken, m_protocolId = MMO.Common.Operations.Login.PROTOCOL_ID
            }, callback, h => rc.OnLogin(h.Response));
        }
    }

    public static class TryBuyVehicle
    {
        public class Handler : OperationHandler<Rc2Cl_VehicleResponse> { }

        public static void SendRequest(Rc rc, int iVehicleId, string strSkin, string strColor0, string strColor1,
            Action<IOperationHandler, EOpRet> callback)
        {
            rc.SendOperation<Handler>("TryBuyVehicle", new Cl2Rc_VehicleData
            {
                m_iVehicleId = iVehicleId, m_skin = strSkin, m_color0 = strColor0, m_color1 = strColor1
            }, callback, h => rc.OnAccountChanged(h.Response));
        }
    }

    public static class Cl2Sv_BuyGolds
    {
        /// <summary>
        /// Gold purchases reuse the vehicle reply type and, on Success, update the account through
        /// OnAccountChanged, the same way TryBuyVehicle does.
        /// </summary>
        public class Handler : OperationHandler<Rc2Cl_VehicleResponse> { }

        public static void SendRequest(Rc rc, string strProductId, string strReceipt, Action<IOperationHandler, EOpRet> callback)
        {
            rc.SendOperation<Handler>("Cl2Sv_BuyGolds", new Cl2Sv_BuyGoldsData { m_productId = strProductId, m_receipt = strReceipt },
                callback, h => rc.OnAccountChanged(h.Response));
        }
    }

    public static class Cl2Rc_GetGameServersList
    {
        public class Handler : OperationHandler<Rc2Cl_GameServersResponse> { }

        public static void SendRequest(Rc rc, Action<IOperationHandler, EOpRet> callback)
        {
            // Sends no data. On Success the server list replaces rc.GameServers before the
            // callback runs.
            rc.SendOperation<Handler>("Cl2Rc_GetGameServersList", null, callback, h => rc.GameServers = h.Response.m_servers);
        }
    }

    public static class Cl2Rc_UpdateGameServersInfo
    {
        public static void SendRequest(Rc rc, Dictionary<string, int> pings, Action<IOperationHandler, EOpRet> callback)
        {
            // The pings dictionary is sent as given, and the reply carries only a result code.
            rc.SendOperation<OperationHandler<OperationResult>>("Cl2Rc_UpdateGameServersInfo", new Cl2Rc_ServersInfoData { m_pings = pings }, callback);
        }
    }

    public static class GameRequest
    {
        public static void SendRequest(Rc rc, int iVehicleId)
        {
            // No callback is passed, so the result is dropped. Only the vehicle id field of the
            // data is filled.
            rc.SendOperation<OperationHandler<OperationResult>>("GameRequest", new Cl2Rc_VehicleData { m_iVehicleId = iVehicleId }, null);
        }
    }

    public static class Cl2Rc_GetTopClans
    {
        public class Handler : OperationHandler<Rc2Cl_TopClansResponse> { }

        public static void SendRequest(Rc rc, Action<IOperationHandler, EOpRet> callback)
        {
            rc.SendOperation<Handler>("Cl2Rc_GetTopClans", null, callback, h => rc.TopClans = h.Response.m_clans);
        }
    }

    public static class Cl2Rc_GetTop5
    {
        public class Handler : OperationHandler<Rc2Cl_Top5Response> { }

        public static void SendRequest(Rc rc, Action<IOperationHandler, EOpRet> callback)
        {
            // The reply is not stored on the Rc, so callers read it from the handler's Response.
            rc.SendOperation<Handler>("Cl2Rc_GetTop5", null, callback);
        }
    }

    public static class Cl2Rc_TryAddFriend
    {
        public static void SendRequest(Rc rc, int iAccountId, Action<IOperationHandler, EOpRet> callback)
        {
            rc.SendOperation<OperationHandler<OperationResult>>("Cl2Rc_TryAddFriend", new Cl2Rc_AccountData { m_accId = iAccountId }, callback);
        }
    }

    public static class Cl2Rc_GroupAction
    {
        public static void SendRequest(Rc rc, EGroupAction action)
        {
            rc.SendOperation<OperationHandler<OperationResult>>("Cl2Rc_GroupAction", new Cl2Rc_GroupActionData { m_action = action }, null);
        }
    }

    public static class Cl2Rc_AddToGroupSuccess
    {
        public static void SendRequest(Rc rc, int iAccountId, Action<IOperationHandler, EOpRet> callback)
        {
            rc.SendOperation<OperationHandler<OperationResult>>("Cl2Rc_AddToGroupSuccess", new Cl2Rc_AccountData { m_accId = iAccountId }, callback);
        }
    }

    public static class Cl2Rc_ServerQuestionResult
    {
        public static void SendRequest(Rc rc, string strGuid, bool bResult)
        {
            // OnTaskAnswered runs before the send, so it happens even when the send is refused for
            // lack of a connection.
            rc.OnTaskAnswered();
            rc.SendOperation<OperationHandler<OperationResult>>("Cl2Rc_ServerQuestionResult",
                new Cl2Rc_QuestionResultData { m_guid = strGuid, m_result = bResult }, null);
        }
    }

    #endregion

    #region Game server

    public static class Cl2Sv_ChangeActiveWeapon
    {
        public static void SendRequest(NetGame peer, int iWeaponId, Action<IOperationHandler, EOpRet> callback)
        {
            peer.SendOperation<OperationHandler<OperationResult>>("Cl2Sv_ChangeActiveWeapon", new WeaponChange { m_weaponId = iWeaponId }, callback);
        }
    }

    public static class Cl2Sv_ChangeWeaponState
    {
        public static void SendRequest(NetGame peer, int iWeaponId, byte slot, EWeaponState state, Action<IOperationHandler, EOpRet> callback)
        {
            // The weapon id, slot and state travel together in one WeaponChange message.
            peer.SendOperation<OperationHandler<OperationResult>>("Cl2Sv_ChangeWeaponState",
                new WeaponChange { m_weaponId = iWeaponId, m_slot = slot, m_state = state }, callback);
        }
    }

    public static class Cl2Sv_AiRequest
    {
        public static void SendRequest(NetGame peer, int iItemId, MMO.Common.Operations.Cl2Sv_AiRequest.EAiReqType type,
            Vector3 vFrom, Vector3 vTo, Action<IOperationHandler, EOpRet> callback)
        {
            // Vectors are converted with Item.ToVec, and m_destId is always -1 for this request.
            peer.SendOperation<OperationHandler<OperationResult>>("Cl2Sv_AiRequest", new AttackData
            {
                m_id = iItemId, m_aiType = (int)type, m_from = Item.ToVec(vFrom), m_to = Item.ToVec(vTo), m_destId = -1
            }, callback);
        }
    }

    #endregion
}
