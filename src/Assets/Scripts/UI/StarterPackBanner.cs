/*
 * Shows a time-limited in-app purchase offer whose visibility depends on AccountCreateSecondsTime
 * plus the seconds elapsed since LoginTime. A starter pack is visible while that total is under
 * one day and any other pack type between one and three days. Outside its window, or for a starter
 * pack when the client's items include vehicle 1, the banner stays transparent and ignores input.
 * A successful purchase selects the bought vehicle on the root screen.
 */
using System.Collections;
using System.Collections.Generic;
using MMO.Client.Unity.Operations;
using MMO.Common;
using MMO.Client.Unity.Reseption;
using MMO.Common.Operations;
using UnityEngine;
using UnityEngine.UI;
using MMO.Common.NetData;

namespace UI
{
    /// <summary>
    /// Баннер Стартового пакета
    /// </summary>
    public class StarterPackBanner : MonoBehaviour
    {
        public SelectCharacterScreen m_root;

        public Text m_price;
        public Text m_time;
        public CanvasGroup m_canvasGroup;
        public ESalePackType m_packType;
        /// <summary>
        /// Read from the IAP singleton when the component is created; OnEnable replaces it
        /// according to m_packType.
        /// </summary>
        private string m_productName = Utils.IAP.Instance.STARTER_PACK;
        private Utils.IAP m_inapp;
        /// <summary>
        /// Время в секундах
        /// </summary>
        private static int s_promoTime = 60 * 60 * 24;

        public void OnPressBuy()
        {
            m_inapp.onOperationComplete += OnCompeteBuy;
            m_inapp.TryBuy(m_productName);
        }

        private void OnCompeteBuy(IOperationHandler handler)
        {
            // Only a gold-purchase handler with a successful response counts; any other operation
            // arriving through onOperationComplete is ignored.
            var op = handler as global::MMO.Client.Unity.Operations.Cl2Sv_BuyGolds.Handler;

            if (op != null && op.Response.m_bSuccess)
            {
                m_root.SelectedVehicle = op.Response.m_iVehicleId;
                m_root.ChangePreviewTank(m_root.SelectedVehicle);

                m_canvasGroup.alpha = 0.0f;
            }
        }

        void OnEnable()
        {
            // The banner starts hidden and non-interactive, and becomes visible only when one of
            // the window checks below passes.
            m_canvasGroup.alpha = 0.0f;
            m_canvasGroup.blocksRaycasts = false;
            m_canvasGroup.interactable = false;

            foreach (var elem in Reseption.RcClient.Instance.Rc.Items)
            {
                // Owning vehicle 1 suppresses the starter offer entirely, because the method
                // returns before the price is fetched and before the countdown coroutine starts.
                if (m_packType == ESalePackType.STARTER && elem.vehicle_id == 1)
                {
                    return;
                }
            }

            if (m_packType == ESalePackType.STARTER)
            {
                m_productName = Utils.IAP.Instance.STARTER_PACK;
            }
            else
            {
                m_productName = Utils.IAP.Instance.FREEDOM_PACK;
            }

            m_inapp = Utils.IAP.Instance;

            if (m_inapp.Inited)
            {
                m_price.text = m_inapp.GetPrice(m_productName);
            }
            else
            {
                // If the store is not initialised yet, the price is filled in later from the init
                // callback, and only when initialisation succeeded.
                m_inapp.onInitComplite += (sucess) =>
                {
                    if (sucess)
                    {
                        m_price.text = m_inapp.GetPrice(m_productName);
                    }
                };
            }

            if (m_packType == ESalePackType.STARTER)
            {
                // The window is s_promoTime, 86400 seconds. Example: with AccountCreateSecondsTime
                // 80000 and 1000 seconds since login, the total is 81000, which is below 86400, so
                // the starter banner is shown.
                int timeDiff = (int) (Time.time - Reseption.RcClient.Instance.Rc.LoginTime);

                if (s_promoTime > Reseption.RcClient.Instance.Rc.AccountCreateSecondsTime + timeDiff)
                {
                    m_canvasGroup.alpha = 1.0f;
                    m_canvasGroup.blocksRaycasts = true;
                    m_canvasGroup.interactable = true;
                }
            }
            else
            {
                int timeDiff = (int) (Time.time - Reseption.RcClient.Instance.Rc.LoginTime);

                // Both bounds are strict, so the pack shows only for totals from 86401 to 259199
                // seconds.
                if (s_promoTime < Reseption.RcClient.Instance.Rc.AccountCreateSecondsTime + timeDiff
                    && s_promoTime*3 >
                    Reseption.RcClient.Instance.Rc.AccountCreateSecondsTime + timeDiff)
                {
                    m_canvasGroup.alpha = 1.0f;
                    m_canvasGroup.blocksRaycasts = true;
                    m_canvasGroup.interactable = true;
                }
            }
            StartCoroutine(AnimateTimer());
        }

        private IEnumerator AnimateTimer()
        {
            // Runs once per second until the pack's window has passed, then hides the banner and
            // ends. The countdown text is updated even while the banner is transparent.
            while (true)
            {
                int timeDiff = (int) (Time.time - Reseption.RcClient.Instance.Rc.LoginTime);

                if (m_packType == ESalePackType.STARTER)
                {
                    if (s_promoTime < Reseption.RcClient.Instance.Rc.AccountCreateSecondsTime + timeDiff)
                    {
                        this.m_canvasGroup.alpha = 0.0f;
                        this.m_canvasGroup.blocksRaycasts = false;
                        this.m_canvasGroup.interactable = false;
                        break;
                    }

                    // Shows the seconds left in the window; for example, 86400 - 81000 = 5400,
                    // which is shown as 1:30:00.
                    m_time.text = Time2Str(
                        s_promoTime - (Reseption.RcClient.Instance.Rc.AccountCreateSecondsTime +
                                       timeDiff));
                }
                else
                {
                    if (s_promoTime*3 <
                        Reseption.RcClient.Instance.Rc.AccountCreateSecondsTime + timeDiff)
                    {
                        this.m_canvasGroup.alpha = 0.0f;
                        this.m_canvasGroup.blocksRaycasts = false;
                        this.m_canvasGroup.interactable = false;
                        break;
                    }
                    m_time.text = Time2Str(
                        s_promoTime*3 - (Reseption.RcClient.Instance.Rc.AccountCreateSecondsTime +
                                         timeDiff));
                }

                yield return new WaitForSeconds(1.0f);
            }
        }

        /// <summary>
        /// Formats seconds as H:MM:SS, or M:SS when under an hour: 3725 gives 1:02:05, 65 gives
        /// 1:05 and 5 gives 0:05. Minutes are padded only when hours are present.
        /// </summary>
        public string Time2Str(int iTime)
        {
            int iSec = 0;
            int iMin = 0;
            int iHour = 0;

            int iDiff = iTime;
            //hours
            if (iDiff >= 3600)
            {
                iHour = iDiff / 3600;
                iDiff = iDiff % 3600;
            }
            //min
            if (iDiff >= 60)
            {
                iMin = iDiff / 60;
                iDiff = iDiff%60;
            }

            iSec = iDiff;

            string sRet = string.Empty;

            if (iHour > 0)
            {
                sRet = iHour + ":";
            }
            if (iMin < 10 && iHour > 0)
            {
                sRet += "0" + iMin + ":";
            }
            else
            {
                sRet += iMin + ":";
            }
            if (iSec < 10 && (iMin > 0 || iHour > 0))
            {
                sRet += "0" + iSec;
            }
            else if (iSec < 10)
            {
                sRet += "0" + iSec;
            }
            else
            {
                sRet += iSec;
            }

            return sRet;
        }

    }
}
