/*
 * Holds the text label that one kill feed line writes its message into.
 */
#region

using UnityEngine;
using UnityEngine.UI;

#endregion

namespace UI
{
    public class KillListElement : MonoBehaviour
    {
        public Text m_target;
    }
}
