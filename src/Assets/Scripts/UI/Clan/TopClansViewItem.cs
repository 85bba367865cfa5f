/*
 * Holds the four text labels that one row of a clan ranking fills in.
 */
#region

using UnityEngine;
using UnityEngine.UI;

#endregion

namespace UI.Clan
{
    public class TopClansViewItem : MonoBehaviour
    {
        public Text m_name;
        public Text m_mambers;
        public Text m_respect;
        public Text m_position;
    }
}
