/*
 * Controls one weapon on the client. Init binds it to a BaseWeapon and a slot, loads its static
 * record, sets range to bullet speed times life time, and spawns the model. For the local owner it
 * also spawns a targeting module. Init must run before any firing call, because those read
 * WeaponRecord and Slot. Firing goes through BeginFire and EndFire, which run either on direct
 * calls or on BaseWeapon state changes through BaseWeapon_OnChangeState. While m_inFire is set,
 * Update waits out the shoot delay and then drives either a ray weapon or a bullet weapon. Only
 * the owner's copy sends state requests and TryAttack calls.
 */
using UnityEngine;
using MMO.DbProxy.StaticData;
using MMO.Client.Unity.Operations;
using MMO.Common;
using MMO.Common.Operations;
using MMO.Client.Unity.Weapon;

namespace Core.Weapon
{
    public class WeaponController : MonoBehaviour
    {
        /// <summary>
        /// Shared by all controllers; each Init takes the current value as its InstanceId and then
        /// increments it.
        /// </summary>
        static int s_oldGenInstanceId = 0;
        public WeaponViewEffect         m_fireEffect;
        public WeaponViewEffect         m_endFireEffect;
        public ParticleSystem           m_shootDelayEffectPref;
        public LayerMask                m_mask;
        public EWeaponShootType         m_shootType;
        public WeaponView               m_viewPref;
        public Sprite                   m_icon;
        public TargeringModule          m_targetingPref;
        /// <summary>
        /// When set, fire effects exist only while a ray from the spawn point hits something in
        /// m_mask within range (see Update).
        /// </summary>
        public bool                     m_activeOnlyInSuccessHit;
        public int                      m_animationItemId;

        private BaseWeapon              m_baseWeapon;
        /// <summary>
        /// Range in world units, set in Init as bullet speed times life time; for example, speed 20
        /// and life time 1.5 give 30.
        /// </summary>
        private float                   m_traceDist = 0;
        private bool                    m_inFire;

        private Transform               m_bulletSpawnPoint;
        private WeaponView              m_weaponView;
        /// <summary>
        /// The live effect instance, separate from the m_fireEffect prefab. For ray weapons it
        /// lasts for the whole burst; for bullet weapons it holds the latest muzzle flash.
        /// </summary>
        private WeaponViewEffect         m_fireEffects;
        private TargeringModule         m_targeting;
        /// <summary>
        /// Aim point used by TraiceBullet as the ray direction target; it stays at the world origin
        /// until SetRayTargetPoint is called.
        /// </summary>
        private Vector3                 m_rayTraceEndPoint = Vector3.zero;
        /// <summary>
        /// Time of the last bullet muzzle flash, used to space flashes at least 0.1 s apart.
        /// </summary>
        private float                   m_shootEffectSpawnTime;
        private ParticleSystem          m_shootDelayEffect;

        public int InstanceId { get; private set; }
        public bool IsEquipped { get; private set; }

        public int AnimationItemId
        {
            get { return m_animationItemId; }
        }

        public float Range
        {
            get { return m_traceDist; }
        }
        public WeaponView View
        {
            get { return m_weaponView; }
        }
        public Transform BulletSpawnPoint
        {
            get { return m_bulletSpawnPoint; }
        }
        public bool IsInFire
        {
            get { return m_inFire; }
        }
        public WeaponSlot Slot { get; private set; }
        public int Id
        {
            get
            {
                return m_baseWeapon.Id;
            }
        }
        public EWeaponSlotType SlotType
        {
            get
            {
                return (EWeaponSlotType)WeaponRecord.weapon_slot_type_id.Value;
            }
        }
        public EWeaponType WeaponType
        {
            get
            {
                return (EWeaponType)WeaponRecord.weapon_type_id.Value;
            }
        }
        public bool IsEnable { get; set; }
        public BaseWeapon BaseWeapon
        {
            get
            {
                return m_baseWeapon;
            }
        }
        public StaticData.weapon WeaponRecord { get; private set; }
        public float BeginFireTime { get; private set; }
        public bool IsInReload
        {
            get { return BaseWeapon.State == EWeaponState.ReLoad; }
        }
        public void Init(BaseWeapon baseWeapon, WeaponSlot slot)
        {
            // The value is read before the increment, so the first controller gets id 0.
            InstanceId = s_oldGenInstanceId;
            ++s_oldGenInstanceId;

            IsEnable = true;
            m_baseWeapon = baseWeapon;
            WeaponRecord = StaticDb.Instance.weapon[m_baseWeapon.Id];

            // Removed again in OnDestroy. Server-driven state changes reach BeginFire and EndFire
            // through this handler.
            m_baseWeapon.onChangeState += BaseWeapon_OnChangeState;

                m_traceDist = StaticDb.Instance.bullet[baseWeapon.BulletId].speed.Value *
                              StaticDb.Instance.bullet[baseWeapon.BulletId].life_time.Value;

            Slot = slot;
            // Must follow the Slot assignment, because InitVisual reads Slot.m_visual and
            // Slot.transform.
            InitVisual();

            // Only the owner's weapons get a targeting module, so IsCanFire always returns true
            // for remote copies.
            if (baseWeapon.Owner.IsMine)
            {
                if (m_targetingPref != null)
                {
                    m_targeting = Instantiate<TargeringModule>(m_targetingPref, transform, false);
                }
                if (m_targeting != null)
                {
                    m_targeting.Init(this);
                }
            }
        }
        public bool IsCanFire()
        {
            if (m_targeting == null)
            {
                return true;
            }
            return m_targeting.IsCanBeginFire();
        }
        /// <summary>
        /// A fire command is ignored when the weapon is disabled or is an aid item, and the
        /// targeting module can hold it back.
        /// </summary>
        public void Attack()
        {
            if (!IsEnable)
            {
                return;
            }
            if (WeaponType == EWeaponType.AidItem)
            {
                return;
            }

            if (IsCanFire())
            {
                BeginFire();
            }
        }
        public void OnDeath()
        {
            if (IsInFire)
            {
                EndFire();
            }
        }
        /// <summary>
        /// The guards make repeat calls harmless: a call while already firing, while reloading, or
        /// for an aid item does nothing. Calls from the state handler take the same path.
        /// </summary>
        public void BeginFire()
        {
            if (!IsEnable)
            {
                return;
            }
            if (m_inFire)
            {
                return;
            }
            if (BaseWeapon.State == EWeaponState.ReLoad)
            {
                return;
            }
            if (WeaponType == EWeaponType.AidItem)
            {
                return;
            }

            m_inFire = true;
            BeginFireTime = Time.time;
            float fDelay = WeaponRecord.shoot_delay.Value;
            // CreateFireEffects only acts for ray weapons. With a delay, or for hit-only weapons,
            // Update creates the beam later instead.
            if (fDelay <= 0 && !m_activeOnlyInSuccessHit)
            {
                CreateFireEffects();
            }


            if (m_baseWeapon.Owner.IsMine)
            {
                // 开始射击
                Cl2Sv_ChangeWeaponState.SendRequest(Game.Instance.NetGame, m_baseWeapon.Id,
                    ((byte) Slot.Type), EWeaponState.Fire, null);
            }
        }
        /// <summary>
        /// bFromSv marks calls driven by a server state change; those skip the minimum-duration
        /// check below.
        /// </summary>
        public void EndFire(bool bFromSv = false)
        {
            if (!IsEnable)
            {
                return;
            }
            if (!m_inFire)
            {
                return;
            }

            float fDelay = WeaponRecord.shoot_delay.Value;
            if (!bFromSv)
            {
                // A local release before the shoot delay has passed is ignored, with a 0.01 s
                // tolerance. For example, with delay 0.5 and release at 0.3 s, dt is -0.2, so the
                // call returns and m_inFire stays true.
                var dt = (Time.time - BeginFireTime - fDelay);
                if (dt < -0.01f)
                {
                    return;
                }
            }
            m_inFire = false;

            // Emission stops and the object is destroyed 2 s later, so particles already emitted
            // can fade out.
            if (m_shootDelayEffect != null)
            {
                m_shootDelayEffect.emissionRate = 0.0f;
                Destroy(m_shootDelayEffect.gameObject, 2.0f);
                m_shootDelayEffect = null;
            }

            if (m_shootType == EWeaponShootType.ByRay)
            {
                // If the burst ends before Update made the beam, one is created here and ended at
                // once, so even a short burst shows the beam effect.
                if (m_fireEffects == null && !m_activeOnlyInSuccessHit)
                {
                    CreateFireEffects();
                }
                DestroyFireEffects();

                if (m_weaponView != null)
                {
                    m_weaponView.EndFire();
                }
            }

            if (m_baseWeapon.Owner.IsMine)
            {
                // 停止射击
                Cl2Sv_ChangeWeaponState.SendRequest(Game.Instance.NetGame, m_baseWeapon.Id,
                    ((byte) Slot.Type), EWeaponState.WeaponNone, null);
            }
        }

        public void SetRayTargetPoint(Vector3 rayPoint)
        {
            m_rayTraceEndPoint = rayPoint;
        }

        /// <summary>
        /// For non-ray weapons this spawns a muzzle flash under the spawn point and plays the
        /// recoil animation, at most once per 0.1 s. Each flash destroys itself after 4.5 s. Ray
        /// weapons ignore this call, because their beam is handled by CreateFireEffects and
        /// DestroyFireEffects.
        /// </summary>
        public void OnCastBullet()
        {
            if (m_shootType != EWeaponShootType.ByRay)
            {
                if (Time.time - m_shootEffectSpawnTime < 0.1f)
                {
                    return;
                }
                m_shootEffectSpawnTime = Time.time;

                if (m_fireEffect != null)
                {
                    m_fireEffects = Instantiate<WeaponViewEffect>(m_fireEffect, m_bulletSpawnPoint);
                    m_fireEffects.transform.localPosition = Vector3.zero;
                    m_fireEffects.transform.localRotation = Quaternion.identity;
                    Destroy(m_fireEffects.gameObject, 4.5f);
                }

                if (m_weaponView != null)
                {
                    m_weaponView.PlayFireAnimation();
                }
            }
        }


        /// <summary>
        /// Unsubscribing stops state events reaching a destroyed controller. The view is destroyed
        /// explicitly because Equipped may have moved it under another parent.
        /// </summary>
        void OnDestroy()
        {
            if (m_baseWeapon != null)
            {
                m_baseWeapon.onChangeState -= BaseWeapon_OnChangeState;
            }

            if (m_weaponView != null)
            {
                Destroy(m_weaponView.gameObject);
            }
        }

        /// <summary>
        /// The targeting module updates every frame, even when not firing; the rest runs only
        /// during a burst that is not reloading.
        /// </summary>
        void Update()
        {
            if (m_targeting != null)
            {
                m_targeting.OnUpdate();
            }

            if (!m_inFire)
            {
                return;
            }

            if (BaseWeapon.State == EWeaponState.ReLoad)
            {
                return;
            }


            float fDelay = WeaponRecord.shoot_delay.Value;

            // Remote copies wait 0.1 s less than the owner. For example, 0.5 becomes 0.4, and 0.1
            // becomes 0, which skips the wait.
            if (!m_baseWeapon.Owner.IsMine)
            {
                fDelay -= 0.1f;
            }

            if (fDelay > 0)
            {
                if (Time.time - BeginFireTime < fDelay)
                {
                    // The charge-up particles are created once per burst and stay until EndFire
                    // removes them.
                    if (m_shootDelayEffect == null && m_shootDelayEffectPref != null)
                    {
                        m_shootDelayEffect = Instantiate<ParticleSystem>(m_shootDelayEffectPref, m_bulletSpawnPoint);
                        m_shootDelayEffect.transform.localPosition = Vector3.zero;
                        m_shootDelayEffect.transform.localRotation = Quaternion.identity;
                    }
                    return;
                }
            }

            // Hit-only weapons cast a ray along the muzzle every frame, flipped when the spawn
            // point is mirrored. On a miss the beam is ended and removed; a later hit recreates it
            // below.
            if (m_activeOnlyInSuccessHit)
            {
                Ray ray = new Ray(m_bulletSpawnPoint.position, m_bulletSpawnPoint.lossyScale.z < 0 ? -m_bulletSpawnPoint.forward : m_bulletSpawnPoint.forward);
                RaycastHit hitInfo;
                if (!Physics.Raycast(ray, out hitInfo, m_traceDist, m_mask.value))
                {
                    DestroyFireEffects(true);
                    return;
                }
            }

            // Reached after the delay, after a hit-only miss, or when BeginFire skipped creation.
            if (m_fireEffects == null)
            {
                CreateFireEffects();
            }


            if (m_shootType == EWeaponShootType.ByRay)
            {
                UpdateRayWeapon();
            }
            else
            {
                UpdateBulletWeapon();
            }
        }

        /// <summary>
        /// Only ray weapons that have a fire-effect prefab get a persistent beam. If the effect is
        /// not in local space, it is unparented so it stays in world space.
        /// </summary>
        private void CreateFireEffects()
        {
            if (m_shootType == EWeaponShootType.ByRay && m_fireEffect)
            {
                m_fireEffects = Instantiate<WeaponViewEffect>(m_fireEffect, m_bulletSpawnPoint);
                m_fireEffects.transform.localPosition = Vector3.zero;
                m_fireEffects.transform.localRotation = Quaternion.identity;
                if (!m_fireEffects.m_localSpace)
                {
                    m_fireEffects.transform.parent = null;
                }

                if (m_bulletSpawnPoint.lossyScale.z < 0)
                {
                    m_bulletSpawnPoint.transform.localScale = new Vector3(1, 1, -1);
                }

                m_fireEffects.BeginFire();
                if (m_weaponView != null)
                {
                    m_weaponView.BeginFire();
                }
            }
        }

        /// <summary>
        /// A playing effect, or any effect when bWait is set, is destroyed after the time its
        /// EndFire returns; any other effect is destroyed right away. Clearing the field lets
        /// Update create a fresh one.
        /// </summary>
        private void DestroyFireEffects(bool bWait = false)
        {
            if (m_fireEffects != null)
            {
                float fTime = 0;
                if (m_fireEffects.InFire || bWait)
                {
                    fTime = m_fireEffects.EndFire();
                }
                Destroy(m_fireEffects.gameObject, fTime);
                m_fireEffects = null;
            }
        }

        /// <summary>
        /// Only the owner calls TryAttack, once per frame while firing, along the muzzle direction.
        /// With a targeting module it fires only when there is a target and passes that target's
        /// item id; without one it passes -1.
        /// </summary>
        private void UpdateBulletWeapon()
        {
            if (m_baseWeapon == null)
            {
                return;
            }

            if (m_bulletSpawnPoint == null)
            {
                return;
            }

            if (m_baseWeapon.Owner.IsMine)
            {
                // A negative world z scale means the spawn point is mirrored, so forward is
                // negated to point out of the barrel.
                Vector3 fwd = m_bulletSpawnPoint.forward;
                if (m_bulletSpawnPoint.lossyScale.z < 0)
                {
                    fwd = -fwd;
                }

                if (m_targeting == null)
                {
                    m_baseWeapon.TryAttack(m_bulletSpawnPoint.position, fwd, (int)Slot.m_type, true, -1, 0);
                }
                else
                {
                    if (m_targeting.GetTarget() != null)
                    {
                        m_baseWeapon.TryAttack(m_bulletSpawnPoint.position, fwd, (int) Slot.m_type,	true, m_targeting.GetTarget().Item.Id, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Every client sizes the beam to the distance of the first m_mask hit along the muzzle, or
        /// to the full bullet range on a miss. Only the owner then traces toward m_rayTraceEndPoint
        /// and sends TryAttack. The beam is turned toward the hit point and plays OnShoot only when
        /// TryAttack returns true.
        /// </summary>
        private void UpdateRayWeapon()
        {
            Vector3 fwd = m_bulletSpawnPoint.forward;
            if (m_bulletSpawnPoint.lossyScale.z < 0)
            {
                fwd = -fwd;
            }

            if (m_fireEffects != null)
            {
                RaycastHit hitInfo;
                Ray ray = new Ray(m_bulletSpawnPoint.position, fwd);
                if (Physics.Raycast(ray, out hitInfo, m_traceDist, m_mask.value))
                {
                    m_fireEffects.MaxDist = hitInfo.distance;
                }
                else
                {
                    m_fireEffects.MaxDist = 
                        StaticDb.Instance.bullet[m_baseWeapon.BulletId].life_time.Value * 
                        StaticDb.Instance.bullet[m_baseWeapon.BulletId].speed.Value;
                }
            }

            if (!m_baseWeapon.Owner.IsMine)
            {
                return;
            }

            if (m_baseWeapon.IsCanAttack())
            {
                int chankId;
                Vector3 hitPoint;
                int destId = TraiceBullet(m_bulletSpawnPoint, out chankId, out hitPoint);
                if (m_baseWeapon.TryAttack(m_bulletSpawnPoint.position, hitPoint, (int)Slot.m_type, true, destId, chankId))
                {
                    if (m_fireEffects != null)
                    {
                        m_fireEffects.transform.forward = (hitPoint - m_bulletSpawnPoint.position).normalized;
                        m_fireEffects.OnShoot();
                    }
                }
            }
        }
        /// <summary>
        /// Casts from the spawn point toward the aim point, up to the range, and returns the hit
        /// item's id or -1. On a miss, hitPoint stays at the end of the range. chunkId is 0 unless
        /// the hit collider is on layer 18 (1) or layer 19 (2).
        /// </summary>
        private int TraiceBullet(Transform from, out int chunkId, out Vector3 hitPoint)
        {
            chunkId = 0;

            Vector3 vRayFwd = (m_rayTraceEndPoint - from.position).normalized;

            hitPoint = from.position + vRayFwd * m_traceDist;
            Ray ray = new Ray(from.position, vRayFwd);

            Debug.DrawLine(from.position, from.position + vRayFwd * m_traceDist, Color.red, 2.0f);
            RaycastHit hitInfo;
            if (Physics.Raycast(ray, out hitInfo, m_traceDist, m_mask.value))
            {
                hitPoint = hitInfo.point;

                // A hit on layer 0 only spawns a ground effect and counts as no target, with
                // chunkId still 0.
                if (hitInfo.collider.gameObject.layer == 0)
                {
                    if (m_fireEffect != null)
                    {
                        m_fireEffect.CreareGroundEffect(hitInfo, vRayFwd);
                    }
                    return -1;
                }

                if (hitInfo.collider.gameObject.layer == 18)
                {
                    chunkId = 1;
                }
                if (hitInfo.collider.gameObject.layer == 19)
                {
                    chunkId = 2;
                }

                if (m_fireEffect != null)
                {
                    m_fireEffect.CreareHitEffect(chunkId, hitInfo, vRayFwd);
                }

                // A collider counts as a target only through an ItemView on its attached
                // rigidbody; any other hit returns -1 after the hit effect.
                Rigidbody otherRigidBody = hitInfo.collider.attachedRigidbody;
                if (otherRigidBody != null)
                {
                    var itemView = otherRigidBody.transform.GetComponent<LevelObjects.ItemView>();
                    if (itemView)
                    {
                        return itemView.Item.Id;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Only visual slots move the view under the joint; hidden slots just set the flag.
        /// </summary>
        public void Equipped(Transform joint)
        {
            IsEquipped = true;
            if (Slot.m_visual)
            {
                m_weaponView.transform.parent = joint;
                m_weaponView.transform.localPosition = Vector3.zero;
                m_weaponView.transform.localRotation = Quaternion.identity;
            }
        }
        /// <summary>
        /// The view goes back under its slot, and EndFire is then called on the local path, so its
        /// shoot-delay check still applies.
        /// </summary>
        public void UnEquipped()
        {
            IsEquipped = false;
            if (Slot.m_visual)
            {
                m_weaponView.transform.parent = Slot.transform;
                m_weaponView.transform.localPosition = Vector3.zero;
                m_weaponView.transform.localRotation = Quaternion.identity;
            }

            EndFire();
        }
        /// <summary>
        /// Visual slots get a WeaponView under the slot and fire from its spawn point, with
        /// Init(false) leaving it unmirrored. Other slots fire from this controller's own transform
        /// and leave m_weaponView null, which the null checks elsewhere allow for.
        /// </summary>
        protected void InitVisual()
        {
            if (Slot.m_visual)
            {
                WeaponView weaponView = Instantiate<WeaponView>(m_viewPref, Slot.transform);
                weaponView.transform.localPosition = Vector3.zero;
                weaponView.transform.localRotation = Quaternion.identity;

                weaponView.Init(false);

                m_bulletSpawnPoint = weaponView.m_bulletSpawnPoint;

                m_weaponView = weaponView;
            }
            else
            {
                m_bulletSpawnPoint = transform;
            }
        }
        /// <summary>
        /// Follows BaseWeapon state changes: None to Fire starts firing, Fire to None ends it, and
        /// entering reload ends it. Because BeginFire returns when already firing, an echo of a
        /// local BeginFire does not start a second burst.
        /// </summary>
        protected void BaseWeapon_OnChangeState(EWeaponState oldState)
        {
            if (oldState == EWeaponState.WeaponNone)
            {
                if (m_baseWeapon.State == EWeaponState.Fire)
                {
                    BeginFire();
                }
            }
            if (oldState == EWeaponState.Fire)
            {
                if (m_baseWeapon.State == EWeaponState.WeaponNone)
                {
                    EndFire(true);
                }
            }
            if (m_baseWeapon.State == EWeaponState.ReLoad)
            {
                EndFire(true);
            }
        }
    }
}
