/*
 * Shows the leaderboard, with five top rows and three rows around the player's own rank, all read
 * from the client's shared Top5Info. Start hides the content and subscribes UpdateStats to the
 * data-updated event, and OnDestroy unsubscribes it. OnEnable asks the server for data when none
 * is cached or the cached data is stale. UpdateStats redraws every row and then fades the content
 * in.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Core.Weapon;
using LevelObjects;
using MMO.Client.Unity;
using MMO.Client.Unity.Reseption;
using MMO.Common;
using MMO.Common.NetData;
using MMO.Common.Operations;
using Utils;
using SA.Common.Pattern;
using UnityEngine.Advertisements;
using UI.Social;
using UnityEngine.UI;
using Core;
using UI;


namespace UI
{
    public class TopPlayerView : MonoBehaviour
    {
        public CanvasGroup m_content;
        public TopPlayerViewItem[] m_itemsTop5;
        public TopPlayerViewItem[] m_itemsMyPos;

        void Start()
        {
            m_content.alpha = 0.0f;
            Reseption.RcClient.Instance.Rc.Top5Info.onUpdateData += UpdateStats;
        }

        void OnDestroy()
        {
            Reseption.RcClient.Instance.Rc.Top5Info.onUpdateData -= UpdateStats;
        }

        void OnEnable()
        {
            // With no data yet, nothing is drawn here; the rows are filled when UpdateStats runs
            // from the update event.
            if(Reseption.RcClient.Instance.Rc.Top5Info.Inited == false)
            {
                Reseption.RcClient.Instance.Rc.Top5Info.TryUpdateData(Reseption.RcClient.Instance.Rc);
            }
            else
            {
                var timeDiff = Time.time - Reseption.RcClient.Instance.Rc.Top5Info.DataTime;

                // Data older than 180 seconds is re-requested, but the cached values are still
                // drawn at once.
                if(timeDiff > 60*3)
                {
                    Reseption.RcClient.Instance.Rc.Top5Info.TryUpdateData(Reseption.RcClient.Instance.Rc);
                }
                UpdateStats();
            }
        }

        private void UpdateStats()
        {
            if(Reseption.RcClient.Instance.Rc.Top5Info.Inited == false)
            {
                return;
            }

            // Every row is reset to dashes first, so that slots with no data, or with data left
            // from an earlier update, show a placeholder.
            foreach(var itemMyPos in m_itemsMyPos)
            {
                itemMyPos.m_name.text = "-";
                itemMyPos.m_position.text = "-";
                itemMyPos.m_xp.text = "-";
            }

            foreach(var itemTop5 in m_itemsTop5)
            {
                itemTop5.m_name.text = "-";
                itemTop5.m_position.text = "-";
                itemTop5.m_xp.text = "-";
            }

            // An xp of zero marks an empty entry. m_itemsMyPos needs at least three rows: index 0
            // for RelativeTop, 1 for MyPos and 2 for RelativeBottom. MyPos is written whenever
            // this block runs, even if only RelativeTop has xp.
            if(Reseption.RcClient.Instance.Rc.Top5Info.RelativeTop.xp > 0 || Reseption.RcClient.Instance.Rc.Top5Info.MyPos.xp > 0) {
                if(Reseption.RcClient.Instance.Rc.Top5Info.RelativeTop.xp > 0)
                {
                    m_itemsMyPos[0].m_position.text = Reseption.RcClient.Instance.Rc.Top5Info.RelativeTop.pos.ToString();
                    m_itemsMyPos[0].m_name.text = Core.Game.Instance.LocalizeString(Reseption.RcClient.Instance.Rc.Top5Info.RelativeTop.name);
                    m_itemsMyPos[0].m_xp.text = Reseption.RcClient.Instance.Rc.Top5Info.RelativeTop.xp.ToString();
                }
                m_itemsMyPos[1].m_position.text = Reseption.RcClient.Instance.Rc.Top5Info.MyPos.pos.ToString();
                m_itemsMyPos[1].m_name.text = Core.Game.Instance.LocalizeString(Reseption.RcClient.Instance.Rc.Top5Info.MyPos.name);
                m_itemsMyPos[1].m_xp.text = Reseption.RcClient.Instance.Rc.Top5Info.MyPos.xp.ToString();

                if(Reseption.RcClient.Instance.Rc.Top5Info.RelativeBottom.xp > 0)
                {
                    m_itemsMyPos[2].m_position.text = Reseption.RcClient.Instance.Rc.Top5Info.RelativeBottom.pos.ToString();
                    m_itemsMyPos[2].m_name.text = Core.Game.Instance.LocalizeString(Reseption.RcClient.Instance.Rc.Top5Info.RelativeBottom.name);
                    m_itemsMyPos[2].m_xp.text = Reseption.RcClient.Instance.Rc.Top5Info.RelativeBottom.xp.ToString();
                }
                
            }

            // Rows map one-to-one by index, so m_itemsTop5 must be at least as long as Top5; null
            // or zero-xp entries keep their dashes.
            for(int i = 0; i < Reseption.RcClient.Instance.Rc.Top5Info.Top5.Length; i++)
            {
                if(Reseption.RcClient.Instance.Rc.Top5Info.Top5[i] != null && Reseption.RcClient.Instance.Rc.Top5Info.Top5[i].xp > 0)
                {
                    m_itemsTop5[i].m_name.text = Core.Game.Instance.LocalizeString(Reseption.RcClient.Instance.Rc.Top5Info.Top5[i].name);
                    m_itemsTop5[i].m_position.text = Reseption.RcClient.Instance.Rc.Top5Info.Top5[i].pos.ToString();
                    m_itemsTop5[i].m_xp.text = Reseption.RcClient.Instance.Rc.Top5Info.Top5[i].xp.ToString();
                }
            }

            // A coroutine cannot start on an inactive object, so in that case the content is made
            // fully visible at once.
            if (gameObject.activeInHierarchy)
                StartCoroutine(AnimateShow());
            else
                m_content.alpha = 1f;
        }

        private IEnumerator AnimateShow()
        {
            // The fade starts from the current alpha, not from zero, and adds 0.02 every 0.02
            // seconds. From 0 it takes about 51 steps, roughly one second, and stops once the
            // value passes 1.
            var alpha = m_content.alpha;

            while (true)
            {
                yield return new WaitForSeconds(0.02f);
                alpha += 0.02f;
                m_content.alpha = alpha;
                if (alpha > 1.0f)
                {
                    break;
                }
            }
        }
    }
}
