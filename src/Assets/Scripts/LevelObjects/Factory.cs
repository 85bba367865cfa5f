/*
 * Spawns level objects, interactors, bullets, effects and tank views from prefab arrays set on an
 * asset. Instance lazily loads the ObjectsFactory resource, or creates a blank instance if none is
 * found, and runs Init once. Init builds the two object pools and the name-to-ObjectInfo map that
 * InstanceObject reads. Bullets and effects go through the pools, everything else through plain
 * Instantiate. Cleanup empties both pools and replaces them with fresh ones.
 */
using System.Collections.Generic;
using UnityEngine;
using MMO.Client.Unity.World;
using MMO.Client.Unity;
using MMO.Client.Unity.Items;
using EntryPoint;
using Core.Weapon;

namespace LevelObjects
{
	public class Factory: ScriptableObject, IPoolObjectsFactory
	{
		public ObjectInfo[] m_arObjects;
		public Sprite[]		m_weaponSprites;
		public Transform[] m_bullets;
		public InteractorView[] m_interactors;
		public TankView[] m_tanks;
		public AudioClip m_audioButton;
		public Transform m_respShieldEffect;
		public WeaponController[] m_weapons;
		public EmojiInfo[] m_emoji;
		public Weapon m_weaponInLevelView;
		public Transform m_hitEffectBody;
		public Transform m_hitEffectHead;
		
		//Pools:
		Utils.ObjectsPool m_effectsPool = null;
		Utils.ObjectsPool m_bulletsPool = null;

		/// <summary>
		/// Filled by Init from m_arObjects. When a name repeats, the first entry is kept and the
		/// later one is logged.
		/// </summary>
		Dictionary<string, ObjectInfo> m_arName2Obj = new Dictionary<string, ObjectInfo>();
		static Factory s_factory = null;

		public static Factory Instance
		{
			get
			{
				if (s_factory == null)
				{
					s_factory = Resources.Load("ObjectsFactory") as Factory;
					if (s_factory == null)
					{
						s_factory = ScriptableObject.CreateInstance<Factory>();
					}

					// Init runs only here, on first access, so the pools and the name map exist
					// before any spawn method is used.
					s_factory.Init();
				}
				return s_factory;
			}
		}

		protected void Init()
		{
			m_effectsPool = new Utils.ObjectsPool(null);

			m_bulletsPool = new Utils.ObjectsPool(null);
			

			foreach (ObjectInfo scriptInfo in m_arObjects)
			{
				if (m_arName2Obj.ContainsKey(scriptInfo.m_strName))
				{
					Debug.LogError("Dublicate object name! - " + scriptInfo.m_strName);
					continue;
				}

				m_arName2Obj.Add(scriptInfo.m_strName, scriptInfo);
			}
		}

		/// <summary>
		/// Outside Clean method for generic object factory.
		/// </summary>
		public void Cleanup()
		{
			if (m_effectsPool != null)
			{
				m_effectsPool.Cleanup();
			}

			if (m_bulletsPool != null)
			{
				m_bulletsPool.Cleanup();
			}

			// The pools are recreated after cleanup, so spawning keeps working after Cleanup.
			m_effectsPool = new Utils.ObjectsPool(null);

			m_bulletsPool = new Utils.ObjectsPool(null);
		}

		public Sprite GetWeaponSprite(int iWeaponId)
		{
			// The index is not checked, so iWeaponId must lie within m_weaponSprites.
			return m_weaponSprites[iWeaponId];
		}

		public void DumpPoolInfo()
		{
			// Logs the number of bullets in use, then walks every pooled bullet and reports
			// entries that are null or have no ItemView.
			Debug.Log("Count:" + m_bulletsPool.ObjectsUsed.ToString());
            foreach (string key in m_bulletsPool.Pool.Keys)
            {
                foreach (Utils.ObjectInPool o in m_bulletsPool.Pool[key])
                {
					if (o == null)
					{
						Debug.Log("NULLABLE OBJECT FOUND!");
						continue;
					}

					var com = o.GetComponent<ItemView>();
					if(com == null)
					{
						Debug.Log("LevelObjects.ItemView = null OBJECT FOUND!" );
						continue;
					}
                }
            }
		}

		public InteractorView InstanceInteractor(int iInteratorId, int iInstanceId, Transform parent)
		{
			// Returns null when the id is past the end of the array or its slot is empty.
			if (m_interactors.Length <= iInteratorId || m_interactors[iInteratorId] == null)
			{
				return null;
			}

			// Spawns at the parent's world pose and then reparents, so the interactor keeps that
			// pose.
			var interactor = Instantiate<InteractorView>(m_interactors[iInteratorId], parent.position, parent.rotation);
			interactor.transform.parent = parent;
			interactor.InstanceId = iInstanceId;
			interactor.InteractorId = iInteratorId;
			return interactor;
		}

		public Transform InstanceBullet(int iBulletId, Vector3 vPos)
		{
			return InstanceBullet(iBulletId, vPos, Quaternion.identity);
		}
		public Transform InstanceBullet(int iBulletId, Vector3 vPos, Quaternion qRol)
		{
			// The bullet prefab must carry an ObjectInPool component, because the pool works with
			// that component.
			return m_bulletsPool.Instantiate(m_bullets[iBulletId].GetComponent<Utils.ObjectInPool>(), vPos, qRol).transform;
		}

		public Transform InstanceObject(string strName, Vector3 vPos)
		{
			return InstanceObject(strName, vPos, Quaternion.identity);
		}

		public Transform InstanceObject(string strName, Vector3 vPos, Quaternion qRol)
		{
			// Indexing the dictionary throws KeyNotFoundException for a name that was not in
			// m_arObjects.
			ObjectInfo objInfo = m_arName2Obj[strName];

			var newObject = Instantiate<Transform>(objInfo.m_prefab, vPos, qRol);
			// New objects are parented under the rules object when one exists; otherwise they stay
			// at the scene root.
			if (Core.Game.Instance.Rules != null)
			{
				newObject.parent = Core.Game.Instance.Rules.transform;
			}
			
			return newObject;
		}

		/// <summary>
		/// Спавн визуального эффекта
		/// </summary>
		public Utils.ObjectInPool SpawnEffect(string strPrefabName, Transform where)
		{
			// Squared distance avoids a square root. 8100 is 90 squared, so effects more than 90
			// units from the local player are not spawned and null is returned.
			var objDistance = Vector3.SqrMagnitude(where.position - Core.Game.Instance.LocalPlayerPos);
			
			// Эффект не отобразится, если слишком далеко
			if (objDistance > 8100)
				return null;

			var effect = m_effectsPool.Instantiate(strPrefabName, where);

			// Every child particle system is played on each spawn, so an instance reused from the
			// pool starts its particles again.
			var particles = effect.GetComponentsInChildren<ParticleSystem>();
			foreach (var particle in particles)
			{
				particle.Play();
			}
			return effect;
		}

		public Utils.ObjectInPool SpawnEffect(Transform prefab, Transform where)
		{
			var objDistance = Vector3.SqrMagnitude(where.position - Core.Game.Instance.LocalPlayerPos);

			// Эффект не отобразится, если слишком далеко
			if (objDistance > 8100)
				return null;

			var effect = m_effectsPool.Instantiate(prefab.GetComponent<Utils.ObjectInPool>(), where);

			var particles = effect.GetComponentsInChildren<ParticleSystem>();
			foreach (var particle in particles)
			{
				particle.Play();
			}
			return effect;
		}

		public Utils.ObjectInPool SpawnEffect(Transform prefab, Vector3 vPos, Quaternion qRol, float fNotUseTime)
		{
			var objDistance = Vector3.SqrMagnitude(vPos - Core.Game.Instance.LocalPlayerPos);

			// Эффект не отобразится, если слишком далеко
			if (objDistance > 8100)
				return null;

			var effect = m_effectsPool.Instantiate(prefab.GetComponent<Utils.ObjectInPool>(), vPos, qRol);

			var particles = effect.GetComponentsInChildren<ParticleSystem>();
			foreach (var particle in particles)
			{
				particle.Play();
			}
			// SetNoUse is only called for a positive time; zero or a negative time leaves the
			// effect as the pool returned it.
			if (fNotUseTime > 0)
			{
				effect.SetNoUse(fNotUseTime);
			}
			return effect;
		}

		public TankView InstanceTankView(int iId, Transform parent)
		{
			TankView view = null;
			// Falls back to the first tank prefab when the id is out of range or its slot is
			// empty. For example, iId 5 with three tanks uses m_tanks[0].
			if (m_tanks.Length <= iId)
			{
				view = m_tanks[0];
			}
			else if(m_tanks[iId] == null)
			{
				view = m_tanks[0];
			}
			else
			{
				view = m_tanks[iId];
			}

			var newView = Instantiate<TankView>(view, parent.position, parent.rotation);
			newView.transform.parent = parent;
			// Local position and rotation are reset after parenting, so the view sits exactly on
			// the parent.
			newView.transform.localPosition = Vector3.zero;
			newView.transform.localRotation = Quaternion.identity;
			return newView;
		}

		public EmojiInfo? FindEmoji(string tag)
		{
			// Returns the first entry whose tag matches, or null if none does.
			foreach(EmojiInfo info in m_emoji)
			{
				if(info.m_tag == tag)
				{
					return info;
				}
			}

			return null;
		}
	}
}
