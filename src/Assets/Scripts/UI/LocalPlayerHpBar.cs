/*
 * Fills an image bar with the local player's HpProgress every frame, starting full.
 */
#region

using Core;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace UI
{
    public class LocalPlayerHpBar : MonoBehaviour
    {
        public Image m_progress;

        #region Methods

        private void Start()
        {
            m_progress.fillAmount = 1;
        }

        private void Update()
        {
            // Without a local player, the bar keeps its last value.
            if (Game.Instance.Rules.LocalPlayer != null)
            {
                m_progress.fillAmount = Game.Instance.Rules.LocalPlayer.HpProgress;
            }
        }

        #endregion
    }
}
