/*
 * Wraps the app store. Init builds a product-to-price map from the static database and initialises
 * the store, and TryBuy starts a purchase. A paid purchase's receipt goes to the reception server
 * through Cl2Sv_BuyGolds. Only a Success reply makes the store confirm the receipt and writes a
 * local vip flag to PlayerPrefs. onOperationComplete fires for each finished attempt, with null
 * when payment did not go through.
 */
using System;
using System.Collections.Generic;
using AppStore;
using MMO.Client.Unity.Operations;
using MMO.Common;
using UnityEngine;

namespace Utils
{
    /// <summary>
    /// Покупки в магазине приложений; оплаченную покупку подтверждает сервер приёма (Cl2Sv_BuyGolds).
    /// </summary>
    public class IAP
    {
        static IAP s_instance;

        public string STARTER_PACK = "starter_pack";
        public string FREEDOM_PACK = "freedom_pack";

        public static IAP Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new IAP();
                return s_instance;
            }
        }

        public bool Inited { get; private set; }

        public event Action<bool> onInitComplite;
        public event Action<IOperationHandler> onOperationComplete;

        public void Init()
        {
            var prices = new Dictionary<string, string>();
            foreach (var product in StaticDb.Instance.products)
                prices[product.Key] = product.Value.price;

            // Inited stays false until the store reports back. A failed initialisation leaves it
            // false and still raises onInitComplite with false.
            Store.Initialize(prices, bSuccess =>
            {
                Inited = bSuccess;
                if (onInitComplite != null)
                    onInitComplite(bSuccess);
            });
        }

        public bool IsInitialized()
        {
            return Inited;
        }

        public string GetPrice(string strProduct)
        {
            return Store.GetPrice(strProduct);
        }

        public void TryBuy(string strProduct)
        {
            Store.Purchase(strProduct, (bPaid, strReceipt) =>
            {
                if (bPaid)
                    Confirm(strProduct, strReceipt);
                else if (onOperationComplete != null)
                    onOperationComplete(null);
            });
        }

        /// <summary>
        /// Подтверждает на сервере оплаченные, но не выданные покупки.
        /// </summary>
        public void CompliteAllPurchase()
        {
            // Each pending entry is keyed by product id, with its receipt as value, and goes
            // through the same server confirmation as a fresh purchase.
            foreach (var purchase in Store.PendingPurchases.ToArray())
                Confirm(purchase.Key, purchase.Value);
        }

        void Confirm(string strProduct, string strReceipt)
        {
            Cl2Sv_BuyGolds.SendRequest(Reseption.RcClient.Instance.Rc, strProduct, strReceipt, (handler, ret) =>
            {
                if (ret == EOpRet.Success)
                {
                    Store.Confirm(strReceipt);
                    // The flag is only ever set to 1 here, and IsVipUser reads it with a default
                    // of 0, so a device with no confirmed purchase counts as non-vip.
                    PlayerPrefs.SetInt("vip", 1);
                    PlayerPrefs.Save();
                }
                if (onOperationComplete != null)
                    onOperationComplete(handler);
            });
        }

        public static bool IsVipUser()
        {
            return PlayerPrefs.GetInt("vip", 0) == 1;
        }
    }
}
