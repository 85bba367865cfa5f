/*
 * Base view for spawned interactors. On start it spawns its optional effect through the factory
 * for 3 seconds, then calls OnStart so subclasses can hook in.
 */
using UnityEngine;

namespace LevelObjects
{
	public class InteractorView: MonoBehaviour
	{
		public Transform m_effect;

		/// <summary>
		/// Идентификатор интерактора = типу предмета!
		/// </summary>
		public int InteractorId
		{
			get;
			set;
		}
		public int InstanceId
		{
			get;
			set;
		}

		private void Start()
		{
			if(m_effect != null)
			{
				Factory.Instance.SpawnEffect(m_effect, transform.position, transform.rotation, 3);
			}
			OnStart();
		}
		protected virtual void OnStart()
		{
		}
	}
}
