/*
 * Requests the top clan list each time the panel is enabled and, on a successful reply, rebuilds
 * the panel's children as one numbered row per clan from the client's TopClans collection.
 */
#region

using MMO.Client.Unity;
using MMO.Client.Unity.Operations;
using MMO.Common;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace UI.Clan
{
    public class TopClansView : MonoBehaviour
    {
        public TopClansViewItem m_listItem;

        #region Event Handling

        private void OnEnable()
        {
            Cl2Rc_GetTopClans.SendRequest(Reseption.RcClient.Instance.Rc, Responce_GetTopClans);
        }

        private void Responce_GetTopClans(IOperationHandler handler, EOpRet ret)
        {
            // A failed reply leaves the previous rows in place.
            if (ret != EOpRet.Success)
                return;

            // Destroy is deferred to the end of the frame, so childCount stays fixed while this
            // loop walks the old rows.
            for (var a = 0; a < transform.childCount; a++)
            {
                Destroy(transform.GetChild(a).gameObject);
            }

            int index = 0;
            foreach (var clan in Reseption.RcClient.Instance.Rc.TopClans)
            {
                index++;

                var itemGo = Instantiate(m_listItem, transform);
                itemGo.m_position.text = index.ToString();
                itemGo.m_name.text = clan.m_name;
                itemGo.m_mambers.text = clan.m_members.ToString();
                itemGo.m_respect.text = clan.m_score.ToString();

                var image = itemGo.GetComponent<Image>();
                // Keeps the prefab's colour but alternates alpha: row 1 gets 0.7, row 2 gets 0.4,
                // row 3 gets 0.7, and so on.
                image.color = new Color(image.color.r, image.color.g, image.color.b, index % 2 == 0 ? 0.4f : 0.7f);
            }
        }

        #endregion
    }
}
