/*
 * Client view of the local player's vehicle, driven by an attached AvatarItem. Attaching
 * subscribes to the item's events and tells the game rules a player was created. Property changes
 * then replace the tank model, set MoveSpeed and DamageMult, and refresh HpProgress. ChangeView
 * builds the TankView, rebuilds weapon controllers on its slots, reapplies the current state,
 * initialises PlayerMovement and adds a Camera3d. Each frame, Update merges keyboard and on-screen
 * joystick input into movement requests, animation flags and the active weapon's aiming and
 * firing. State changes switch visibility, colliders and weapons between spawning, dead and live.
 */
using UnityEngine;
using System.Collections.Generic;

using MMO.Common;
using MMO.Common.NetData;
using MMO.Client.Unity;
using MMO.Client.Unity.Items;
using MMO.Client.Unity.Operations;
using StaticData;

using Core;
using Core.Weapon;
using Scripts.Core;
using Utils.Joystick;

using Build3D;

namespace LevelObjects
{
    public class Player : ItemView
    {

        public LayerMask m_cameraCullMode;

        private AnimController m_animController = new AnimController();

        /// <summary>
        /// Indexed by slot number, which doubles as the ESlotType value passed to GetWeaponSlot.
        /// Item_ChangeWepon loops over the item's weapon list, so that list must not be longer than
        /// 8.
        /// </summary>
        private WeaponController[] m_weaponControllers = new WeaponController[8];

        private PlayerMovement m_movement = new PlayerMovement();

        private Vector3 m_viewOffset;

        private Vector3 m_vOldRequestView;
        private Vector3 m_vCannonStartLocalPos;


        public override IMovementController MovementCtrl
        {
            get 
            {
                return m_movement; 
            }
        }

        public List<Weapon> ActivePickUpBonuses
        {
            get;
            set;
        }

        public WeaponController ActiveWeapon
        {
            get;
            set;
        }

        /// <summary>
        /// Static, so it is shared by every Player; ChangeView sets it to the first entry of
        /// Camera.allCameras.
        /// </summary>
        public static Camera ActiveCamera
        {
            get;
            set;
        }

        public float HpProgress
        {
            get;
            private set;
        }

        public override WeaponController[] WeaponControllers
        {
            get
            {
                return m_weaponControllers;
            }
        }

        public EItemStates State
        {
            get
            {
                return Item.State;
            }
        }

        public WeaponController[] Weapons
        {
            get { return m_weaponControllers; }
        }

        protected override void OnStart()
        {
            // Created here, so OnEnterToPickUpArea and OnExitFromPickUpArea must not run before
            // Start.
            ActivePickUpBonuses = new List<Weapon>();

            m_animController.Init(this);
            base.OnStart();
        }

		protected override void OnAttachItem()
		{

		    Item.Moved += Item_Moved;
		    Item.StateChanged += Item_StateChanged;
		    Item.Teleported += Item_Teleported;
		    Item.PropertyChanged += Item_PropertyChanged;
		    Item.SetProperty += Item_SetProperty;
		    Item.OnShowEmoji += Item_OnShowEmoji;
		    Item.onItemSynchPos += Item_OnItemSynchPos;

		    // The item must be an AvatarItem; otherwise the as cast yields null.
		    var avatarItem = this.Item as AvatarItem;
		    avatarItem.onChangeWeapon += Item_ChangeWepon;

		    Core.Game.Instance.Rules.OnCreatePlayer(this);
		}

	    private void Item_OnItemSynchPos(ItemSynchPos synchPos)
	    {
	        
	    }

		protected override void OnDetachItem()
		{
		    // The base AttachTo calls this before replacing Item, so every handler is removed from
		    // the item it was added to.
		    Item.Moved -= Item_Moved;
		    Item.StateChanged -= Item_StateChanged;
		    Item.Teleported -= Item_Teleported;
		    Item.PropertyChanged -= Item_PropertyChanged;
		    Item.SetProperty -= Item_SetProperty;
		    Item.OnShowEmoji -= Item_OnShowEmoji;
		    Item.onItemSynchPos -= Item_OnItemSynchPos;

		    var avatarItem = this.Item as AvatarItem;
		    avatarItem.onChangeWeapon -= Item_ChangeWepon;
		}

        void Item_OnShowEmoji(string emoji)
        {
        }

        /// <summary>
        /// Values arrive boxed as int. vehicleId swaps the model and maps the vehicle's speed from
        /// 0–100 to 1–8, truncated to int: speed 50 gives 1 + 7 × 0.5 = 4.5, which becomes 4.
        /// move_speed and damage_mult are read back from Item.Property rather than the value
        /// argument, and damage_mult is a percentage, so 150 becomes 1.5.
        /// </summary>
        void Item_PropertyChanged(Item item, string name, object value)
        {
            if (name == "vehicleId")
            {
                System.Nullable<int> iId = value as System.Nullable<int>;
                ChangeView(iId.Value);

                StaticData.vehicle vehicle = StaticDb.Instance.vehicle[iId.Value];

                MoveSpeed = (int)Lerp(1.0f, 8.0f, vehicle.speed.Value / 100.0f);
            }
            else if (name == "team")
            {
                System.Nullable<int> iTeam = value as System.Nullable<int>;

                if (iTeam != null)
                {
                    OnChangeTeam(iTeam.Value);
                }
                else
                {
                    Debug.LogError("Invalid type");
                }
            }
            else if (name == "hp")
            {
                UpdateHpView();
            }
            else if (name == "move_speed")
            {
                System.Nullable<int> iMoveSpeed = Item.Property["move_speed"] as System.Nullable<int>;

                MoveSpeed = iMoveSpeed.Value;
            }
            else if (name == "damage_mult")
            {
                System.Nullable<int> iDamageMult= Item.Property["damage_mult"] as System.Nullable<int>;

                DamageMult = iDamageMult.Value / 100.0f;
            }
        }

        static float Lerp(float fMin, float fMax, float fProgress)
        {
            return fMin + (fMax - fMin) * fProgress;
        }

        /// <summary>
        /// Applies a full property snapshot with the same conversions as Item_PropertyChanged, and
        /// team is routed through it. vehicleId is handled before move_speed, so a move_speed in
        /// the same snapshot overrides the vehicle-derived speed. HP is always refreshed;
        /// UpdateHpView returns early if its keys are missing.
        /// </summary>
        void Item_SetProperty(Item item)
        {
            if (item.Property.ContainsKey("vehicleId"))
            {
                System.Nullable<int> iId = Item.Property["vehicleId"] as System.Nullable<int>;
                ChangeView(iId.Value);


                StaticData.vehicle vehicle = StaticDb.Instance.vehicle[iId.Value];

                MoveSpeed = (int)Lerp(1.0f, 8.0f, vehicle.speed.Value / 100.0f);
            }

            if (item.Property.ContainsKey("team"))
            {
                Item_PropertyChanged(item, "team", item.Property["team"]);
            }
            if (item.Property.ContainsKey("move_speed"))
            {
                System.Nullable<int> iMoveSpeed = Item.Property["move_speed"] as System.Nullable<int>;

                MoveSpeed = iMoveSpeed.Value;
            }
            if (item.Property.ContainsKey("damage_mult"))
            {
                System.Nullable<int> iDamageMult = Item.Property["damage_mult"] as System.Nullable<int>;

                DamageMult = iDamageMult.Value / 100.0f;
            }

            UpdateHpView();
        }

		private void ChangeView(int iId)
		{
			// Weapon controllers are parented to the old view's slots. They are destroyed and
			// every entry is nulled, so Item_ChangeWepon recreates each one on the new view.
			if(m_view != null)
			{
				Destroy(m_view.gameObject);

                for (int i = 0; i < m_weaponControllers.Length; ++i)
                {
                    if (m_weaponControllers[i] != null)
                    {
                        Destroy(m_weaponControllers[i].gameObject);
                    }
                    m_weaponControllers[i] = null;
                }
			}



			m_view = Factory.Instance.InstanceTankView(iId, transform);
			m_view.gameObject.layer = 15;

			
			m_viewOffset = m_view.transform.localPosition;

			
			Item_ChangeWepon();
			// Passing the current state as both old and new reapplies visibility and colliders to
			// the fresh view. The Dead-to-Spawning weapon teardown cannot trigger this way.
			Item_StateChanged(State, State);
			
			m_movement.Init(this, GetComponent<CharacterController>());

			ActiveCamera = Camera.allCameras[0];
		    // Camera3d is added only once, so repeated vehicle changes keep the existing camera
		    // controller.
		    if (gameObject.GetComponent<Camera3d>() == null)
		    {
		        Camera3d camera3d = gameObject.AddComponent<Camera3d>();
                camera3d.Player = this;
		    }
		}

		private void Item_Teleported(Item item)
		{
			transform.position = item.Position;
			transform.rotation = Quaternion.Euler(new Vector3(0.0f, item.Rotation, 0.0f));
		}

		/// <summary>
		/// Remembers the active weapon's id, clears ActiveWeapon, then syncs every slot with the
		/// item's weapon list. A filled item slot with no controller gets a new instance of
		/// Factory's prefab for that weapon id, and an emptied slot loses its controller. An
		/// existing controller whose item slot is still filled is always destroyed and rebuilt. The
		/// rebuilt controller whose id matches the saved one is re-equipped; otherwise the AUTO1
		/// slot is used, and SetActiveWeapon ignores it if empty. The item must be a MyItem.
		/// </summary>
		private void Item_ChangeWepon()
		{
			if(View == null)
			{
				return;
			}

            int iSaveWeaponId = -1;

            if (ActiveWeapon != null)
            {
                iSaveWeaponId = ActiveWeapon.Id;
            }

            ActiveWeapon = null;

			MyItem myItem = Item as MyItem;
			for(int i = 0; i < myItem.Weapons.Length; ++i)
			{
				if(m_weaponControllers[i] == null && myItem.Weapons[i] != null)
				{
					m_weaponControllers[i] = Instantiate<WeaponController>(Factory.Instance.m_weapons[myItem.Weapons[i].Id]);
					m_weaponControllers[i].Init(myItem.Weapons[i], View.GetWeaponSlot(i));
					m_weaponControllers[i].transform.parent = View.GetWeaponSlot(i).transform;
					m_weaponControllers[i].transform.localPosition = Vector3.zero;
					m_weaponControllers[i].transform.localRotation = Quaternion.identity;

                    if (iSaveWeaponId >= 0 && m_weaponControllers[i].Id == iSaveWeaponId)
                    {
                        SetActiveWeapon(m_weaponControllers[i]);
                    }
				}
				else if(m_weaponControllers[i] != null)
				{
					if(myItem.Weapons[i] == null)
					{
						Destroy(m_weaponControllers[i].gameObject);
						m_weaponControllers[i] = null;
					}
					else
					{
						Destroy(m_weaponControllers[i].gameObject);
						m_weaponControllers[i] = null;

						m_weaponControllers[i] = Instantiate<WeaponController>(Factory.Instance.m_weapons[myItem.Weapons[i].Id]);
						m_weaponControllers[i].Init(myItem.Weapons[i], View.GetWeaponSlot(i));
						m_weaponControllers[i].transform.parent = View.GetWeaponSlot(i).transform;
						m_weaponControllers[i].transform.localPosition = Vector3.zero;
						m_weaponControllers[i].transform.localRotation = Quaternion.identity;

                        if (iSaveWeaponId >= 0 && m_weaponControllers[i].Id == iSaveWeaponId)
                        {
                            SetActiveWeapon(m_weaponControllers[i]);
                        }
					}
				}
			}

            if (ActiveWeapon == null)
            {
                SetActiveWeapon(m_weaponControllers[(int)ESlotType.AUTO1]);
            }
		}



        /// <summary>
        /// Negative slot ids and empty slots are ignored.
        /// </summary>
        public override void OnCastBullet(Bullet bullet)
        {
            if (bullet.SlotId < 0)
            {
                return;
            }

            if (m_weaponControllers[bullet.SlotId] != null)
            {
                m_weaponControllers[bullet.SlotId].OnCastBullet();
            }


        }

		/// <summary>
		/// Only draws a red vertical debug line, 100 units tall for 2 s, at the reported position;
		/// the transform is not moved here.
		/// </summary>
		private void Item_Moved(Item item, ItemMoved moved)
        {
            Vector3 v = new Vector3(moved.m_position.x, moved.m_position.y, moved.m_position.z);
            Debug.DrawLine(v, v + new Vector3(0.0f, 100.0f, 0.0f), Color.red, 2.0f);
        }

		void OnChangeTeam(int iTeam)
		{
			Core.Game.Instance.Rules.OnCangePlayerTeam(this, iTeam);
		}

		private void Item_StateChanged(EItemStates newState, EItemStates oldState)
		{
			// Spawning hides the model and parachute and disables all colliders on this object.
			// Coming from Dead, it also destroys every weapon controller so the Live branch
			// rebuilds them.
			if(newState == EItemStates.Spawning)
			{
				m_animController.SetDead(false);

                //Invisible
                m_view.gameObject.SetActive(false);

                m_parachute.gameObject.SetActive(false);

                
                Collider[] collader = this.GetComponents<Collider>();
                foreach (Collider col in collader)
                {
                    col.enabled = false;
                }

				if(oldState == EItemStates.Dead)
				{
					for(int i = 0; i < m_weaponControllers.Length; ++i)
					{
						if(m_weaponControllers[i] != null)
						{
							Destroy(m_weaponControllers[i].gameObject);
						}
                        m_weaponControllers[i] = null;
					}

				}
			}

			// Dead plays the death animation, notifies the game, and lets each present weapon
			// react through OnDeath.
			if(newState == EItemStates.Dead)
			{
				m_animController.SetDead(true);
                Core.Game.Instance.OnDeathLocalPlayer();

                for (int i = 0; i < m_weaponControllers.Length; ++i)
                {
                    if (m_weaponControllers[i] != null)
                    {
                        m_weaponControllers[i].OnDeath();
                    }
                }
			}

			// Live shows the model, matches the parachute to the movement's mode, snaps to the
			// server position, and re-enables colliders. It also spawns a shield effect that is
			// destroyed after 5 s and rebuilds the weapons.
			if(newState == EItemStates.Live)
			{
				m_animController.SetDead(false);

                //Visible
                m_view.gameObject.SetActive(true);
                m_parachute.gameObject.SetActive(m_movement.InParachuteMode);

                this.transform.position = Item.Position;

                Collider[] collader = this.GetComponents<Collider>();
                foreach (Collider col in collader)
                {
                    col.enabled = true;
                }

                Transform eff = Instantiate(Factory.Instance.m_respShieldEffect, this.transform.position, this.transform.rotation);
                eff.parent = this.transform;
				EntryPoint.AppEntry.DestroyGameObject(eff.gameObject, 5.0f);
                
                Item_ChangeWepon();
			}
		}

		/// <summary>
		/// Needs both keys. The float cast avoids integer division: hp 30 and hp.max 120 give 0.25.
		/// </summary>
		private void UpdateHpView()
		{
            if (!Item.Property.ContainsKey("hp.max") || !Item.Property.ContainsKey("hp"))
            {
                return;
            }
            System.Nullable<int> iHpMax = Item.Property["hp.max"] as System.Nullable<int>;
            System.Nullable<int> iHp = Item.Property["hp"] as System.Nullable<int>;

            HpProgress = (float)iHp.Value / iHpMax.Value;
		}

		void OnControllerColliderHit(ControllerColliderHit hit)
		{
			m_movement.OnControllerColliderHit(hit);
		}

		public void OnEnterToPickUpArea(Weapon weapon)
		{
			ActivePickUpBonuses.Add(weapon);
		}

		public void OnExitFromPickUpArea(Weapon weapon)
		{
			// Remove drops only one occurrence, matching one Add per area entry.
			ActivePickUpBonuses.Remove(weapon);
		}

		void LateUpdate()
		{
            m_movement.LateUpdate();
		}

        /// <summary>
        /// Null is ignored. The previous weapon is unequipped, the new one is equipped to the
        /// view's active-weapon slot, and the server is told the new id, even when it is the same
        /// weapon.
        /// </summary>
        public void SetActiveWeapon(WeaponController newWeapon)
        {
            if (newWeapon == null)
            {
                return;
            }


            if (ActiveWeapon != null)
            {
                ActiveWeapon.UnEquipped();
            }


            ActiveWeapon = newWeapon;
            ActiveWeapon.Equipped(View.m_activeWeapon.transform);

            Cl2Sv_ChangeActiveWeapon.SendRequest(NetGame.Instance, newWeapon.Id, null);
        }

        /// <summary>
        /// Toggles Camera3d's first-person flag and hides the body while in first person.
        /// </summary>
        public void OnChangeViewMode()
		{
		    GetComponent<Camera3d>().FirstPersonMode = !GetComponent<Camera3d>().FirstPersonMode;

            if (GetComponent<Camera3d>().FirstPersonMode)
            {
                m_view.HideBody(true);
            }
            else
            {
                m_view.HideBody(false);
            }
        }

        /// <summary>
        /// Does nothing without a view or while Dead. While Spawning, only jump is read before
        /// updating movement.
        /// </summary>
        public void Update()
        {
            if (m_view == null)
            {
                return;
            }

            if (State == EItemStates.Spawning)
            {
                bool bJumpPressed = Input.GetButtonDown("Jump");
                bJumpPressed |= (Joystick.GetValue("jump").x > 0.0f);

                if (bJumpPressed)
                {
                    m_movement.RequestJump();
                }

                m_movement.Update();
                return;
            }
            else
            {
                if (State == EItemStates.Dead)
                {
                    return;
                }
            }

            
            bool bSprintPressed = Input.GetAxis("Sprint") > 0.5f;
            bool bJumpPressed2 = Input.GetButtonDown("Jump");

            float fMoveX = Joystick.GetValue("move").x;
            float fMoveY = Joystick.GetValue("move").y;
            
            float fAttack1Z = Joystick.GetValue("attack").z;
            
            bSprintPressed |= (Joystick.GetValue("sprint").x > 0.0f);
            bJumpPressed2 |= (Joystick.GetValue("jump").x > 0.0f);

            // Sprint and jump are cleared after reading, so joystick presses count once. The move
            // value is not cleared and is read as a continuous axis.
            Joystick.SetValue("sprint", Vector4.zero);
            Joystick.SetValue("jump", Vector4.zero);

            // Keyboard and joystick axes are added together.
            Vector3 v = new Vector3(Input.GetAxis("Horizontal") + fMoveX, 0.0f, Input.GetAxis("Vertical") + fMoveY);
			
            // Sprinting forces straight-ahead motion, whatever the stick direction.
            if (bSprintPressed)
			{
				v.x = 0.0f;
				v.z = 1.0f;
			}

			// A normalised vector's magnitude is 1 for any input and 0 for none, so stick strength
			// is discarded. The result is 1 when sprinting on the ground, 0.6 otherwise, and 0
			// when idle; for example, a half-pushed stick gives 0.6.
			float fSpeedMult = v.normalized.magnitude;
			
			if(!bSprintPressed || !m_movement.IsGrounded)
			{		
				fSpeedMult *= 0.6f;
			}



			// Input is turned into world space by the player's rotation, and Atan2(x, z) gives the
			// heading in radians from world +z. With identity rotation, pushing right (1,0,0)
			// gives π/2.
			v = transform.rotation * v;
            float fangle = Mathf.Atan2(v.x, v.z );
            
            m_movement.RequestLoock(ActiveCamera.transform.forward);
            m_movement.RequestMove(fSpeedMult);
            m_movement.RequestRotate(fangle);

            if (bJumpPressed2)
            {
                m_movement.RequestJump();
            }
            m_movement.Update();

            // While parachuting, the animation is kept idle and grounded whatever the movement
            // reports.
            if (m_movement.InParachuteMode)
            {
                m_animController.UpdateSpeed(0);
                m_animController.SetGrounded(true);
            }
            else
            {
                m_animController.UpdateSpeed(m_movement.CurrSpeed.magnitude);
                m_animController.SetGrounded(m_movement.IsGrounded);    
            }

            if (ActiveWeapon != null)
            {
                // Aims along the camera's centre line, out to the weapon's range plus 10. On a
                // miss, the target is the point at that distance along the camera forward.
                Ray r = new Ray(ActiveCamera.transform.position, ActiveCamera.transform.forward);
                RaycastHit hit;


                if (Physics.Raycast(r, out hit, ActiveWeapon.Range + 10))
                {
                    ActiveWeapon.SetRayTargetPoint(hit.point);
                }
                else
                {
                    ActiveWeapon.SetRayTargetPoint(ActiveCamera.transform.position + ActiveCamera.transform.forward * (ActiveWeapon.Range + 10.0f) );
                }



                // Fires only when attack z exceeds 0.1 and the player is grounded and not
                // sprinting; in every other case firing stops.
                if (fAttack1Z > 0.1f)
                {
                    if (!bSprintPressed && m_movement.IsGrounded)
                    {
                        ActiveWeapon.BeginFire();
                    }
                    else
                    {
                        ActiveWeapon.EndFire(false);
                    }
                }
                else
                {
                    ActiveWeapon.EndFire(false);
                }

                

                // Sprinting holsters the weapon (animation item 0 and unequip), and releasing
                // sprint re-equips it.
                if (bSprintPressed)
                {
                    m_animController.SetItemId(0);
                    if (ActiveWeapon.IsEquipped)
                    {
                        ActiveWeapon.UnEquipped();
                    }
                }

                else
                {
                    m_animController.SetItemId(ActiveWeapon.AnimationItemId);
                    if (!ActiveWeapon.IsEquipped)
                    {
                        ActiveWeapon.Equipped(View.m_activeWeapon.transform);
                    }
                }

                // The reload animation shows only while stored bullets remain.
                m_animController.SetReload(ActiveWeapon.IsInReload && ActiveWeapon.BaseWeapon.StorageBulletsCount > 0);
                m_animController.SetFire(ActiveWeapon.IsInFire);
            }

		}
    }
}
