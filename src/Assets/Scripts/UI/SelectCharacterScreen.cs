using System;
using System.Collections;
using System.Collections.Generic;
using Core.Weapon;
using LevelObjects;
using MMO.Client.Unity;
using MMO.Client.Unity.Operations;
using MMO.Client.Unity.Reseption;
using MMO.Common;
using MMO.Common.NetData;
using MMO.Common.Operations;
using SA.Common.Pattern;
using UI.Arsenal;
using UI.Garage;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

namespace UI
{
    public class SelectCharacterScreen : MonoBehaviour
    {
        private EGarageScreenState m_eState;

        public Text m_playerName;
        public Text m_levelName;
        public Transform m_optionsDlgPref;
        public Transform m_changeNameDlg;

        public BuyCoinsDlg m_buyGoldsDlgPref;

        public UI.Social.SocialDlg m_social;
        public Transform m_header;
        public ArsenalView m_arsenal;
        public GarageView m_garage;

        public Transform m_mainPage;

        public Transform m_garagePage;
        public Transform m_castomizePage;
        public Transform m_buyWeaponsPage;

        public Transform m_tankPivot;

        public Transform m_socialDlg;
        public Transform m_rateUsDlg;
        public Transform m_customGameDlg;
        public Transform m_clansDlg;

        public ServerQuestionMessage m_serverQuestionDlg;

        public TankView CurrVehicleView
        {
            get { return m_currSelectedTankView; }
        }

        [SerializeField]
        private bool                    m_bShowOptions;
        private Transform               m_optionsDlg;

        private Utils.IAP         m_inapp;

        private TankView m_currSelectedTankView;
        private int m_iSelectedVehicleId;
        public int SelectedVehicle
        {
            get { return m_iSelectedVehicleId; }
            set { m_iSelectedVehicleId = value; }
        }

        private float m_idleAnimation;

        public void ChangePreviewTank(int iId)
        {
            if (m_currSelectedTankView != null)
                Destroy(m_currSelectedTankView.gameObject);

            m_currSelectedTankView = Factory.Instance.InstanceTankView(iId, m_tankPivot);
            m_currSelectedTankView.transform.localScale = Vector3.one;
            m_currSelectedTankView.m_animator.SetInteger("WeaponType_int", 0);
            m_currSelectedTankView.m_animator.SetLayerWeight(1, 0f);
        }

        private bool IsValid( int id )
        {
            if( id < 0 || !StaticDb.Instance.weapon.ContainsKey(id) ) {
                return false;
            }
            return true;
        }

        private int GetDefault( ESlotType type )
        {
            for( int i = 0; i < Factory.Instance.m_weapons.Length; i++ )
            {
                var weapon = Factory.Instance.m_weapons[i];
                if(weapon == null)
                    continue;

                var dbWeapon = StaticDb.Instance.weapon[i];

                int iSlotType = (int)dbWeapon.weapon_slot_type_id;
                if(iSlotType == (int)WeaponSlot.GetWeaponSlotType(type))
                    return i;
            }

             return 14;
        }

        public void OnPressBack()
        {
            m_mainPage.gameObject.SetActive(true);

            m_rateUsDlg.gameObject.SetActive(false);
            m_socialDlg.gameObject.SetActive(false);
            m_garagePage.gameObject.SetActive(false);
            m_castomizePage.gameObject.SetActive(false);
            m_buyWeaponsPage.gameObject.SetActive(false);
            m_garage.gameObject.SetActive(false);
            m_arsenal.gameObject.SetActive(false);

            m_eState = EGarageScreenState.eMAIN;

            ChangePreviewTank(m_iSelectedVehicleId);
        }

        public void OnOpenGarageAndSelectVehicle(int id)
        {
            OnOpenGarage();
            var garage = m_garagePage.GetComponent<GarageView>();
            garage.ShowVehicle(id);
        }

        public void OnOpenGarage()
        {
            m_rateUsDlg.gameObject.SetActive(false);
            m_socialDlg.gameObject.SetActive(false);
            m_mainPage.gameObject.SetActive(false);
            m_garagePage.gameObject.SetActive(true);
            m_castomizePage.gameObject.SetActive(false);
            m_eState = EGarageScreenState.eGARAGE;
        }

        public void OnOpenCastomize()
        {
            m_mainPage.gameObject.SetActive(false);
            m_garagePage.gameObject.SetActive(false);
            m_castomizePage.gameObject.SetActive(true);

            m_eState = EGarageScreenState.eCASTOMIZE;
        }

        public void OnPressOpenBuyWeapons()
        {
            m_mainPage.gameObject.SetActive(false);
            m_buyWeaponsPage.gameObject.SetActive(true);
        }

        public void OnPressOpenFb()
        {
            m_socialDlg.gameObject.SetActive(true);
        }

        public void OnOpenChangeNameDlg()
        {
            m_changeNameDlg.gameObject.SetActive(true);
        }

        public void OnCloseChangeNameDlg()
        {
            m_changeNameDlg.gameObject.SetActive(false);
        }

        public void OnShowOptionsDlg()
        {
            m_optionsDlg = Instantiate(m_optionsDlgPref);
            m_optionsDlg.SetParent(this.transform, false);
            m_bShowOptions = true;
        }

        public void OnPressShowSocialBtn()
        {
            m_social.gameObject.SetActive(!m_social.gameObject.activeInHierarchy);
        }

        public void OnPressBackSocialBtn()
        {
            m_header.gameObject.SetActive(true);
            m_social.gameObject.SetActive(false);
        }

        public void OnPressStartReady()
        {
            if(Reseption.RcClient.Instance.Rc.Group != null)
            {
                Lobby.SelectedVehicle = SelectedVehicle;
                foreach(var member in Reseption.RcClient.Instance.Rc.Group.Members)
                {
                    if (member == null)
                        continue;
                    if(member.accountId != Reseption.RcClient.Instance.Rc.AccountId)
                        continue;
                    if( member.ready )
                    {
                        Cl2Rc_GroupAction.SendRequest(Reseption.RcClient.Instance.Rc, EGroupAction.REMOVE_MEMBER_STATE_READ);
                    }
                    else
                    {
                        Cl2Rc_GroupAction.SendRequest(Reseption.RcClient.Instance.Rc, EGroupAction.ADD_MEMBER_STATE_READ);
                    }

                }
                PlayerPrefs.SetInt("selected", SelectedVehicle);
                PlayerPrefs.Save();
            }
        }

        public void OnChangeGroupState(Rc2Cl_ChangeGroupState data)
        {
            if(data.m_state == (int)EGroupStateCommand.StartBattle)
            {
                Application.LoadLevel("Lobby");
            }
        }

	    public void OnPressStartBtn()
        {
            OnPressStartDeathmatch();
        }

        public void OnPressStartDeathmatch()
        {
            Lobby.SelectedVehicle = SelectedVehicle;
            if(Reseption.RcClient.Instance.Rc.Group == null)
            {
                
                PlayerPrefs.SetInt("selected", SelectedVehicle);
                PlayerPrefs.Save();

                Application.LoadLevel("Lobby");
            }
            else
            {
                bool bIsLeader = false;

                var members = Reseption.RcClient.Instance.Rc.Group.Members;
                if(members[0].accountId == Reseption.RcClient.Instance.Rc.AccountId)
                    bIsLeader = true;

                if(bIsLeader == false) {
                    return;
                }

                int iMembersCount = 0;
                bool bIsOneMemberReady = false;
                foreach(var member in members)
                {
                    if (member == null)
                        continue;

                    if (member.ready )
                        bIsOneMemberReady = true;
                    iMembersCount++;
                }

                if(bIsOneMemberReady) {
                    Cl2Rc_GroupAction.SendRequest(Reseption.RcClient.Instance.Rc, EGroupAction.START_BATTLE);
                }
            }
        }

        public void OnPressShowAchievements()
        {
            if (!Singleton<UM_GameServiceManager>.Instance.IsConnected)
                Singleton<UM_GameServiceManager>.Instance.Connect();
            Singleton<UM_GameServiceManager>.Instance.ShowAchievementsUI();
        }

        public void OnChangePlayerName()
        {
            m_playerName.text = Core.Game.Instance.LocalizeString(MMO.Client.Unity.Reseption.Rc.Instance.UserName);
        }

        public void OnPressShowBuyGoldsDlg()
        {
            var coinsDlg = Instantiate(m_buyGoldsDlgPref);
            coinsDlg.transform.SetParent(this.transform, false);
        }

        public void OnPressOpenCustomGameDlg()
        {
            m_customGameDlg.gameObject.SetActive(true);
        }

        public void OnPressOpenClansDlg()
        {
            m_clansDlg.gameObject.SetActive(true);
        }

        public void OnPressArsenal()
        {
            m_mainPage.gameObject.SetActive(false);
            m_arsenal.gameObject.SetActive(true);
        }

        public void OnPressGarage()
        {
            m_mainPage.gameObject.SetActive(false);
            m_garage.gameObject.SetActive(true);
        }

        IEnumerator Start()
        {
            Analytics.SetUserId(Reseption.RcClient.Instance.Rc.AccountId.ToString());
            if(Utils.IAP.Instance.Inited == false) {
                Utils.IAP.Instance.Init();
            }

            Reseption.RcClient.Instance.Rc.OnChangeGroupState += OnChangeGroupState;

            if (Reseption.RcClient.Instance.Rc.Group != null)
            {
                Cl2Rc_GroupAction.SendRequest(Reseption.RcClient.Instance.Rc, EGroupAction.REMOVE_MEMBER_STATE_READ);
            }

#if UNITY_ANDROID || UNITY_IOS
            GC.Collect();
            Application.targetFrameRate = 30;

            m_iSelectedVehicleId = PlayerPrefs.GetInt("selected",MMO.Client.Unity.Reseption.Rc.Instance.SelectedVechicleId);
            ChangePreviewTank(m_iSelectedVehicleId);

            m_playerName.text = Core.Game.Instance.LocalizeString(MMO.Client.Unity.Reseption.Rc.Instance.UserName);

            Factory.Instance.Cleanup();
            GC.Collect();

            Fabric.Answers.Answers.LogLogin("guid", true);
#endif
            m_inapp = Utils.IAP.Instance;

            while (true)
            {
                if (!m_inapp.IsInitialized())
                {
                    yield return new WaitForSeconds(0.1F);
                }
                else
                {
                    m_inapp.CompliteAllPurchase();
                    break;
                }
            }


            int rateusCount = PlayerPrefs.GetInt("rateus",0);
            if(rateusCount > 6)
            {
                m_rateUsDlg.gameObject.SetActive(true);
                rateusCount = -100;
            }

            rateusCount++;
            PlayerPrefs.SetInt("rateus",rateusCount);
            PlayerPrefs.Save();

            if(Reseption.RcClient.Instance.Rc.Tasks != null)
            {
                if(Reseption.RcClient.Instance.Rc.Tasks.Count > 0)
                {
                    var task = Reseption.RcClient.Instance.Rc.Tasks[0];
                    Reseption.RcClient.Instance.Rc.Tasks.Remove(task);
                    OnServerQuestionTask(task);
                }
            }
            Reseption.RcClient.Instance.Rc.OnServerQuestionTask += OnServerQuestionTask;
        }

        private void OnServerQuestionTask(Rc2Cl_QuestionTask task)
        {
            m_serverQuestionDlg.Show(task.m_text,task.m_guid);
        }

        void OnDestroy()
        {
            Reseption.RcClient.Instance.Rc.OnChangeGroupState -= OnChangeGroupState;
            Reseption.RcClient.Instance.Rc.OnServerQuestionTask -= OnServerQuestionTask;
        }
        void Update()
        {
            if (Reseption.RcClient.Instance.Rc.ConnectState == ERcConnectState.Disconnected)
            {
                Application.LoadLevel("Start");
            }

            if(m_bShowOptions && m_optionsDlg == null)
            {
                m_bShowOptions = false;
            }

            if (m_currSelectedTankView == null)
            {
                return;
            }

            m_idleAnimation += Time.deltaTime;
            if(m_idleAnimation > 5.0f)
            {
                m_idleAnimation = -1.0f;

                m_currSelectedTankView.m_animator.SetInteger("Idle_Anim", UnityEngine.Random.Range(0,5));
            }
            else if( m_idleAnimation < 0 && m_idleAnimation > -0.5f)
            {
                m_currSelectedTankView.m_animator.SetInteger("Idle_Anim", 0);
            }
        }
    }

    public enum EGarageScreenState
    {
        eMAIN,
        eGARAGE,
        eARSENAL,
        eCASTOMIZE,
    }
}
