/*
 * Toggles the attached camera between two orthographic setups. Game mode reapplies quality through
 * CameraQualityCheck and uses size 31 with clip planes -5 to 75. The other mode hides the quality
 * check's projector and uses size 38, leaving the near plane unchanged.
 */
using UnityEngine;

namespace LevelObjects
{
    public class TacticsCameraSwitcher : MonoBehaviour
    {
        public bool m_gameMode = true;

        /// <summary>
        /// Assumes this object has a Camera with a CameraQualityCheck component.
        /// </summary>
        public void SwitchMode()
        {
            m_gameMode = !m_gameMode;

            Camera theCamera = GetComponent<Camera>();

            if (m_gameMode)
            {
                CameraQualityCheck qualityCheck = theCamera.GetComponent<CameraQualityCheck>();
                qualityCheck.UpdateQuality();
                theCamera.orthographicSize = 31;
                theCamera.nearClipPlane = -5;
                theCamera.farClipPlane = 75;
            }
            else
            {
                CameraQualityCheck qualityCheck = theCamera.GetComponent<CameraQualityCheck>();
                qualityCheck.m_projector.gameObject.SetActive(false);

                theCamera.orthographicSize = 38;
                theCamera.farClipPlane = 75;
            }

        }


    }
}
