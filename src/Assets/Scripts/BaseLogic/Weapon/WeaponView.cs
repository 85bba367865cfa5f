/*
 * Animates a weapon model while it fires. BeginFire starts a looping coroutine, PlayFireAnimation
 * plays one non-looping cycle, and EndFire stops all coroutines and resets the model's local
 * position. m_animType selects the animation: recoil along local x, a spinning saw child, a
 * rotating element, or particle children that start hidden and are toggled by SetModuleActive.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Utils;

namespace Core.Weapon
{
    public class WeaponView : MonoBehaviour
    {
        public Transform            m_bulletSpawnPoint;
        public EWeaponAnimationType m_animType;
        public float                m_animationPower;
        public float                m_animationTime;
        public Transform            m_animationElement;
        public Transform            m_reflectModel;


        private ParticleSystem[]    m_arParticles;

        /// <summary>
        /// Particle children are collected only for the PARTICLES type; SetModuleActive loops over
        /// m_arParticles, so it needs Start to have run on a PARTICLES view.
        /// </summary>
        private void Start()
        {
            if (m_animType == EWeaponAnimationType.PARTICLES)
            {
                m_arParticles = m_animationElement.GetComponentsInChildren<ParticleSystem>();

                foreach (var particle in m_arParticles)
                {
                    particle.gameObject.SetActive(false);
                    particle.enableEmission = false;
                }
            }
        }

        /// <summary>
        /// When isRigth is true, the model is mirrored by flipping its local z scale.
        /// </summary>
        public void Init(bool isRigth)
        {
            if (m_reflectModel != null && isRigth)
            {
                m_reflectModel.localScale = new Vector3(1, 1, -1);
            }
        }

        public void BeginFire()
        {
            StartCoroutine(AnimateFire(true));
        }
        public void EndFire()
        {
            StopAllCoroutines();
            transform.localPosition = Vector3.zero;
        }
        public void PlayFireAnimation()
        {
            StartCoroutine(AnimateFire(false));
        }

        public void SetModuleActive(bool active)
        {
            if (active)
            {
                foreach (var particle in m_arParticles)
                {
                    particle.gameObject.SetActive(true);
                    particle.enableEmission = true;
                }
            }
            else
            {
                // Turning off only stops emission and keeps the objects active, so live particles
                // finish.
                foreach (var particle in m_arParticles)
                {
                    particle.enableEmission = false;
                }
            }
        }

        private IEnumerator AnimateFire(bool loop)
        {
            // Waits one frame before animating.
            yield return null;
            if (m_animType == EWeaponAnimationType.MOVE_BACK)
            {
                Vector3 offset = new Vector3(m_animationPower, 0, 0);
                float startTime = Time.time;
                while (true)
                {
                    // PingPong moves the model out to m_animationPower and back over twice
                    // m_animationTime. For example, with a time of 0.1 the full offset is reached
                    // at 0.1 s, and a single shot stops just after 0.2 s.
                    transform.localPosition = Vector3.Lerp(Vector3.zero, offset,
                        Mathf.PingPong(Time.time - startTime, m_animationTime) / m_animationTime);
                    if (!loop && Time.time - startTime > m_animationTime * 2)
                    {
                        break;
                    }
                    yield return null;
                }
            }

            if (m_animType == EWeaponAnimationType.SAW)
            {
                Transform saw = m_animationElement.GetChild(0);
                // Here m_animationTime is the spin speed in degrees per second. This loop has no
                // exit, so it stops only through EndFire's StopAllCoroutines or when the object is
                // disabled.
                while (true)
                {
                    saw.localRotation = Quaternion.Euler(0, 0, -Time.time * m_animationTime);

                    yield return null;
                }
            }

            if (m_animType == EWeaponAnimationType.ROTATE)
            {
                // Only looping calls rotate the element; a single shot of the ROTATE type does
                // nothing.
                while (loop)
                {
                    m_animationElement.localRotation = Quaternion.Euler(Time.time * m_animationTime, 0, 0);
                    yield return null;
                }
            }
        }

    }
}
