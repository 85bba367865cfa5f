/*
 * Coin-purchase dialog: buy buttons pass a product id to the IAP singleton, and closing destroys
 * the dialog.
 */
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Диалог покупки золота.
    /// </summary>
    public class BuyCoinsDlg : MonoBehaviour
    {
        public void OnPressBuy(string strProduct)
        {
            Utils.IAP.Instance.TryBuy(strProduct);
        }

        public void OnPressClose()
        {
            Destroy(gameObject);
        }
    }
}
