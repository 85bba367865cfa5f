/*
 * Small client helpers. WWWPing times an HTTP request to a server's /ping path, SoundLooper plays
 * or stops one AudioSource, and Joystick publishes three input axes per named stick into a static
 * table that any code can read by name.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Utils
{
    /// <summary>
    /// Замер пинга: время настоящего запроса к адресу сервера.
    /// </summary>
    public class WWWPing
    {
        public object UserData { get; set; }
        public bool IsDone { get; private set; }
        public int Ping { get; private set; }

        public IEnumerator StartPing(string strAddress, float fTimeOut)
        {
            float fStart = Time.realtimeSinceStartup;
            var www = new WWW("http://" + strAddress + "/ping");
            // Yields each step until the request finishes or fTimeOut seconds of real time pass,
            // so it is meant to run as a coroutine, with IsDone marking the end.
            while (!www.isDone && Time.realtimeSinceStartup - fStart < fTimeOut)
                yield return null;

            // A timeout or error reports the full timeout as the ping. With fTimeOut 2, a failed
            // request gives 2000, while a reply after 0.35 s gives 350.
            Ping = www.isDone && www.error == null ? (int)((Time.realtimeSinceStartup - fStart) * 1000.0f) : (int)(fTimeOut * 1000.0f);
            www.Dispose();
            IsDone = true;
        }
    }

    /// <summary>
    /// Звук, который можно проиграть один раз или остановить.
    /// </summary>
    public class SoundLooper : MonoBehaviour
    {
        public AudioSource m_audio;

        public void PlayOnce()
        {
            m_audio.PlayOneShot(m_audio.clip);
        }

        public void Stop()
        {
            m_audio.Stop();
        }
    }
}

namespace Utils.Joystick
{
    /// <summary>
    /// Именованный виртуальный джойстик; значение по осям берёт из Input (NAME.x, NAME.y, NAME.z).
    /// </summary>
    public class Joystick : MonoBehaviour
    {
        static readonly Dictionary<string, Vector4> s_values = new Dictionary<string, Vector4>();

        public string m_name;

        public static Vector4 GetValue(string strName)
        {
            Vector4 value;
            return s_values.TryGetValue(strName, out value) ? value : Vector4.zero;
        }

        public static void SetValue(string strName, Vector4 value)
        {
            s_values[strName] = value;
        }

        void Update()
        {
            SetValue(m_name, new Vector4(Input.GetAxis(m_name + ".x"), Input.GetAxis(m_name + ".y"), Input.GetAxis(m_name + ".z"), 0.0f));
        }

        void OnDisable()
        {
            // Zeroing on disable stops readers from seeing the last axis values after the stick is
            // turned off. Unknown names also read as zero in GetValue.
            SetValue(m_name, Vector4.zero);
        }
    }
}
