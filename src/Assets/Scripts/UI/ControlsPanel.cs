/*
 * Shows its game object only while the selected control scheme equals m_iId, checking the saved
 * choice at start and then following change events.
 */
#region

using Core;
using TrueApi;
using UnityEngine;

#endregion

namespace UI
{
    public class ControlsPanel : MonoBehaviour
    {
        public int m_iId;


        #region Methods

        private void Start()
        {
            int iId = PlayerPrefs.GetInt(GameSettings.PlayerPrefs_ControlId,
                TrueApi.Core.Instance.GetCfgInt("config.start.controls", 0));
            // Start runs only once the object is active, so a panel that begins inactive never
            // subscribes.
            gameObject.SetActive(m_iId == iId);
            Game.Instance.OnChangeControlsMode += OnChangeControlsMode;
        }

        private void OnDestroy()
        {
            // Unsubscribing stops the shared game event from calling into a destroyed panel.
            Game.Instance.OnChangeControlsMode -= OnChangeControlsMode;
        }

        private void OnChangeControlsMode(int iId)
        {
            gameObject.SetActive(m_iId == iId);
        }

        #endregion
    }
}
