/*
 * Client-side view of another player, driven entirely by events from its replicated Item.
 * OnAttachItem subscribes to those events and OnDetachItem removes the same set. Item_SetProperty
 * builds the tank view from the vehicleId property, initialises movement, marks the object as
 * inited and replays the current state and weapons. Update then feeds movement and weapon state
 * into the animation controller each frame. The weapon controllers live in a fixed array indexed
 * by weapon slot and are rebuilt on weapon changes and on respawn.
 */
using MMO.Client.Unity;
using MMO.Client.Unity.Items;
using MMO.Common;
using MMO.Common.Mathv;
using MMO.Common.NetData;
using UnityEngine;

namespace LevelObjects
{
    public class ForeignPlayer : ItemView
    {
        /// <summary>
        /// Bound to this object in OnStart; Update feeds it speed, grounded, reload, fire and item
        /// id.
        /// </summary>
        Scripts.Core.AnimController m_animController = new Scripts.Core.AnimController();
        public CharacterController m_charController;
        Quaternion m_vTargetLook;
        /// <summary>
        /// Set by Item_SetProperty. Until then, look requests and HP refreshes are ignored.
        /// </summary>
        bool m_bInited;
        Core.ForeignMovement m_movement = new Core.ForeignMovement();
        /// <summary>
        /// One entry per weapon slot. Item_ChangeWepon indexes it by the item's weapon array, so
        /// that array must not be longer than 8.
        /// </summary>
        private Core.Weapon.WeaponController[] m_weaponControllers = new Core.Weapon.WeaponController[8];

        public override Core.IMovementController MovementCtrl
        {
            get { return m_movement; }
        }
        public MMO.Common.EItemStates State
        {
            get { return Item.State; }
        }

        public Core.Weapon.WeaponController ActiveWeapon
        {
            get;
            set;
        }

        public override Core.Weapon.WeaponController[] WeaponControllers
        {
            get
            {
                return m_weaponControllers;
            }
        }

        public void AnimateShoot(Bullet bullet)
        {
            if(m_view != null && !m_view.IsVisible)
            {
                return;
            }
        }

        protected override void OnStart()
        {
            m_animController.Init(this);
        }

        bool m_bHideFromRadar = false;
        protected override void OnEnd()
        {
            base.OnEnd();
        }

        private void LateUpdate()
        {
            // Movement is only stepped once Item_SetProperty has created the view.
            if (m_view == null) return;
            m_movement.LateUpdate();
        }

        public void Update()
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            if (m_view == null)
            {
                return;
            }
            

            // Movement is updated first, so the speed and grounded values read below belong to
            // this frame.
            m_movement.Update();




            if (ActiveWeapon != null)
            {
                m_animController.SetItemId(ActiveWeapon.AnimationItemId);
                // The reload animation plays only while stored bullets remain.
                m_animController.SetReload( ActiveWeapon.IsInReload && ActiveWeapon.BaseWeapon.StorageBulletsCount > 0);
                m_animController.SetFire(ActiveWeapon.IsInFire);
            }

            

            m_animController.UpdateSpeed(m_movement.CurrSpeed.magnitude);


            // Counts as grounded only when touching the ground and not in parachute mode.
            if (m_movement.IsGrounded && !m_movement.InParachuteMode)
            {
                m_animController.SetGrounded(true);
            }
            else
            {
                m_animController.SetGrounded(false);
            }


            // Parachute mode forces speed 0, which replaces the value passed above.
            if (m_movement.InParachuteMode)
            {
                m_animController.UpdateSpeed(0);
            }
            else
            {
                m_animController.UpdateSpeed(m_movement.CurrSpeed.magnitude);
            }

            // The AI exists only for AI users, created in Item_SetProperty, and is ticked only
            // while the item is Live.
            if (m_aiControll != null && State == MMO.Common.EItemStates.Live)
            {
                m_aiControll.OnUpdate(Time.deltaTime);
            }
        }

        protected override void OnAttachItem()
        {
            Item.Moved += Item_Moved;
            Item.LookingTo += Item_LookingTo;
            Item.StateChanged += Item_StateChanged;
            Item.Teleported += Item_Teleported;
            Item.SetProperty += Item_SetProperty;
            Item.VisibilityChanged += Item_VisibilityChanged;
            Item.PropertyChanged += Item_PropertyChanged;
            Item.OnShowEmoji += Item_OnShowEmoji;
            Item.onJump += Item_OnJump;
            // The casts assume the item is both an AvatarItem and a ForeignItem.
            var avatarItem = Item as AvatarItem;
            //Сначала инициализируем оружие и дальше все остальное, чтобы анимация отработала!
            avatarItem.onChangeWeapon += Item_ChangeWepon;
            avatarItem.onChangeActiveWeapon += Item_ChangeActiveWeapon;
            //Инициализируем начальное состояние
            var replic = (Item as ForeignItem).Replication;
            // Replays the replicated state as the new state, with the current State as the old
            // one, so the view starts out matching the server.
            Item_StateChanged((MMO.Common.EItemStates)replic.m_state, State);
        }



        protected override void OnDetachItem()
        {
            // Unsubscribes exactly the handlers added in OnAttachItem.
            Item.Moved -= Item_Moved;
            Item.LookingTo -= Item_LookingTo;
            Item.StateChanged -= Item_StateChanged;
            Item.Teleported -= Item_Teleported;
            Item.SetProperty -= Item_SetProperty;
            Item.VisibilityChanged -= Item_VisibilityChanged;
            Item.PropertyChanged -= Item_PropertyChanged;
            Item.OnShowEmoji -= Item_OnShowEmoji;
            Item.onJump -= Item_OnJump;
            var avatarItem = Item as AvatarItem;
            avatarItem.onChangeWeapon -= Item_ChangeWepon;
            avatarItem.onChangeActiveWeapon -= Item_ChangeActiveWeapon;
        }

        private void Item_PropertyChanged(Item item, string strName, object value)
        {
            if (strName == "hp")
            {
                UpdateHpView();
            }
            else if (strName == "move_speed")
            {
                MoveSpeed = (int)Item.Property["move_speed"];
            }
            else if (strName == "damage_mult")
            {
                // The property is a percentage, so 150 becomes a multiplier of 1.5.
                DamageMult = (int)Item.Property["damage_mult"] / 100f;
            }
        }

        public override void OnCastBullet(Bullet bullet)
        {
            // Bullets with a negative slot are ignored. Otherwise the shot is forwarded to that
            // slot's controller, if there is one.
            if (bullet.SlotId < 0) return;

            if(m_weaponControllers[bullet.SlotId] != null)
            {
                m_weaponControllers[bullet.SlotId].OnCastBullet();
            }
        }

        /// <summary>
        /// Created in Item_SetProperty for AI users and ticked in Update while the item is Live.
        /// </summary>
        AiControll m_aiControll = null;
        /// <summary>
        /// Смена оружия 
        /// </summary>
        private void Item_ChangeWepon()
        {
            if (View == null) return;

            // The previously active weapon id is remembered before ActiveWeapon is cleared.
            // Clearing it stops SetActiveWeapon from calling UnEquipped on a controller destroyed
            // in this loop.
            int oldActiveWeaponId = (Item as AvatarItem).ActiveWeaponId;
            ActiveWeapon = null;
            var avatarItemWeap = Item as ForeignItem;
            for (int i = 0; i < avatarItemWeap.Weapons.Length; ++i)
            {
                // Each slot is compared with the item's weapon. An empty slot that now has a
                // weapon gets a new controller built from the factory prefab for that weapon id,
                // attached to the slot at zero local pose. The controller matching the old active
                // id is equipped again.
                if(m_weaponControllers[i] == null && avatarItemWeap.Weapons[i] != null)
                {
                    m_weaponControllers[i] = Instantiate(Factory.Instance.m_weapons[avatarItemWeap.Weapons[i].Id]);
                    m_weaponControllers[i].Init(avatarItemWeap.Weapons[i], View.GetWeaponSlot(i));
                    m_weaponControllers[i].transform.parent = View.GetWeaponSlot(i).transform;
                    m_weaponControllers[i].transform.localPosition = Vector3.zero;
                    m_weaponControllers[i].transform.localRotation = Quaternion.identity;

                    if(oldActiveWeaponId >= 0 && m_weaponControllers[i].Id == oldActiveWeaponId)
                    {
                        SetActiveWeapon(m_weaponControllers[i]);
                    }
                    continue;
                }

                // An existing controller is always destroyed. It is rebuilt only if the slot still
                // holds a weapon, so for example a slot whose weapon was dropped just ends up
                // null.
                if(m_weaponControllers[i] != null)
                {
                    if (avatarItemWeap.Weapons[i] == null)
                    {
                        Destroy(m_weaponControllers[i].gameObject);
                        m_weaponControllers[i] = null;
                        continue;
                    }
                    else
                    {
                        Destroy(m_weaponControllers[i].gameObject);
                        m_weaponControllers[i] = null;
                        m_weaponControllers[i] = Instantiate(Factory.Instance.m_weapons[avatarItemWeap.Weapons[i].Id]);
                        m_weaponControllers[i].Init(avatarItemWeap.Weapons[i], View.GetWeaponSlot(i));
                        m_weaponControllers[i].transform.parent = View.GetWeaponSlot(i).transform;
                        m_weaponControllers[i].transform.localPosition = Vector3.zero;
                        m_weaponControllers[i].transform.localRotation = Quaternion.identity;

                        if(oldActiveWeaponId >= 0 && m_weaponControllers[i].Id == oldActiveWeaponId)
                        {
                            SetActiveWeapon(m_weaponControllers[i]);
                        }
                        continue;
                    }
                }
            }
        }

        private void Item_OnShowEmoji(string emoji)
        {
        }

        private void Item_VisibilityChanged(Item item, bool bIsVisible)
        {
            // Hiding the whole GameObject also stops Update and LateUpdate until the item becomes
            // visible again.
            gameObject.SetActive(bIsVisible);
        }

        /// <summary>
        /// Builds the visible player once the item's properties arrive, in a set order. AI comes
        /// first, then the tank view and movement, then the inited flag. Only after that come the
        /// state replay and weapon setup, which both need the view.
        /// </summary>
        private void Item_SetProperty(Item item)
        {
            if (Item.IsAiUser)
            {
                m_aiControll = new AiControll(this);
            }

            //Создаем и ининциализируем этот кусок бронетехники по ID:
            int iId = (int)Item.Property["vehicleId"];
            m_view = Factory.Instance.InstanceTankView(iId, transform);
            m_movement.Init(this, GetComponent<CharacterController>());

            m_bInited = true;

            Vec4 vSkinColor = Item.Property["c0"] as Vec4;
            Vec4 vMaskColor = Item.Property["c1"] as Vec4;

            //Нужно для анимации чтобы в неё попали данные
            Item_StateChanged(State, State);
            Item_ChangeWepon();

            if (item.Property.ContainsKey("move_speed"))
            {
                MoveSpeed = (int)Item.Property["move_speed"];
            }
            if(item.Property.ContainsKey("damage_mult"))
            {
                DamageMult = (int)Item.Property["damage_mult"] / 100f;
            }

            if(Item.IsStaticPos == true)
            {
                // Items with a static position lose their Rigidbody.
                Destroy(gameObject.GetComponent<Rigidbody>());
            }

            UpdateHpView();
        }

        private void Item_Teleported(Item item)
        {
            // Raised by 0.25 plus the fly height. The item's Rotation becomes the yaw, so 90 gives
            // Euler(0, 90, 0).
            transform.position = item.Position + new Vector3(0f, 0.25f+FlyHeigth, 0f);
            transform.rotation = Quaternion.Euler(new Vector3(0f, item.Rotation));
        }

        private void Item_Moved(Item item, ItemMoved moved)
        {
            m_movement.OnItemMoved(moved);
        }

        private void Item_OnJump()
        {
            m_movement.OnItemJump();
        }

        private void Item_LookingTo(Item item, Vector3 point)
        {
            if (m_bInited == false) return;

            m_movement.RequestLoock(point);
        }

		private void OnControllerColliderHit(ControllerColliderHit hit)
        {
            m_movement.OnControllerColliderHit(hit);
        }

		/// <summary>
		/// Смена активной пушки.
		/// </summary>
		/// <param name="newWeaponId"></param>
		private void Item_ChangeActiveWeapon(int newWeaponId)
        {
            for (int i = 0;i < m_weaponControllers.Length; ++i)
            {
                if (m_weaponControllers[i] == null) continue;

                if (m_weaponControllers[i].Id == newWeaponId)
                {
                    SetActiveWeapon(m_weaponControllers[i]);
                    break;
                }
            }
        }

        /// <summary>
        /// Unequips the current weapon, then equips the new one on the view's active-weapon
        /// transform. newWeapon must not be null.
        /// </summary>
        private void SetActiveWeapon(Core.Weapon.WeaponController newWeapon)
        {
            if (ActiveWeapon != null)
            {
                ActiveWeapon.UnEquipped();
            }

            ActiveWeapon = newWeapon;
            ActiveWeapon.Equipped(View.m_activeWeapon.transform);
        }

        /// <summary>
        /// Parachute hides the view and parachute object and disables every collider; coming from
        /// Dead it also destroys all weapon controllers. Dead marks the animation dead and notifies
        /// each weapon. Live shows the view again, refreshes HP and weapons, and re-enables the
        /// colliders.
        /// </summary>
        private void Item_StateChanged(EItemStates newState, EItemStates oldState)
        {
            if (newState == EItemStates.Parachute)
            {
                if (m_view != null)
                {
                    m_view.gameObject.SetActive(false);
                }
                m_parachute.gameObject.SetActive(false);

                var collisions = GetComponents<Collider>();
                foreach (var col in collisions)
                {
                    col.enabled = false;
                }

                //Удаление оружия, при смерти
                if (oldState == EItemStates.Dead)
                {
                    for (int i = 0; i < m_weaponControllers.Length; ++i)
                    {
                        if (m_weaponControllers[i] != null)
                        {
                            Destroy(m_weaponControllers[i].gameObject);
                        }
                        m_weaponControllers[i] = null;
                    }
                }
            }

            if (newState == EItemStates.Dead && m_view != null)
            {
                m_animController.SetDead(true);

                for (int i = 0; i < m_weaponControllers.Length; ++i)
                {
                    if (m_weaponControllers[i] != null)
                    {
                        m_weaponControllers[i].OnDeath();
                    }
                }
            }

            if(newState == EItemStates.Live && m_view != null)
            {
                m_animController.SetDead(false);
                m_view.gameObject.SetActive(true);

                //Если выходт из парашюта, то режим парашюта не выставивается, так как данные с сервера об этом не приходят.
                //Поэтому парашют вырубится после перемещения клиент - игрока и вывода сообщения или чата системного, что -то типо того
                if (oldState == EItemStates.Parachute)
                {
	                m_movement.SetParachuteMode (true);
                }
                // Shows the parachute object only while movement is in parachute mode.
                m_parachute.gameObject.SetActive(m_movement.InParachuteMode);

                UpdateHpView();
                Item_ChangeWepon();

                var collisions = GetComponents<Collider>();
                foreach (var col in collisions)
                {
                    col.enabled = true;
                }
            }
        }

        private void UpdateHpView()
        {
            // Does nothing before Item_SetProperty has marked the object as inited.
            if (m_bInited == false) return;
            int? iFullHp = Item.Property["hp.max"] as int?;
            int? iCurrHp = Item.Property["hp"] as int?;
        }
    }
}
