/*
 * Base Unity view for a networked client item, bound to an Item through AttachTo. Attaching
 * subscribes to the item's interactor add and remove events: added interactors are spawned under
 * this transform by Factory, and removed ones are found among the direct children and destroyed.
 * Unity's Start, OnDestroy and OnCollisionEnter messages are forwarded to virtual hooks that
 * subclasses override. Subclasses also override properties such as MovementCtrl and
 * WeaponControllers, which return null here. OnDestroy runs OnEnd and then detaches, so teardown
 * hooks still see the bound item.
 */
using UnityEngine;


using MMO.Common;
using MMO.Common.NetData;
using MMO.Client.Unity;

using MMO.Client.Unity.Items;

namespace LevelObjects
{
	public class ItemView : MMO.Client.Unity.Items.ItemView
	{
        public Transform m_parachute;

        /// <summary>
        /// Optional callbacks raised by AttachTo right after the matching virtual hook. At that
        /// point Item is the item being attached, or still the item being detached.
        /// </summary>
        public System.Action onAttachItem = null;
        public System.Action onDetachItem = null;

		protected TankView m_view = null;

        /// <summary>
        /// The base returns zero and SetParachuteMode relies on a subclass supplying a non-null
        /// MovementCtrl, since it calls it without a check.
        /// </summary>
        public virtual float DestroyDelay
        {
            get
            {
                return 0.0f;
            }
        }

        public virtual Core.IMovementController MovementCtrl
        {
            get
            {
                return null;
            }
        }

        public virtual Core.Weapon.WeaponController[] WeaponControllers
        {
            get
            {
                return null;
            }
        }

        public float FlyHeigth
        {
            get;
            set;
        }


        public float DamageMult
        {
            get;
            set;
        }

        public float MoveSpeed
        {
            get;
            protected set;
        }
        

        public TankView View
        {
            get
            {
                return m_view;
            }
        }

		private void Start()
		{
			OnStart();
		}

		private void OnDestroy()
		{
			OnEnd();
			// OnEnd runs first, while Item is still bound. Detaching afterwards removes the
			// interactor handlers from an item that may outlive this view.
			AttachTo(null);
		}

		private void OnCollisionEnter(Collision col)
		{
			OnCollision(col);
		}
		
		/// <summary>
		/// Detach always comes before attach, and the old item's handlers are removed while Item
		/// still refers to it. Re-attaching the same item therefore unsubscribes and resubscribes
		/// once, with no duplicate handlers. The attach hooks run before the interactor events are
		/// hooked, and passing null only detaches and clears Item.
		/// </summary>
		public void AttachTo(MMO.Client.Unity.Item item)
		{
			if(Item != null)
			{
				Item.AddInteractor -= OnAddInteractor;
				Item.RemoveInteractor -= OnRemoveInteractor;

                OnDetachItem();

                if (onDetachItem != null)
                {
                    onDetachItem();
                }

			}

            if (item != null)
			{
				Item = item;

                OnAttachItem();

                if (onAttachItem != null)
                {
                    onAttachItem();
                }

				Item.AddInteractor += OnAddInteractor;
				Item.RemoveInteractor += OnRemoveInteractor;
			}
			else
			{
				Item = null;
			}
		}

        public virtual void SetParachuteMode(bool enable)
        {
            MovementCtrl.SetParachuteMode(enable);
            m_parachute.gameObject.SetActive(enable);
        }


        public virtual void HideFromRadar(bool bHide)
        {

        }

        public virtual void OnCastBullet(Bullet bullet)
        {

        }

		/// <summary>
		/// The interactor is created with this transform as parent, which is what lets
		/// OnRemoveInteractor find it among the direct children.
		/// </summary>
		protected virtual void OnAddInteractor(MMO.Client.Unity.Item item, int interactorId, int iInstanceId)
		{
			Factory.Instance.InstanceInteractor(interactorId, iInstanceId, transform);
		}

		protected virtual void OnRemoveInteractor(MMO.Client.Unity.Item item, int iInstanceId)
		{
			// Only direct children are scanned, and every child whose InteractorView matches the
			// instance id is destroyed, so duplicates are all removed. Destruction goes through
			// AppEntry with zero delay rather than being immediate.
			for(int i = 0, iCount = transform.childCount; i < iCount; ++i)
			{
				var iView = transform.GetChild(i).GetComponent<InteractorView>();
				if(iView != null && iView.InstanceId == iInstanceId)
				{
					EntryPoint.AppEntry.DestroyGameObject(iView.gameObject, 0.0f);
				}
			}
		}

        protected virtual void OnAttachItem()
        {

        }

        protected virtual void OnDetachItem()
        {

        }

		protected virtual void OnCollision(Collision col)
		{

		}

		protected virtual void OnStart()
		{
		}

		protected virtual void OnUpdate()
		{

		}

		protected virtual void OnEnd()
		{

		}

	}
}
