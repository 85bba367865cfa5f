/*
 * Runs one weapon's magazine, fire rate and reload from its StaticDb weapon record, and sends each
 * shot to the game server. TryAttack checks IsCanAttack, spends a bullet, sends Cl2Sv_Attack
 * through NetGame, and starts a reload when the magazine is empty. Update finishes the reload once
 * its time has passed, but only for an owner marked IsMine. SetState raises onChangeState with the
 * state being left. A pool factory interface for creating named transforms shares the file.
 */
using System;
using MMO.Common.NetData;
using UnityEngine;

namespace MMO.Client.Unity.Weapon
{
    public enum EWeaponState
    {
        WeaponNone,
        Fire,
        ReLoad,
    }

    /// <summary>
    /// Оружие бойца: магазин, темп стрельбы и перезарядка из статических данных.
    /// </summary>
    public class BaseWeapon
    {
        /// <summary>
        /// Starting far in the past lets the first shot pass the interval check: at Time.time 0 the
        /// gap is 1000, which meets any fire_interval up to 1000 seconds.
        /// </summary>
        float m_fLastAttackTime = -1000.0f;
        /// <summary>
        /// Set only when TryAttack empties the magazine. It is compared with Time.time in Update.
        /// </summary>
        float m_fReloadEndTime;

        public int Id { get; private set; }
        public int SlotId { get; private set; }
        public Item Owner { get; private set; }
        public StaticData.weapon Record { get; private set; }
        /// <summary>
        /// Reading Value throws InvalidOperationException when the record has no bullet_id.
        /// </summary>
        public int BulletId { get { return Record.bullet_id.Value; } }
        public EWeaponState State { get; private set; }
        public int StorageBulletsCount { get; private set; }

        /// <summary>
        /// Смена состояния, параметр - прежнее состояние.
        /// </summary>
        public event Action<EWeaponState> onChangeState;

        public BaseWeapon(Item owner, int iId, int iSlotId)
        {
            Owner = owner;
            Id = iId;
            SlotId = iSlotId;
            // The dictionary indexer throws KeyNotFoundException for an id missing from StaticDb.
            // The magazine starts full.
            Record = StaticDb.Instance.weapon[iId];
            StorageBulletsCount = Record.storage_bullets.Value;
        }

        public bool IsCanAttack()
        {
            // With fire_interval 0.5 and the last shot at 10.0, a check at 10.4 fails and a check
            // at 10.5 passes. Reloading or an empty magazine also blocks the shot.
            return State != EWeaponState.ReLoad && StorageBulletsCount > 0 &&
                   Time.time - m_fLastAttackTime >= Record.fire_interval.Value;
        }

        /// <summary>
        /// Выстрел: тратит патрон и отправляет атаку на игровой сервер.
        /// </summary>
        public bool TryAttack(Vector3 vFrom, Vector3 vTo, int iSlot, bool bFromClient, int iDestId, int iChunkId)
        {
            if (!IsCanAttack())
                return false;

            m_fLastAttackTime = Time.time;
            // The bullet is spent before the server sees the attack, and no response handler is
            // given, so the count does not wait on any server answer.
            StorageBulletsCount--;
            NetGame.Instance.SendOperation<OperationHandler<OperationResult>>("Cl2Sv_Attack", new AttackData
            {
                m_id = Owner.Id, m_weaponId = Id, m_slot = iSlot, m_from = Item.ToVec(vFrom), m_to = Item.ToVec(vTo),
                m_destId = iDestId, m_chunkId = iChunkId
            }, null);

            if (StorageBulletsCount <= 0)
            {
                // The last bullet at Time.time 30 with reload_time 2 sets the end to 32.
                m_fReloadEndTime = Time.time + Record.reload_time.Value;
                SetState(EWeaponState.ReLoad);
            }
            return true;
        }

        public void SetState(EWeaponState state)
        {
            // Setting the current state again does nothing and raises no event.
            if (State == state)
                return;
            var oldState = State;
            State = state;
            if (onChangeState != null)
                onChangeState(oldState);
        }

        public void Update()
        {
            // When Owner.IsMine is false, the weapon stays in ReLoad here until SetState is called
            // elsewhere. The refill happens before the state change, so handlers already see a
            // full magazine.
            if (State == EWeaponState.ReLoad && Owner.IsMine && Time.time >= m_fReloadEndTime)
            {
                StorageBulletsCount = Record.storage_bullets.Value;
                SetState(EWeaponState.WeaponNone);
            }
        }
    }
}

namespace MMO.Client.Unity.World
{
    /// <summary>
    /// Создаёт объекты для пула по имени.
    /// </summary>
    public interface IPoolObjectsFactory
    {
        Transform InstanceObject(string strName, Vector3 vPos, Quaternion qRol);
    }
}
