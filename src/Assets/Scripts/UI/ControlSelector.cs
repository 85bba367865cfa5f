/*
 * Lets the player pick a control scheme by button index, saves the choice in PlayerPrefs and moves
 * a highlight onto the chosen button.
 */
#region

using Core;
using TrueApi;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace UI
{
    public class ControlSelector : MonoBehaviour
    {
        public Button[] m_arButtons;
        public Transform m_selector;

        #region Event Handling

        /// <summary>
        /// Saves the index before UpdateControls reads it back, so the stored value and the
        /// broadcast index match.
        /// </summary>
        public void OnSelect(int iId)
        {
            PlayerPrefs.SetInt(GameSettings.PlayerPrefs_ControlId, iId);
            PlayerPrefs.Save();

            UpdateControls();
        }

        #endregion

        #region Methods

        private void Start()
        {
            UpdateControls();
        }

        private void UpdateControls()
        {
            // Falls back to the config value, then to 0, while nothing has been saved yet.
            int iId = PlayerPrefs.GetInt(GameSettings.PlayerPrefs_ControlId,
                TrueApi.Core.Instance.GetCfgInt("config.start.controls", 0));
            // The stored id must be a valid index into m_arButtons, or this throws.
            m_selector.position = m_arButtons[iId].transform.position;
            // Tells listeners such as ControlsPanel; the null check skips the call when nobody is
            // subscribed.
            if (Game.Instance.OnChangeControlsMode != null)
                Game.Instance.OnChangeControlsMode.Invoke(iId);
        }

        private void Update()
        {
        }

        #endregion
    }
}
