/*
 * Places the active camera, or the main camera, each LateUpdate. In first-person mode it sits at
 * head height with the player's rotation. Otherwise it sits m_distance behind and m_height above,
 * looking at a point m_lookAhead ahead and one unit up.
 */
using LevelObjects;
using UnityEngine;

namespace Build3D
{
    /// <summary>
    /// Камера, следующая за игроком сзади или из кабины (FirstPersonMode).
    /// </summary>
    public class Camera3d : MonoBehaviour
    {
        public float m_distance = 8.0f;
        public float m_height = 3.0f;
        public float m_headHeight = 2.0f;
        public float m_lookAhead = 20.0f;

        public Player Player { get; set; }
        public bool FirstPersonMode { get; set; }

        void LateUpdate()
        {
            Camera camera = Player.ActiveCamera != null ? Player.ActiveCamera : Camera.main;
            if (camera == null || Player == null)
                return;

            Transform target = Player.transform;
            if (FirstPersonMode)
            {
                camera.transform.position = target.position + Vector3.up * m_headHeight;
                camera.transform.rotation = target.rotation;
            }
            else
            {
                // With the defaults the camera sits 8 units behind and 3 up, looking 20 units
                // ahead.
                camera.transform.position = target.position - target.forward * m_distance + Vector3.up * m_height;
                camera.transform.LookAt(target.position + target.forward * m_lookAhead + Vector3.up);
            }
        }
    }
}
