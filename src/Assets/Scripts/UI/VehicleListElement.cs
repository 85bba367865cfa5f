/*
 * One entry in the vehicle list. Init stores the vehicle record, creates its tank view under the
 * pivot's parent with particles turned off, and marks the entry active if the reception client
 * holds an item for that vehicle. Each LateUpdate spins active tanks. It also eases the view's
 * scale and position: small, just below the pivot's parent, when not selected; large, in front of
 * the main camera, when selected.
 */
using Core;
using LevelObjects;
using MMO.Client.Unity;
using MMO.Common.World.Rules;
using StaticData;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public class VehicleListElement : MonoBehaviour
	{
		public Transform m_viewPivot;
		public Button m_startBtn;
		public Transform m_firstElement;
		public Transform m_endElement;

		TankView m_view;
		bool m_bIsActive;

		public bool IsActive
		{
			get
			{
				return m_bIsActive;
			}
			set
			{
				m_bIsActive = value;
			}
		}

		VehicleList m_owner;
		bool m_bIsSelected;

		public Button StartBtn { get { return m_startBtn; } }

		public Vector3 ViewPos
		{
			get
			{
				return m_viewPivot.position;
			}
		}

		public vehicle Record { get; private set; }

		public void Init(vehicle record, VehicleList owner)
		{
			m_owner = owner;
			Record = record;

			m_view = LevelObjects.Factory.Instance.InstanceTankView((int)Record.id, m_viewPivot.parent);
			m_view.EnableParticles(false);

			foreach(StaticData.item item in Reseption.RcClient.Instance.Rc.Items)
			{
				// Items are matched to the vehicle by vehicle_id, and the loop stops at the first
				// match. Init only ever sets the flag to true.
				if(item.vehicle_id.Value == record.id.Value)
				{
					m_bIsActive = true;
					break;
				}
			}
		}

		public void SetSelected(bool bSelected)
		{
			m_bIsSelected = bSelected;
		}

		// Use this for initialization
		void Start()
		{

		}

		// Update is called once per frame
		void LateUpdate()
		{
			if(m_view == null)
				return;

			if(m_bIsActive)
			{
				// The view turns 35 degrees per second around its Y axis, whatever the frame rate.
				m_view.transform.localRotation = m_view.transform.localRotation * Quaternion.Euler(0, 35 * Time.deltaTime, 0);
			}

			if(!m_bIsSelected)
			{
				// The scale eases toward 70 with a factor of deltaTime times 20, while the
				// position is set directly every frame.
				m_view.transform.localScale = Vector3.Lerp(m_view.transform.localScale, new Vector3(70, 70, 70), Time.deltaTime * 20);
				m_view.transform.position = m_viewPivot.parent.position + new Vector3(0, -1, 0);
			}
			else
			{
				m_view.transform.localScale = Vector3.Lerp(m_view.transform.localScale, new Vector3(120, 120, 120), Time.deltaTime * 6);
				// The offset is added along world axes, so it does not follow the camera's
				// rotation.
				m_view.transform.position = Camera.main.transform.position + new Vector3(0, -2, 18);
			}
		}
	}
}
