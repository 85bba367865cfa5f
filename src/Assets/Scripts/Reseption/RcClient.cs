using System;
using MMO.Client.Unity.Reseption;

namespace Reseption
{
    /// <summary>
    /// Клиент сервера приёма: одно соединение Rc на всё время игры.
    /// </summary>
    public class RcClient
    {
        static RcClient s_instance;

        public static class Settings
        {
            /// <summary>
            /// Адрес сервера приёма "host:port", его сообщает router.
            /// </summary>
            public static string ServerAddress;
        }

        public static RcClient Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new RcClient();
                return s_instance;
            }
        }

        public Rc Rc { get; private set; }

        public ERcConnectState ConnectState
        {
            get { return Rc.ConnectState; }
        }

        public event Action<ERcConnectState> OnChangeConnectState
        {
            add { Rc.OnChangeConnectState += value; }
            remove { Rc.OnChangeConnectState -= value; }
        }

        RcClient()
        {
            Rc = new Rc();
        }

        /// <summary>
        /// Начинает соединение; false, если оно уже идёт.
        /// </summary>
        public bool Connect()
        {
            if (ConnectState != ERcConnectState.Disconnected)
                return false;
            Rc.Connect(Settings.ServerAddress);
            return true;
        }

        public void Disconnect()
        {
            Rc.Disconnect();
        }

        public void Service()
        {
            Rc.Service();
        }
    }
}
