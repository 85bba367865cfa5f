/*
 * Drives the visuals and sound of one weapon's fire: muzzle particles, tracer bullet particles,
 * laser-style line renderers and impact prefabs. Callers set MaxDist to size tracers and lines to
 * the shot range, call BeginFire once, call OnShoot for each shot, spawn hit or ground effects
 * from raycast hits, and call EndFire to stop. BeginFire and EndFire each start one coroutine per
 * line renderer. Both coroutines write widthMultiplier, so they can overlap on the same line if
 * fire ends less than 0.2 s after it began.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Utils;

namespace Core.Weapon
{
    public class WeaponViewEffect : MonoBehaviour
    {
        public bool m_synchWithShoot;
        public ParticleSystem[] m_particles;
        public SoundLooper m_sound;
        public ParticleSystem[] m_bullets;
        public LineRenderer[] m_lines;
        public bool m_localSpace = true;
        public bool m_linesFadeAnim;
        public bool m_linesStartAnim = true;
        public float m_linesEndAnimTime = 0.2f;
        public Transform m_groundExplosion;

        public bool InFire { get; private set; }

        /// <summary>
        /// Lifetime is distance divided by speed. For example, 50 units at a start speed of 100
        /// gives a lifetime of 0.5 s.
        /// </summary>
        public float MaxDist
        {
            set
            {
                foreach (ParticleSystem bullet in m_bullets)
                {
                    var main = bullet.main;
                    if(bullet.main.startSpeed.constant > 0)
                    {
                        main.startLifetimeMultiplier = value / bullet.main.startSpeed.constant;
                    }
                    else
                    {
                        var vel = bullet.velocityOverLifetime;
                        Vector3 forceVec = new Vector3(vel.x.constant, vel.y.constant, vel.z.constant);
                        main.startLifetimeMultiplier = value / forceVec.magnitude;
                    }
                }

                // Lines run along local +Z, so point 1 and every child of the line are moved to
                // the range distance.
                Vector3 vEnd = new Vector3(0, 0, value);
                foreach (LineRenderer line in m_lines)
                {
                    line.SetPosition(1, vEnd);
                    var te = line.transform;
                    for (int i = 0; i < te.childCount; ++i)
                    {
                        te.GetChild(i).localPosition = vEnd;
                    }
                }
            }
        }

        /// <summary>
        /// Sets InFire, and when start animation is enabled grows each line's width from 0 to 3
        /// over 0.2 s.
        /// </summary>
        public void BeginFire()
        {
            InFire = true;

            if (m_linesStartAnim)
            {
                foreach (LineRenderer line in m_lines)
                {
                    StartCoroutine(AnimateLaserStart(line));
                }
            }
        }
        /// <summary>
        /// Emits a random count taken from the first burst only. Unity's integer Random.Range
        /// excludes its maximum, so a burst of 3 to 5 emits 3 or 4 particles.
        /// </summary>
        public void OnShoot()
        {
            foreach (ParticleSystem particle in m_particles)
            {
                if (particle.emission.burstCount > 0)
                {
                    var burst = new ParticleSystem.Burst[particle.emission.burstCount];
                    particle.emission.GetBursts(burst);
                    var cnt = Random.Range((int) burst[0].minCount, (int) burst[0].maxCount);
                    particle.Emit(cnt);
                }
            }

            if (m_sound != null)
            {
                m_sound.PlayOnce();
            }
        }
        /// <summary>
        /// Spawns the shared factory's body prefab when chankId is 2 and its head prefab otherwise.
        /// It runs only when a ground explosion prefab is assigned, even though that prefab is not
        /// used here. The spawned effect faces the surface normal and is destroyed after 2 seconds.
        /// </summary>
        public void CreareHitEffect(int chankId, RaycastHit hit, Vector3 vRayDir)
        {
            if (m_groundExplosion)
            {
                Transform explosion = null;
                if (chankId == 2)
                {
                    explosion = Instantiate<Transform>(LevelObjects.Factory.Instance.m_hitEffectBody);
                }
                else
                {
                    explosion = Instantiate<Transform>(LevelObjects.Factory.Instance.m_hitEffectHead);
                }

                explosion.position = hit.point;
                explosion.forward = hit.normal;
                Destroy(explosion.gameObject, 2);
            }
        }
        public void CreareGroundEffect(RaycastHit hit, Vector3 vRayDir)
        {
            if (m_groundExplosion)
            {
                Transform explosion = Instantiate<Transform>(m_groundExplosion);
                explosion.position = hit.point;
                explosion.forward = hit.normal;
                Destroy(explosion.gameObject, 2);
            }
        }
        /// <summary>
        /// StopEmitting lets particles already alive finish their lifetime instead of vanishing.
        /// The returned value is always 2 seconds.
        /// </summary>
        public float EndFire()
        {
            InFire = false;
            float fRet = 0;

            foreach (ParticleSystem particle in m_particles)
            {
                if(fRet < particle.main.duration)
                {
                    fRet = particle.main.duration;
                }
                particle.Stop(false, ParticleSystemStopBehavior.StopEmitting);
            }

            if (m_sound != null)
            {
                m_sound.Stop();
            }

            foreach (LineRenderer line in m_lines)
            {
                StartCoroutine(AnimateLaserEnd(line));
            }

            return 2.0f;
        }

        /// <summary>
        /// The width rises linearly, for example to 1.5 at 0.1 s. The last frame can overshoot 3
        /// slightly before the loop exits.
        /// </summary>
        IEnumerator AnimateLaserStart(LineRenderer laser)
        {
            var timeStart = Time.time;
            while (true)
            {
                // 0 -> 3
                laser.widthMultiplier = (Time.time - timeStart)/0.2f*3;
                if (Time.time - timeStart > 0.2f)
                {
                    break;
                }
                yield return null;
            }
            laser.SetPosition(1, Vector3.zero);
        }
        /// <summary>
        /// Waits one frame before animating. It then either shrinks the width from 1 toward 0 or
        /// fades the material's _Alpha over m_linesEndAnimTime; with 0.2 s, both reach 0.75 at 0.05
        /// s.
        /// </summary>
        IEnumerator AnimateLaserEnd(LineRenderer laser)
        {
            var timeStart = Time.time;
            yield return null;
            int alphaId = Shader.PropertyToID("_Alpha");
            while (true)
            {
                var timedif = Time.time - timeStart;
                if (timedif > 0 && !m_linesFadeAnim)
                {
                    laser.widthMultiplier = 1 - timedif / m_linesEndAnimTime;
                }
                else if (timedif > 0 && m_linesFadeAnim)
                {
                    laser.material.SetFloat(alphaId, 1 - timedif / m_linesEndAnimTime);
                }
                if (Time.time - timeStart > m_linesEndAnimTime)
                {
                    break;
                }
                yield return null;
            }
            // Resets the end point and alpha so the line starts collapsed and fully opaque the
            // next time fire begins.
            laser.SetPosition(1, Vector3.zero);
            laser.material.SetFloat(alphaId, 1);
        }
    }
}
