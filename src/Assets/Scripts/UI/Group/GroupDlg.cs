/*
 * Shows the player's group as a row of slots that fades in while a group exists. On enable it
 * starts hidden, subscribes to group-state changes, fills the slots from Rc.Group, and fades in if
 * a group is present; on disable it unsubscribes. A create command starts the fade, a delete
 * command stops it and hides the panel, and every command then refreshes the slots.
 */
#region

using System.Collections;
using MMO.Client.Unity;
using MMO.Client.Unity.Operations;
using MMO.Common;
using MMO.Common.NetData;
using MMO.Common.Operations;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace UI.Group
{
    public class GroupDlg : MonoBehaviour
    {
        public GroupSlot[] m_arSlots;
        public CanvasGroup m_canvasGroup;

        #region Event Handling

        private void OnEnable()
        {
            m_canvasGroup.interactable = false;
            m_canvasGroup.alpha = 0;
            // Paired with the removal in OnDisable, so a disabled dialog receives no updates.
            Reseption.RcClient.Instance.Rc.OnChangeGroupState += OnChangeGroupState;
            RebuildGroupView();
            var group = Reseption.RcClient.Instance.Rc.Group;
            if (group != null)
            {
                StartCoroutine(AnimateShow());
            }
        }

        private void OnDisable()
        {
            Reseption.RcClient.Instance.Rc.OnChangeGroupState -= OnChangeGroupState;
        }

        public void OnPressExitGroup()
        {
            Cl2Rc_GroupAction.SendRequest(Reseption.RcClient.Instance.Rc, EGroupAction.ActionExit);
        }

        #endregion

        #region Methods

        private void OnChangeGroupState(Rc2Cl_ChangeGroupState state)
        {
            // Commands other than create and delete only refresh the slots.
            switch ((EGroupStateCommand)state.m_state)
            {
                case EGroupStateCommand.CreateGroup:
                    CreateGroup(state);
                    break;
                case EGroupStateCommand.DeleteGroup:
                    DeleteGroup(state);
                    break;
            }

            RebuildGroupView();
        }

        void CreateGroup(Rc2Cl_ChangeGroupState state)
        {
            StartCoroutine(AnimateShow());
        }

        void DeleteGroup(Rc2Cl_ChangeGroupState state)
        {
            // Stops a fade still in progress so it cannot raise alpha again after the panel is
            // hidden.
            StopAllCoroutines();
            m_canvasGroup.interactable = false;
            m_canvasGroup.alpha = 0f;
        }

        private void RebuildGroupView()
        {
            var group = Reseption.RcClient.Instance.Rc.Group;
            // With no group, the slots keep their previous contents and are only hidden.
            if (group == null)
            {
                m_canvasGroup.interactable = false;
                m_canvasGroup.alpha = 0f;
            }
            else
            {
                // Slot a mirrors member a, so m_arSlots must be at least as long as Members; a
                // null member shows as a free slot.
                for (int a = 0; a < group.Members.Length; a++)
                {
                    if (group.Members[a] == null)
                    {
                        m_arSlots[a].SetFree();
                    }
                    else
                    {
                        m_arSlots[a].SetFull(group.Members[a].name, group.Members[a].accountId, group.Members[a].ready);
                    }
                }
            }
        }

        private IEnumerator AnimateShow()
        {
            while (true)
            {
                // Adds 0.05 alpha every 0.05 s, so a fade from 0 takes about 20 steps, roughly one
                // second; the final value is then snapped to exactly 1.
                yield return new WaitForSeconds(0.05f);
                m_canvasGroup.alpha += 0.05f;
                if (m_canvasGroup.alpha >= 0.99f)
                    break;
            }
            m_canvasGroup.interactable = true;
            m_canvasGroup.alpha = 1f;
        }

        #endregion
    }
}
