/*
 * Boots the game and a server inside the test process and gives the tests their shared helpers.
 * The static constructor runs once, on first use: it points persistent data at a fresh temp
 * folder, starts the server, routes HTTP through its web port and registers the host's scenes.
 * Start, Login and EnterBattle build on each other, and Start resets the Engine and disconnects
 * the game's own clients before loading its scene. RunUntil advances time in 0.1 second steps and
 * fails on timeout or on any exception the Engine recorded. Other is an extra client on the game's
 * connection class, used to act as further accounts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MMO.Client.Unity;
using MMO.Client.Unity.Reseption;
using MMO.Common.NetData;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Runs the game the way the host does (its scene builders, frames in real time) against one
    /// stand-in server in this process; the server can be restarted on the same ports.
    /// </summary>
    public static class TestGame
    {
        /// <summary>
        /// Unset before the first StartServer; afterwards they hold the ports the server reports,
        /// so a restart binds the same ones.
        /// </summary>
        static int s_iWebPort, s_iRcPort, s_iGamePort;

        public static Server.StandInServer GameServer { get; private set; }

        public static Rc Rc
        {
            // Read through the reception client singleton on each access, so it reflects the
            // current session.
            get { return Reseption.RcClient.Instance.Rc; }
        }

        static TestGame()
        {
            // A unique folder per run keeps saved data from earlier runs out of the tests.
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            StartServer();
            // This has to come after StartServer, because only then is the web port known.
            Environment.SetEnvironmentVariable("HTTP_PROXY", "http://127.0.0.1:" + s_iWebPort);
            Host.Scenes.Register();
        }

        public static void StartServer(int iProtocol = MMO.Common.Operations.Login.PROTOCOL_ID, string strMessage = "")
        {
            GameServer = new Server.StandInServer(s_iWebPort, s_iRcPort, s_iGamePort, strMessage, iProtocol) { Log = TextWriter.Null };
            GameServer.Start();
            // Ports are copied back so the next restart reuses them.
            s_iWebPort = GameServer.WebPort;
            s_iRcPort = GameServer.RcPort;
            s_iGamePort = GameServer.GamePort;
        }

        /// <summary>
        /// Loads "Start" afresh (a new account unless told otherwise) and runs frames until the condition holds.
        /// </summary>
        public static void Start(Func<bool> condition, bool bNewAccount = true)
        {
            Engine.Reset();
            Reseption.RcClient.Instance.Disconnect();
            Core.Game.Instance.NetGame.Disconnect();
            // Clearing the access token makes the next login start a new account; keeping it
            // resumes the saved one.
            if (bNewAccount)
                Core.LocalStorage.Instance.m_accessToken = null;
            PlayerPrefs.DeleteAll();
            Application.LoadLevel("Start");
            RunUntil(condition);
        }

        public static void Load(string strLevel)
        {
            Engine.Reset();
            Application.LoadLevel(strLevel);
        }

        public static UI.SelectCharacterScreen Login(bool bNewAccount = true)
        {
            Start(() => Application.loadedLevelName == "MechAngar", bNewAccount);
            // A further 0.3 seconds after the scene switch passes before the screen is returned.
            Engine.Run(0.3f);
            return Find<UI.SelectCharacterScreen>();
        }

        public static LevelObjects.Player EnterBattle()
        {
            Login().OnPressStartDeathmatch();
            // Entering battle gets a 25 second timeout instead of the default 15.
            RunUntil(() => Find<LevelObjects.Player>() != null && Find<LevelObjects.Player>().State == MMO.Common.EItemStates.Action, 25);
            return Find<LevelObjects.Player>();
        }

        public static void RunUntil(Func<bool> condition, float fTimeOut = 15.0f, params Peer[] others)
        {
            // The condition is checked before any frame, so a true condition runs none; otherwise
            // each 0.1 second step also services the given peers, and with the default 15 seconds
            // about 150 steps run before the timeout assert fails.
            for (float t = 0; !condition(); t += 0.1f)
            {
                Assert.True(t < fTimeOut, "timed out");
                Engine.Run(0.1f);
                foreach (var other in others)
                    other.Service();
            }
            // This check runs even when the condition held at once, so an exception from earlier
            // frames fails the test here.
            Assert.True(Engine.Exceptions.Count == 0, string.Join("\n", Engine.Exceptions));
        }

        public static T Find<T>() where T : UnityEngine.Object
        {
            return UnityEngine.Object.FindObjectOfType<T>();
        }

        public static T Child<T>(Component parent, string strName) where T : Component
        {
            // The true argument includes inactive children, and the first one with a matching name
            // is returned.
            foreach (var c in parent.GetComponentsInChildren<T>(true))
            {
                if (c.name == strName)
                    return c;
            }
            return null;
        }

        /// <summary>
        /// Another player's client, on the project's own connection class.
        /// </summary>
        public class Other : Peer
        {
            public readonly List<string> Events = new List<string>();

            public Other(int iPort)
            {
                Connect("127.0.0.1:" + iPort);
                // Passes itself to RunUntil so its own Service runs while waiting; the connection
                // must be up within 5 seconds.
                RunUntil(() => ConnectState == ERcConnectState.Connected, 5, this);
            }

            public static Other Reception(out int iAccountId)
            {
                var other = new Other(s_iRcPort);
                // A new random access token is sent on each call, along with the client's protocol
                // id, and the returned account id is handed out.
                iAccountId = other.Call<Rc2Cl_LoginResponse>("Login", new Cl2Rc_LoginData
                {
                    m_accessToken = Guid.NewGuid().ToString(), m_protocolId = MMO.Common.Operations.Login.PROTOCOL_ID
                }).m_accountId;
                return other;
            }

            public static Other Game(string strName)
            {
                var other = new Other(s_iGamePort);
                other.Call<Sv2Cl_EnterWorldResponse>("Cl2Sv_EnterWorld", new Cl2Sv_EnterWorldData { m_name = strName });
                return other;
            }

            public T Call<T>(string strOp, object data) where T : new()
            {
                T result = default(T);
                // The callback stores the response, and RunUntil services this peer for up to 5
                // seconds until it arrives.
                SendOperation<OperationHandler<T>>(strOp, data, (h, ret) => result = ((OperationHandler<T>)h).Response);
                RunUntil(() => result != null, 5, this);
                return result;
            }

            protected override void OnEvent(string strName, string data)
            {
                // Each event is kept as its name and data joined by a space, for tests to inspect.
                Events.Add(strName + " " + data);
            }
        }
    }
}
