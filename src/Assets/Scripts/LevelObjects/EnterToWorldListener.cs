/*
 * On start, reports world loading as complete to the game, then destroys its own GameObject.
 */
using UnityEngine;

namespace LevelObjects
{
	public class EnterToWorldListener : MonoBehaviour
	{
		void Start()
		{
			Core.Game.Instance.OnLoadingWorldComplite();
			EntryPoint.AppEntry.DestroyGameObject(gameObject, 0);
		}
	}
}
