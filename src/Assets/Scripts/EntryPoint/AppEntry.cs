/*
 * Keeps one persistent scene object that initialises the ads manager once and, every frame,
 * services the reception connection and then the game. A copy created by a later scene load
 * destroys itself in Awake, and Update runs only on the registered instance.
 */
using UnityEngine;

namespace EntryPoint
{
    /// <summary>
    /// Точка входа: живёт между сценами и обслуживает соединения каждый кадр.
    /// </summary>
    public class AppEntry : MonoBehaviour
    {
        static AppEntry s_instance;

        void Awake()
        {
            if (s_instance != null)
            {
                Destroy(gameObject);
                return;
            }
            s_instance = this;
            DontDestroyOnLoad(gameObject);
            Utils.AdsManager.Instance.Init();
        }

        void OnDestroy()
        {
            if (s_instance == this)
                s_instance = null;
        }

        void Update()
        {
            if (s_instance != this)
                return;
            Reseption.RcClient.Instance.Service();
            Core.Game.Instance.Service();
        }

        public static void DestroyGameObject(GameObject go, float fDelay)
        {
            Destroy(go, fDelay);
        }
    }
}
