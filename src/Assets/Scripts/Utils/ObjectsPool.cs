/*
 * Reuses Unity objects, grouped by prefab name. Instantiate hands out a free instance of that name
 * or creates one from a prefab or through the factory, then marks it InUse and activates it.
 * ObjectInPool returns itself by clearing InUse and deactivating: after m_lifeTime on each enable,
 * or after the time given to SetNoUse. Whether an object is free depends only on InUse. Destroyed
 * entries are dropped on the next lookup.
 */
using System.Collections.Generic;
using MMO.Client.Unity.World;
using UnityEngine;

namespace Utils
{
    /// <summary>
    /// Объект пула: после использования выключается и ждёт повторной выдачи.
    /// </summary>
    public class ObjectInPool : MonoBehaviour
    {
        public float m_lifeTime;

        public bool InUse { get; set; }

        void OnEnable()
        {
            // OnEnable runs on every reuse, so a positive lifetime restarts the return timer each
            // time. With zero, the object only returns through SetNoUse.
            if (m_lifeTime > 0.0f)
                SetNoUse(m_lifeTime);
        }

        public void SetNoUse(float fTime)
        {
            // Only the latest timer counts: SetNoUse(5) followed by SetNoUse(1) returns the object
            // after 1 s.
            CancelInvoke("ReturnToPool");
            Invoke("ReturnToPool", fTime);
        }

        void ReturnToPool()
        {
            InUse = false;
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Пул объектов по имени префаба.
    /// </summary>
    public class ObjectsPool
    {
        readonly IPoolObjectsFactory m_factory;

        public Dictionary<string, List<ObjectInPool>> Pool = new Dictionary<string, List<ObjectInPool>>();

        public int ObjectsUsed
        {
            get
            {
                int iCount = 0;
                foreach (var list in Pool.Values)
                {
                    foreach (var o in list)
                    {
                        if (o != null && o.InUse)
                            iCount++;
                    }
                }
                return iCount;
            }
        }

        public ObjectsPool(IPoolObjectsFactory factory)
        {
            m_factory = factory;
        }

        public ObjectInPool Instantiate(ObjectInPool prefab, Vector3 vPos, Quaternion qRol)
        {
            // Lookup and storage use the prefab's name, not the clone's own name, so later calls
            // with the same prefab find this instance.
            var o = TakeFree(prefab.name);
            if (o == null)
            {
                o = Object.Instantiate(prefab, vPos, qRol);
                Add(prefab.name, o);
            }
            else
            {
                o.transform.position = vPos;
                o.transform.rotation = qRol;
            }
            o.InUse = true;
            // Activation comes after InUse is set, and it starts the lifetime timer through
            // OnEnable.
            o.gameObject.SetActive(true);
            return o;
        }

        public ObjectInPool Instantiate(ObjectInPool prefab, Transform where)
        {
            var o = Instantiate(prefab, where.position, where.rotation);
            // The world pose is kept, so the object stays at where's position under its new
            // parent.
            o.transform.SetParent(where, true);
            return o;
        }

        public ObjectInPool Instantiate(string strPrefabName, Transform where)
        {
            var o = TakeFree(strPrefabName);
            // With no free instance and no factory, the method returns null.
            if (o == null && m_factory != null)
            {
                o = m_factory.InstanceObject(strPrefabName, where.position, where.rotation).GetComponent<ObjectInPool>();
                Add(strPrefabName, o);
            }
            if (o == null)
                return null;
            // Parents without keeping the world pose, then zeroes the local pose, so the object
            // sits exactly at where.
            o.transform.SetParent(where, false);
            o.transform.localPosition = Vector3.zero;
            o.transform.localRotation = Quaternion.identity;
            o.InUse = true;
            o.gameObject.SetActive(true);
            return o;
        }

        public void Cleanup()
        {
            foreach (var list in Pool.Values)
            {
                foreach (var o in list)
                {
                    if (o != null)
                        Object.Destroy(o.gameObject);
                }
            }
            // Destroys every pooled object, including those in use, and forgets all names.
            Pool.Clear();
        }

        ObjectInPool TakeFree(string strName)
        {
            List<ObjectInPool> list;
            if (!Pool.TryGetValue(strName, out list))
                return null;
            // Unity's null check also matches destroyed objects, so destroyed instances are
            // removed here.
            list.RemoveAll(o => o == null);
            // Returns the first free instance in insertion order, or null when all are in use.
            return list.Find(o => !o.InUse);
        }

        void Add(string strName, ObjectInPool o)
        {
            List<ObjectInPool> list;
            if (!Pool.TryGetValue(strName, out list))
                Pool[strName] = list = new List<ObjectInPool>();
            list.Add(o);
        }
    }
}
