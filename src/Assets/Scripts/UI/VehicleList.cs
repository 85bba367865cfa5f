/*
 * Holds the scene references for the vehicle selection screen. These cover the scroll content and
 * row prefab, the start, buy, ready and group buttons, the price text, four stat bars with their
 * values, and the processing, messages and buy-money overlays. It also declares the current
 * selection, the row list and an audio source.
 */
using System.Collections.Generic;
using Core;
using EntryPoint;
using LevelObjects;
using MMO.Client.Unity.Reseption;
using StaticData;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public class VehicleList : MonoBehaviour
	{
		public RectTransform m_content;
		public VehicleListElement m_elementPrefab;
		public SelectCharacterScreen m_root;
		public Button m_startBtn;
		public Button m_buyBtn;
		public Text m_tankPrice; // Стоимость
		public Transform m_processingScreen;
		public Material m_disableMat;
		public ScrollRect m_rect;
		public Transform m_buyMoneyDlgPref;
		public Button m_readyBtn;
		public Button m_notReadyBtn;
		public Button m_startGroupBtn;
		public Transform m_ready;
		public Image m_rpHpFill;
		public Text m_rpHpValue;
		public Image m_rpSpeedFill;
		public Text m_rpSpeedValue;
		public Image m_rpAttackSpeedFill;
		public Text m_rpAttackSpeedValue;
		public Image m_rpDamageFill;
		public Text m_rpDamageValue;
		public Transform m_messagesView;
		/// <summary>
		/// The row currently selected in the list.
		/// </summary>
		private VehicleListElement m_currentSelected;
		/// <summary>
		/// The list is created with the object, so it is empty but not null before any rows are
		/// added.
		/// </summary>
		List<VehicleListElement> m_arList = new List<VehicleListElement>();
		AudioSource m_audio;
	}
}
