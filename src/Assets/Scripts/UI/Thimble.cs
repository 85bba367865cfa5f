/*
 * Raises the assignable onClick event whenever this object receives a mouse press.
 */
using UnityEngine;

namespace UI {
	public class Thimble : MonoBehaviour {

        public UnityEngine.Events.UnityEvent                onClick;

		public void OnMouseDown()
		{
			onClick.Invoke();
		}
	}
}
