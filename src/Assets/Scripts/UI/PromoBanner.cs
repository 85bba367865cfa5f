/*
 * A promotion banner that Init hides and Show reveals. It forwards its button press to the manager
 * given in Init.
 */
using UnityEngine;

namespace UI
{
    public enum EBannerType
    {
        eGET_NEW_TANK,
    }

    /// <summary>
    /// Баннер акции: предлагает танк, которого у игрока ещё нет.
    /// </summary>
    public class PromoBanner : MonoBehaviour
    {
        public EBannerType m_type;
        public int m_tankId;

        PromoBannersManager m_manager;

        public bool IsEnable
        {
            get
            {
                // Offered only while no item on the Rc connection has this tank's vehicle id. An
                // empty list means the banner is enabled.
                foreach (var item in Reseption.RcClient.Instance.Rc.Items)
                {
                    if (item.vehicle_id == m_tankId)
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Must run before OnPressShow, because the manager is set only here.
        /// </summary>
        public void Init(PromoBannersManager manager)
        {
            m_manager = manager;
            gameObject.SetActive(false);
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void OnPressShow()
        {
            m_manager.OnPressShow(this);
        }
    }
}
