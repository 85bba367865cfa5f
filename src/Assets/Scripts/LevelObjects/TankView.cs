/*
 * Holds inspector-set references to a tank model's body, animator, weapon slots and parts.
 * IsVisible reads the body renderer cached in Start and reports false before Start runs or when
 * the body has no renderer. HideBody, EnableParticles and GetWeaponSlot act on these references.
 */
using UnityEngine;


using Core.Weapon;

namespace LevelObjects
{
    public class TankView : MonoBehaviour
    {
        public Transform m_body;
        public Renderer m_bodyRenderer;
        public AudioClip m_audioMove;
        public Transform m_addBulletEffect;
		public Animator m_animator;

        public WeaponSlot[] m_weaponSlots;

        public Transform[] m_aimBones;
        public WeaponSlot m_activeWeapon;

        public Transform[] m_bodyView;

        private Renderer m_viewRenderer;

        public bool IsVisible
        {
            get
            {
                if (m_viewRenderer == null)
                {
                    return false;
                }
                return m_viewRenderer.isVisible;
            }
        }

        /// <summary>
        /// Only the layer differs between hiding and showing. Both cases keep the skinned meshes
        /// updating off screen and set the animator to always animate, and every body part needs a
        /// SkinnedMeshRenderer.
        /// </summary>
        public void HideBody(bool hide)
        {
            foreach (Transform v in m_bodyView)
            {
                v.gameObject.layer = (hide ? 9 : 0);
                var render = v.GetComponent<SkinnedMeshRenderer>();
                render.updateWhenOffscreen = true;
                m_animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
                
            }
        }

        void Start()
        {
            m_viewRenderer = m_body.GetComponent<Renderer>();
        }

        /// <summary>
        /// Only direct children that carry a ParticleSystem are switched, by activating or
        /// deactivating their objects.
        /// </summary>
        public void EnableParticles(bool bEnable)
        {
            for (int i = 0; i < this.transform.childCount; ++i)
            {
                ParticleSystem particleSystem = this.transform.GetChild(i).GetComponent<ParticleSystem>();

                if (particleSystem != null)
                {
                    particleSystem.gameObject.SetActive(bEnable);
                }
            }
        }


        /// <summary>
        /// Linear search returning the first slot whose Type equals the given number, or null if
        /// none matches; Player passes its slot index here.
        /// </summary>
        public WeaponSlot GetWeaponSlot(int type)
        {
            foreach (WeaponSlot slot in m_weaponSlots)
            {
                if ((int)slot.Type == type)
                {
                    return slot;
                }
            }

            return null;
        }
    }
}
