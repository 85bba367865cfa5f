/*
 * Displays one group member slot by toggling its free, not-ready and ready markers and its name
 * label. SetFull shows the name and exactly one of the ready or not-ready markers, while SetFree
 * shows only the free marker. SetFull sets AccountId, and SetFree leaves it unchanged.
 */
#region

using UnityEngine;
using UnityEngine.UI;

#endregion

namespace UI.Group
{
    public class GroupSlot : MonoBehaviour
    {
        public Transform m_stateFree;
        public Transform m_stateNoReady;
        public Transform m_stateReady;
        public Text m_name;

        #region Properties

        public int AccountId { get; set; }

        #endregion

        #region Methods

        public void SetFull(string name, int id, bool ready)
        {
            AccountId = id;

            m_stateFree.gameObject.SetActive(false);
            if (ready == true)
            {
                m_stateNoReady.gameObject.SetActive(false);
                m_stateReady.gameObject.SetActive(true);
            }
            else
            {
                m_stateNoReady.gameObject.SetActive(true);
                m_stateReady.gameObject.SetActive(false);
            }

            m_name.gameObject.SetActive(true);
            m_name.text = name;
        }

        public void SetFree()
        {
            m_stateFree.gameObject.SetActive(true);
            m_stateNoReady.gameObject.SetActive(false);
            m_stateReady.gameObject.SetActive(false);

            // The previous name text stays, but its label is hidden.
            m_name.gameObject.SetActive(false);
        }

        #endregion
    }
}
