using UnityEngine;

namespace LevelObjects
{
    /// <summary>
    /// Включает проектор теней камеры только на высоком качестве графики.
    /// </summary>
    public class CameraQualityCheck : MonoBehaviour
    {
        public Projector m_projector;
        public int m_minQuality = 2;

        void Start()
        {
            UpdateQuality();
        }

        /// <summary>
        /// This is public so it can run again after the quality level changes. With the default of
        /// 2, levels 0 and 1 hide the projector.
        /// </summary>
        public void UpdateQuality()
        {
            m_projector.gameObject.SetActive(QualitySettings.GetQualityLevel() >= m_minQuality);
        }
    }
}
