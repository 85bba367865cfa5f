/*
 * Shows a question pushed by the server and sends the player's yes or no answer back, tagged with
 * that question's guid. After answering, it takes the next pending question from the head of the
 * client's shared Tasks list, removes it from the list and shows it in the same dialog. Queued
 * questions are therefore answered one after another, and the dialog hides once the list is empty
 * or null.
 */
using UnityEngine;
using System.Collections.Generic;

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
    public class ServerQuestionMessage : MonoBehaviour
    {

        public Text m_message;

        /// <summary>
        /// Guid of the question on screen. Each Show overwrites it, so the answer has to be sent
        /// before the next task is shown.
        /// </summary>
        private string m_guid;

        public void Show(string text, string guid)
        {
            m_message.text = text;
            m_guid = guid;
            this.gameObject.SetActive(true);
        }

        public void OnPressOk()
        {
            Cl2Rc_ServerQuestionResult.SendRequest(Reseption.RcClient.Instance.Rc,m_guid,true);
            if(Reseption.RcClient.Instance.Rc.Tasks != null)
            {
                if(Reseption.RcClient.Instance.Rc.Tasks.Count > 0)
                {
                    var task = Reseption.RcClient.Instance.Rc.Tasks[0];
                    Reseption.RcClient.Instance.Rc.Tasks.Remove(task);
                    this.Show(task.m_text, task.m_guid);
                }
                else
                {
                    this.gameObject.SetActive(false);
                }
            }
            else
            {
                this.gameObject.SetActive(false);
            }
        }

        public void OnPressCancel()
        {
            // Same flow as OnPressOk, but with a negative answer.
            Cl2Rc_ServerQuestionResult.SendRequest(Reseption.RcClient.Instance.Rc,m_guid,false);


            if(Reseption.RcClient.Instance.Rc.Tasks != null)
            {
                if(Reseption.RcClient.Instance.Rc.Tasks.Count > 0)
                {
                    var task = Reseption.RcClient.Instance.Rc.Tasks[0];
                    Reseption.RcClient.Instance.Rc.Tasks.Remove(task);
                    this.Show(task.m_text, task.m_guid);
                }
                else
                {
                    this.gameObject.SetActive(false);
                }
            }
            else
            {
                this.gameObject.SetActive(false);
            }
        }
    }
}
