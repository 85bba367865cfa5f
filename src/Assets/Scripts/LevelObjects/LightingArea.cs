/*
 * Tints RenderSettings.ambientGroundColor while the object is near the spot the main camera looks
 * at. OnEnable records the current ambient ground colour and starts CheckDist, which polls once a
 * second. When the ground-plane distance crosses m_fRadius, CheckDist flips m_bActive and starts
 * FillNewColor, which blends toward m_color or back to the recorded colour. OnDisable restores the
 * recorded colour at once if the tint is active.
 */
using UnityEngine;
using System.Collections;

namespace LevelObjects
{
    public class LightingArea : MonoBehaviour
    {
        public float m_fRadius;
        public Color m_color;
        public float m_fChangeTime;

        private bool m_bActive = false;
        private Color m_startColor;

        void OnEnable()
        {
            m_startColor = RenderSettings.ambientGroundColor;

            StartCoroutine(CheckDist());
        }

        void OnDisable()
        {
            if (m_bActive)
            {
                m_bActive = false;
                RenderSettings.ambientGroundColor = m_startColor;
            }
        }

        /// <summary>
        /// Steps every 0.05 s. The +0.01 keeps the divisor non-zero when m_fChangeTime is 0. For
        /// example, m_fChangeTime 1.99 gives a 2 s blend, so after 1 s progress is 0.5 and the
        /// colour is halfway. The lerp is applied before either exit test, so the final step lands
        /// exactly on the target.
        /// </summary>
        IEnumerator FillNewColor(Color c, bool bActive)
        {
            yield return null;
            bool bCurrActive = bActive;

            float fStartTime = Time.time;
            // Blending starts from the current colour, not the stored one, so a reversal mid-blend
            // continues smoothly from wherever the previous blend stopped.
            Color start = RenderSettings.ambientGroundColor;
            while (true)
            {
                yield return new WaitForSeconds(0.05f);
                float fProgress = (Time.time - fStartTime) / (m_fChangeTime + 0.01f);

                RenderSettings.ambientGroundColor = Color.Lerp(start, c, fProgress > 1 ? 1 : fProgress);

                if (fProgress > 1)
                {
                    break;
                }

                // bActive was m_bActive when this blend started. Once the area toggles again, this
                // older blend quits and leaves the colour to the newer one.
                if (m_bActive != bActive)
                {
                    break;
                }
            }
        }

        IEnumerator CheckDist()
        {
            yield return null;

            while (true)
            {
                yield return new WaitForSeconds(1);

                // The sample point is 25 units ahead of the camera, with heights zeroed so only
                // horizontal distance counts. For example, a camera at the origin facing +z
                // samples (0,0,25), and an object at (0,10,30) with radius 10 is 5 away, so the
                // tint activates.
                Vector3 vCamPos = Camera.main.transform.position + Camera.main.transform.forward * 25.0f;
                Vector3 vObjPos = transform.position;

                vCamPos.y = 0;
                vObjPos.y = 0;

                float fDist = Vector3.Distance(vCamPos, vObjPos);

                if (fDist < m_fRadius && !m_bActive)
                {
                    m_bActive = true;
                    StartCoroutine(FillNewColor(m_color, m_bActive));
                }
                else if (fDist >= m_fRadius && m_bActive)
                {
                    m_bActive = false;
                    StartCoroutine(FillNewColor(m_startColor, m_bActive));
                }

            }
        }
    }
}
