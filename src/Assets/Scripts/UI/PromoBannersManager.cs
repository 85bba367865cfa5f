/*
 * Drives the promo banners on the character selection screen. It hands each banner a reference to
 * itself, then shows the first banner that reports itself enabled together with the shared
 * background. Close hides the background and every banner, and a banner press becomes an action on
 * the root screen.
 */
using UnityEngine;

using MMO.Client.Unity;
using LevelObjects;
using MMO.Client.Unity.Reseption;

using MMO.Client.Unity.Operations;
using MMO.Common;
using MMO.Common.NetData;
using MMO.Common.Operations;
using UnityEngine.UI;
using Core.Weapon;
using Utils;
using SA.Common.Pattern;

using UnityEngine.Advertisements;
using UI.Social;
namespace UI
{
    /// <summary>
    /// Баннеры с акциями
    /// </summary>
    public class PromoBannersManager : MonoBehaviour {

        public SelectCharacterScreen    m_root;
        public Transform m_bg;
        public PromoBanner[] m_banners;

    	void Start () {

            foreach(var banner in m_banners)
            {
                banner.Init(this);
            }

            foreach(var banner in m_banners)
            {
                if( banner.IsEnable )
                {
                    banner.Show();
                    m_bg.gameObject.SetActive(true);
                    // Breaking here keeps a single banner on screen even when several are enabled,
                    // and array order decides which one wins.
                    break;
                }
            }
    	
    	}

        public void OnPressClose()
        {
            m_bg.gameObject.SetActive(false);
            foreach(var banner in m_banners)
            {
                banner.gameObject.SetActive(false);
            }
        }

        public void OnPressShow(PromoBanner banner)
        {
            switch(banner.m_type)
            {
                // Only new-tank banners act; any other banner type falls through and does nothing.
                case EBannerType.eGET_NEW_TANK:
                    m_root.OnOpenGarageAndSelectVehicle(banner.m_tankId);
                    break;
            }
        }
    }
}
