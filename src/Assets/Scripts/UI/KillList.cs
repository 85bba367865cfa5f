/*
 * Adds a short-lived line to a kill feed for each kill event the game raises and removes each line
 * after 2.5 seconds.
 */
#region

using Core;
using EntryPoint;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace UI
{
    public class KillList : MonoBehaviour
    {
        public KillListElement m_cellPref;

        #region Methods

        private void Start()
        {
            Game.Instance.GameRules_OnKill += OnKill;
        }

        private void OnDestroy()
        {
            // Pairs with the Start subscription so the event stops calling into a destroyed list.
            Game.Instance.GameRules_OnKill -= OnKill;
        }

        private void OnKill(string killer, string target)
        {
            var itemObj = Instantiate(m_cellPref);
            // Passing false keeps the prefab's local position, rotation and scale under the list.
            itemObj.transform.SetParent(transform, false);
            // Both names go through LocalizeString, but the word between them is fixed English.
            itemObj.m_target.text = Core.Game.Instance.LocalizeString(killer) + " kills " + Core.Game.Instance.LocalizeString(target);

            AppEntry.DestroyGameObject(itemObj.gameObject, 2.5f);
        }

        #endregion
    }
}
