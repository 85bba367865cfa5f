/*
 * Drives the garage screen, where m_selectVehicleId is the vehicle being browsed. Next, back and
 * ShowVehicle change it, and Update compares it with m_oldSelectId so the preview, stat comparison
 * and buttons are refreshed only on a change. Button state depends on whether the player owns the
 * vehicle, whether level gating applies, and the vehicle's price and currency. Buying first checks
 * the matching balance and opens a top-up dialog when it is short; otherwise it sends a purchase,
 * and on success the vehicle is selected and analytics events are logged. m_root.SelectedVehicle
 * holds the vehicle in use, and its buttons are hidden every frame while it is shown.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Fabric.Answers;
using MMO.Client.Unity;
using MMO.Client.Unity.Operations;
using MMO.Common;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Analytics = UnityEngine.Analytics.Analytics;

#endregion

namespace UI.Garage
{
    public class GarageView : MonoBehaviour
    {
        public SelectCharacterScreen m_root;
        public Transform m_tankViewPivot;
        public RectTransform m_content;
        public Transform m_selectButton;
        public Transform m_buyButton;
        public Text m_buyPrice;
        public Transform m_buyPriceSoftIcon;
        public Transform m_buyPriceHardIcon;
        public Transform m_requiredLevelPanel;
        public Text m_requiredLevelText;
        public Transform m_buyMoneyDlgPref;
        public TankRoleParamsView m_tankRoleParams;

        /// <summary>
        /// Vehicle key being previewed; next, back and ShowVehicle can set values that are not
        /// keys, which Update then replaces with the first key.
        /// </summary>
        private int m_selectVehicleId;
        /// <summary>
        /// Last key Update refreshed for; -1 matches no key, so resetting it to -1 forces a full
        /// refresh on the next frame.
        /// </summary>
        private int m_oldSelectId = -1;


        #region Event Handling

        public void OnPressSelectCurrVehicle()
        {
            // Makes the browsed vehicle the one in use; Update then hides the buy and select
            // buttons for it on every frame.
            m_root.SelectedVehicle = m_selectVehicleId;
        }

        public void OnPressBuyVehicle()
        {
            TryBuySelected();
        }

        public void TryBuySelected()
        {
            // Currency is chosen by is_hard_price: 0 compares the price against Golds, 1 against
            // Money, and any other value skips both checks.
            var vehicle = StaticDb.Instance.vehicle[m_selectVehicleId];
            if (vehicle.is_hard_price.Value == 0 && vehicle.price.Value > Reseption.RcClient.Instance.Rc.Golds)
            {
                // Not enough of that currency: open the top-up dialog under the root screen
                // instead of sending a request.
                var money = Instantiate(m_buyMoneyDlgPref);
                money.SetParent(m_root.transform, false);
                return;
            }

            if (vehicle.is_hard_price.Value == 1 && vehicle.price.Value > Reseption.RcClient.Instance.Rc.Money)
            {
                var money = Instantiate(m_buyMoneyDlgPref);
                money.SetParent(m_root.transform, false);
                return;
            }

            // Hidden while the purchase is pending so it cannot be pressed again; only a failed
            // reply shows it again, and a success leaves it hidden.
            m_buyButton.gameObject.SetActive(false);
            Reseption.RcClient.Instance.Rc.TryBuyVehicle(vehicle.id.Value, string.Empty, string.Empty, string.Empty,
                (IOperationHandler handler, EOpRet retCode) =>
                {
                    var data = handler as TryBuyVehicle.Handler;
                    // Success makes the bought vehicle current and records a BuyTank event with
                    // two analytics services; the second event also carries both balances.
                    if (data.Response.m_bSuccess)
                    {
                        OnPressSelectCurrVehicle();

                        {
                            var eventName = "BuyTank";
                            var data2 = new Dictionary<string, object>();
                            data2.Add("name", StaticDb.Instance.vehicle[data.Response.m_iVehicleId].name.Value);
                            data2.Add("user_level", Game.Xp2LevelId(Reseption.RcClient.Instance.Rc.Xp).ToString());
                            Answers.LogCustom(eventName, data2);
                        }

                        {
                            var eventName = "BuyTank";
                            var data3 = new Dictionary<string, object>();
                            data3.Add("name", StaticDb.Instance.vehicle[data.Response.m_iVehicleId].name.Value);
                            data3.Add("user_level", Game.Xp2LevelId(Reseption.RcClient.Instance.Rc.Xp).ToString());
                            data3.Add("money", Reseption.RcClient.Instance.Rc.Money);
                            data3.Add("golds", Reseption.RcClient.Instance.Rc.Golds);
                            Analytics.CustomEvent(eventName, data3);
                        }
                    }
                    else
                    {
                        m_buyButton.gameObject.SetActive(true);
                    }
                });
        }

        #endregion

        #region Methods

        private void Awake()
        {
            // Browsing starts from the client's SelectedVechicleId.
            m_selectVehicleId = Reseption.RcClient.Instance.Rc.SelectedVechicleId;
        }

        private void OnEnable()
        {
            // Forces Update to rebuild the view every time the screen is re-enabled, even if the
            // browsed vehicle did not change.
            m_oldSelectId = -1;
        }

        private void Start()
        {
            m_requiredLevelPanel.gameObject.SetActive(false);
        }

        public void ShowVehicle(int vehicleId)
        {
            m_selectVehicleId = vehicleId;
        }

        /// <summary>
        /// True when any owned entry in Rc.Items refers to this vehicle id; this is a linear scan
        /// on each call.
        /// </summary>
        public bool IsActive(int iDbVhicleId)
        {
            foreach (var item in Reseption.RcClient.Instance.Rc.Items)
            {
                if (item.vehicle_id.Value == iDbVhicleId)
                {
                    return true;
                }
            }

            return false;
        }

        public void OnPressNext()
        {
            // Next and back step through ids as if the keys ran from 0 to Count-1. An unknown id
            // restarts at 0, so the next step lands on 1. For example, with 5 vehicles, id 4 steps
            // to 5, which reaches Count and wraps to 0.
            if (!StaticDb.Instance.vehicle.ContainsKey(m_selectVehicleId))
                m_selectVehicleId = 0;

            m_selectVehicleId++;
            if (m_selectVehicleId >= StaticDb.Instance.vehicle.Count)
                m_selectVehicleId = 0;
        }

        public void OnPressBack()
        {
            if (!StaticDb.Instance.vehicle.ContainsKey(m_selectVehicleId))
                m_selectVehicleId = 0;

            // Back from 0 gives -1 and wraps to Count-1; an unknown id is first reset to 0, so it
            // also wraps to the last id.
            m_selectVehicleId--;
            if (m_selectVehicleId < 0)
                m_selectVehicleId = StaticDb.Instance.vehicle.Count - 1;
        }

        private void Update()
        {
            // Everything inside runs only on the frame the browsed id changes.
            if (m_selectVehicleId != m_oldSelectId)
            {
                if (!StaticDb.Instance.vehicle.ContainsKey(m_selectVehicleId))
                {
                    // An unknown id is replaced by the first key. The preview is not refreshed on
                    // this path, but the buttons below are set for that first key.
                    m_selectVehicleId = StaticDb.Instance.vehicle.Keys.First();
                }
                else
                {
                    m_root.ChangePreviewTank(m_selectVehicleId);
                    m_tankRoleParams.CurrVehicle = StaticDb.Instance.vehicle[m_selectVehicleId];
                    // The stats panel compares the browsed vehicle with the one currently in use.
                    m_tankRoleParams.DiffVehicle = StaticDb.Instance.vehicle[m_root.SelectedVehicle];
                    m_tankRoleParams.UpdateView();
                }
                m_oldSelectId = m_selectVehicleId;
                if (this.IsActive(m_selectVehicleId))
                {
                    m_selectButton.gameObject.SetActive(true);
                    m_buyButton.gameObject.SetActive(false);
                    m_requiredLevelPanel.gameObject.SetActive(false);
                }
                else
                {
                    // Level gating is on unless the config value tanks.by.level is 0; its default
                    // is 1.
                    var bByLevel = TrueApi.Core.Instance.GetCfgInt("tanks.by.level", 1) != 0;
                    // Locked when the vehicle's level exceeds the player's level derived from Xp;
                    // the required level is shown instead of any button.
                    if (bByLevel && StaticDb.Instance.vehicle[m_selectVehicleId].level.Value > Game.Xp2LevelId(Reseption.RcClient.Instance.Rc.Xp))
                    {
                        m_buyButton.gameObject.SetActive(false);
                        m_selectButton.gameObject.SetActive(false);
                        m_requiredLevelPanel.gameObject.SetActive(true);
                        m_requiredLevelText.text = StaticDb.Instance.vehicle[m_selectVehicleId].level.Value.ToString();
                    }
                    else
                    {
                        m_requiredLevelPanel.gameObject.SetActive(false);
                        m_selectButton.gameObject.SetActive(false);
                        m_buyButton.gameObject.SetActive(true);
                        m_buyPrice.text = StaticDb.Instance.vehicle[m_selectVehicleId].price.Value.ToString();
                        var iHard = StaticDb.Instance.vehicle[m_selectVehicleId].is_hard_price.Value;
                        // The icon matches the currency checked in TryBuySelected: hard for 1,
                        // soft for 0.
                        m_buyPriceHardIcon.gameObject.SetActive(iHard == 1);
                        m_buyPriceSoftIcon.gameObject.SetActive(iHard == 0);
                    }
                }
            }

            // Runs every frame, after any refresh, so the vehicle already in use never shows the
            // buy button, the select button or the level panel.
            if (m_root.SelectedVehicle == m_selectVehicleId)
            {
                m_buyButton.gameObject.SetActive(false);
                m_selectButton.gameObject.SetActive(false);
                m_requiredLevelPanel.gameObject.SetActive(false);
            }
        }

        #endregion
    }
}
