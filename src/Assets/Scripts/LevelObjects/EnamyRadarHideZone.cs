/*
 * Two level components. EnamyRadarHideZone makes its required BoxCollider a trigger, calls
 * HideFromRadar(true) on any entering collider that has an ItemView, and calls
 * HideFromRadar(false) when it leaves. EnamyRadarView blinks its MeshRenderer for as long as it
 * lives.
 */
using MMO.Client.Unity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LevelObjects
{
	[RequireComponent(typeof(BoxCollider))]
	public class EnamyRadarHideZone : MonoBehaviour
	{
		void Start()
		{
			var bc = GetComponent<BoxCollider>();
			bc.isTrigger = true;
		}

		void OnTriggerEnter(Collider col)
		{
			ItemView view = col.GetComponent<ItemView>();
			if(view == null)
			{
				return;
			}

			view.HideFromRadar(true);
		}

		void OnTriggerExit(Collider col)
		{
			ItemView view = col.GetComponent<ItemView>();
			if (view == null)
			{
				return;
			}

			view.HideFromRadar(false);
		}
	}



	public class EnamyRadarView: MonoBehaviour
	{
		void Start()
		{
			StartCoroutine(AnimateView());
		}

		/// <summary>
		/// Runs endlessly: the renderer keeps its current state for 0.5 s, is hidden for 5 s, then
		/// is shown again.
		/// </summary>
		IEnumerator AnimateView()
		{
			while(true)
			{
				yield return new WaitForSeconds(0.5f);
				GetComponent<MeshRenderer>().enabled = false;
				yield return new WaitForSeconds(5f);
				GetComponent<MeshRenderer>().enabled = true;
			}
		}
	}
}
