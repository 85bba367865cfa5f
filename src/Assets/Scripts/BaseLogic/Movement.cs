/*
 * Two movement controllers share IMovementController. PlayerMovement stores the local player's
 * look, move, rotate and jump requests. Its Update applies them by turning toward the requested
 * heading and moving the CharacterController with gravity and jumps, capping the fall speed while
 * the parachute is open. It then reports position, rotation and look to the server at most once
 * per SendInterval. ForeignMovement slides another player's transform toward the position and
 * rotation the server gives, and measures its speed from that motion. Both aim the model's aim
 * bones in LateUpdate through the static AimAt, and Init must run before Update.
 */
using MMO.Client.Unity;
using MMO.Client.Unity.Operations;
using MMO.Common;
using MMO.Common.NetData;
using UnityEngine;

namespace Core
{
    public interface IMovementController
    {
        Vector3 CurrSpeed { get; }
        bool IsGrounded { get; }
        bool InParachuteMode { get; }
        void SetParachuteMode(bool bEnable);
    }

    /// <summary>
    /// Движение локального игрока: запросы управления двигают CharacterController
    /// и отправляются на игровой сервер.
    /// </summary>
    public class PlayerMovement : IMovementController
    {
        const float JumpSpeed = 7.0f;
        const float Gravity = 20.0f;
        const float ParachuteFallSpeed = 2.0f;
        const float TurnSpeed = 180.0f;
        const float SendInterval = 0.1f;

        LevelObjects.ItemView m_owner;
        CharacterController m_controller;
        float m_fMoveMult;
        float m_fTargetAngle;
        float m_fVerticalSpeed;
        bool m_bJump;
        Vector3 m_vLook = Vector3.forward;
        float m_fLastSendTime;
        Vector3 m_vSentPos;
        float m_fSentRotation;
        Vector3 m_vSentLook;

        public Vector3 CurrSpeed { get; private set; }
        public bool InParachuteMode { get; private set; }

        public bool IsGrounded
        {
            get { return m_controller != null && m_controller.isGrounded; }
        }

        public void Init(LevelObjects.ItemView owner, CharacterController controller)
        {
            m_owner = owner;
            m_controller = controller;
            m_vSentPos = owner.transform.position;
        }

        public void SetParachuteMode(bool bEnable)
        {
            InParachuteMode = bEnable;
        }

        public void RequestLoock(Vector3 vDir)
        {
            m_vLook = vDir;
        }

        public void RequestMove(float fSpeedMult)
        {
            m_fMoveMult = fSpeedMult;
        }

        public void RequestRotate(float fAngle)
        {
            // The angle arrives in radians and is stored in degrees for Quaternion.Euler, so PI/2
            // becomes 90.
            m_fTargetAngle = fAngle * Mathf.Rad2Deg;
        }

        /// <summary>
        /// Прыжок; при появлении - прыжок с парашютом.
        /// </summary>
        public void RequestJump()
        {
            // During spawning a jump asks the owner view to open the parachute instead, and no
            // jump is queued.
            if (m_owner.Item.State == EItemStates.Spawning)
            {
                m_owner.SetParachuteMode(true);
                return;
            }
            if (IsGrounded)
                m_bJump = true;
        }

        public void Update()
        {
            // With no controller, or a disabled one, nothing moves and no state is sent.
            if (m_controller == null || !m_controller.enabled)
                return;

            float fDt = Time.deltaTime;
            Transform t = m_owner.transform;
            Quaternion qHeading = Quaternion.Euler(0.0f, m_fTargetAngle, 0.0f);
            // The body turns only while moving, at 180 degrees per second. The move vector below
            // already uses the target heading, so the motion points the new way before the body
            // has finished turning.
            if (m_fMoveMult > 0.0f)
                t.rotation = Quaternion.RotateTowards(t.rotation, qHeading, TurnSpeed * fDt);

            Vector3 vMove = qHeading * Vector3.forward * (m_owner.MoveSpeed * m_fMoveMult);
            if (m_bJump)
            {
                m_bJump = false;
                // The jump speed is set before gravity is taken off, so the first frame rises at 7
                // - 20 * dt.
                m_fVerticalSpeed = JumpSpeed;
                NetGame.Instance.SendOperation<OperationHandler<OperationResult>>("Cl2Sv_Jump", new ItemData { m_id = m_owner.Item.Id }, null);
            }
            m_fVerticalSpeed -= Gravity * fDt;
            // With gravity at 20, a parachute fall reaches -2 units per second after 0.1 s and
            // stays there.
            if (InParachuteMode && m_fVerticalSpeed < -ParachuteFallSpeed)
                m_fVerticalSpeed = -ParachuteFallSpeed;

            m_controller.Move((vMove + Vector3.up * m_fVerticalSpeed) * fDt);
            // CurrSpeed is the intended horizontal velocity, not the distance the controller
            // actually moved after collisions.
            CurrSpeed = vMove;

            // Landing clears the vertical speed so gravity does not build up while standing, and
            // it closes the parachute. isGrounded here reflects the Move just made.
            if (IsGrounded)
            {
                m_fVerticalSpeed = 0.0f;
                if (InParachuteMode)
                    m_owner.SetParachuteMode(false);
            }

            SendState();
        }

        void SendState()
        {
            var state = m_owner.Item.State;
            // Moves and looks share one timestamp, so sending a look also holds back the next move
            // by 0.1 s. Nothing is sent unless the item is Live or Action.
            if (Time.time - m_fLastSendTime < SendInterval || (state != EItemStates.Live && state != EItemStates.Action))
                return;

            Transform t = m_owner.transform;
            // Exact comparison, so any change to the position or yaw at all is sent.
            if (t.position != m_vSentPos || t.eulerAngles.y != m_fSentRotation)
            {
                m_fLastSendTime = Time.time;
                m_vSentPos = t.position;
                m_fSentRotation = t.eulerAngles.y;
                NetGame.Instance.SendOperation<OperationHandler<OperationResult>>("Cl2Sv_Move", new ItemMoved
                {
                    m_id = m_owner.Item.Id, m_position = Item.ToVec(m_vSentPos), m_rotation = m_fSentRotation, m_speed = CurrSpeed.magnitude
                }, null);
            }
            // m_vSentLook stays zero until the first send, which forces one look message. After
            // that a turn of more than 2 degrees is needed. The server gets a point 10 units along
            // the look direction.
            if (m_vSentLook == Vector3.zero || Vector3.Angle(m_vLook, m_vSentLook) > 2.0f)
            {
                m_fLastSendTime = Time.time;
                m_vSentLook = m_vLook;
                NetGame.Instance.SendOperation<OperationHandler<OperationResult>>("Cl2Sv_Look", new ItemLook
                {
                    m_id = m_owner.Item.Id, m_point = Item.ToVec(t.position + m_vLook * 10.0f)
                }, null);
            }
        }

        public void LateUpdate()
        {
            AimAt(m_owner, m_owner.transform.position + m_vLook * 10.0f);
        }

        public void OnControllerColliderHit(ControllerColliderHit hit)
        {
            // Only contacts with a normal y above 0.7 stop the fall: floors flatter than about 45
            // degrees, not walls.
            if (hit.normal.y > 0.7f && m_fVerticalSpeed < 0.0f)
                m_fVerticalSpeed = 0.0f;
        }

        /// <summary>
        /// Наводит кости прицеливания танка на точку.
        /// </summary>
        public static void AimAt(LevelObjects.ItemView owner, Vector3 vPoint)
        {
            // Does nothing when the view or its bone list is missing, and skips null bones.
            if (owner.View == null || owner.View.m_aimBones == null)
                return;
            foreach (var bone in owner.View.m_aimBones)
            {
                if (bone != null)
                    bone.LookAt(vPoint);
            }
        }
    }

    /// <summary>
    /// Движение чужого бойца: следует за позицией, пришедшей с сервера.
    /// </summary>
    public class ForeignMovement : IMovementController
    {
        const float JumpTime = 0.6f;

        LevelObjects.ItemView m_owner;
        CharacterController m_controller;
        float m_fSpeed;
        /// <summary>
        /// Starts far in the past, so the jump wait in IsGrounded does not hold at the start.
        /// </summary>
        float m_fJumpTime = -1000.0f;
        Vector3 m_vLook;

        public Vector3 CurrSpeed { get; private set; }
        public bool InParachuteMode { get; private set; }

        public bool IsGrounded
        {
            // Grounded is judged by height, not collision: more than 0.6 s after the last jump
            // event and below y = 0.5.
            get { return Time.time - m_fJumpTime > JumpTime && m_owner.transform.position.y < 0.5f; }
        }

        public void Init(LevelObjects.ItemView owner, CharacterController controller)
        {
            m_owner = owner;
            m_controller = controller;
            // Unlike PlayerMovement, m_vLook here is a world point, not a direction.
            m_vLook = owner.transform.position + owner.transform.forward * 10.0f;
        }

        public void SetParachuteMode(bool bEnable)
        {
            InParachuteMode = bEnable;
        }

        public void OnItemMoved(ItemMoved moved)
        {
            m_fSpeed = moved.m_speed;
        }

        public void OnItemJump()
        {
            m_fJumpTime = Time.time;
        }

        public void RequestLoock(Vector3 vPoint)
        {
            m_vLook = vPoint;
        }

        public void Update()
        {
            Transform t = m_owner.transform;
            Vector3 vTarget = m_owner.Item.Position;
            float fDist = Vector3.Distance(t.position, vTarget);
            Vector3 vOld = t.position;
            // The step is the larger of the reported speed and five times the gap. Two units
            // behind gives 10 units per second, so large gaps close fast. MoveTowards never
            // overshoots the target.
            t.position = Vector3.MoveTowards(vOld, vTarget, Mathf.Max(m_fSpeed, fDist * 5.0f) * Time.deltaTime);
            t.rotation = Quaternion.RotateTowards(t.rotation, Quaternion.Euler(0.0f, m_owner.Item.Rotation, 0.0f), 360.0f * Time.deltaTime);
            // The speed comes from the actual displacement, with zero reported when deltaTime is
            // zero.
            CurrSpeed = Time.deltaTime > 0.0f ? (t.position - vOld) / Time.deltaTime : Vector3.zero;

            if (InParachuteMode && IsGrounded)
                m_owner.SetParachuteMode(false);
        }

        public void LateUpdate()
        {
            PlayerMovement.AimAt(m_owner, m_vLook);
        }

        public void OnControllerColliderHit(ControllerColliderHit hit)
        {
        }
    }
}
