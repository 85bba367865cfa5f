/*
 * Shows the client's gold or money balance on this object's Text and checks it every frame. On a
 * change it updates the label, plays a sound and shows a fading signed delta.
 */
#region

using System.Collections;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace UI
{
    public class GoldView : MonoBehaviour
    {
        /// <summary>
        /// True shows Money, false shows Golds.
        /// </summary>
        public bool m_bIsMoney;
        public Text m_addAnim;

        public AudioSource m_audio;

        /// <summary>
        /// Last balance seen; the difference from it is the delta that gets animated.
        /// </summary>
        private int m_oldCount;


        #region Methods

        private void Start()
        {
            // Seeding this here keeps the starting balance from triggering an animation in the
            // first Update.
            m_oldCount = GetVal();

            if (!m_bIsMoney)
                GetComponent<Text>().text = Reseption.RcClient.Instance.Rc.Golds.ToString();
            else
                GetComponent<Text>().text = Reseption.RcClient.Instance.Rc.Money.ToString();

            if (m_addAnim != null)
                m_addAnim.gameObject.SetActive(false);
        }

        private int GetVal()
        {
            if (!m_bIsMoney)
                return Reseption.RcClient.Instance.Rc.Golds;
            else
                return Reseption.RcClient.Instance.Rc.Money;
        }

        private void Update()
        {
            if (GetVal() != m_oldCount)
            {
                // Example: old 100, now 130 gives iAdd 30, shown as "+30" in green.
                int iAdd = GetVal() - m_oldCount;
                m_oldCount = GetVal();

                GetComponent<Text>().text = GetVal().ToString();

                if (m_addAnim != null)
                {
                    // Restarts the fade so rapid changes show only the latest delta.
                    StopAllCoroutines();
                    m_addAnim.gameObject.SetActive(true);
                    StartCoroutine(AnimCoins(iAdd));
                }

                if (m_audio != null)
                    m_audio.Play();
            }
        }

        private IEnumerator AnimCoins(int diff)
        {
            if (diff > 0)
                m_addAnim.color = Color.green;
            else
                m_addAnim.color = Color.red;

            Color startColor = m_addAnim.color;

            // Negative numbers already carry their own minus sign.
            m_addAnim.text = (diff > 0 ? "+" : string.Empty) + diff.ToString();

            float fAnimTime = 1.0f;
            while (true)
            {
                yield return null;
                fAnimTime -= Time.deltaTime;
                // Alpha tracks the remaining time, fading from 1 to 0 over about one second.
                m_addAnim.color = new Color(startColor.r, startColor.g, startColor.b, fAnimTime);
                if (fAnimTime < 0)
                    break;
            }

            m_addAnim.gameObject.SetActive(false);
        }

        #endregion

    }
}
