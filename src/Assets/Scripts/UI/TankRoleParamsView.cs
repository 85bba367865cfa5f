/*
 * Draws four stat bars for CurrVehicle and overlays its difference from DiffVehicle. Both
 * properties must be set before UpdateView runs. UpdateView turns each stat into a fillAmount
 * using a fixed scale, 5000 for hardness and 200 for the other stats. UpdateDiff then shows a
 * green gain or a red loss overlay. A gold multiplier badge appears only when the current vehicle
 * has gold_mult.
 */
using StaticData;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public class TankRoleParamsView : MonoBehaviour
	{
		public Image m_rpHpFill;
		public Image m_rpHpFillAdd;
		public Image m_rpHpFillSub;
		public Text m_rpHpValue;
		public Text m_rpHpValueAdd;

		public Image m_rpSpeedFill;
		public Image m_rpSpeedFillAdd;
		public Image m_rpSpeedFillSub;
		public Text m_rpSpeedValue;
		public Text m_rpSpeedValueAdd;

		public Image m_rpAttackSpeedFill;
		public Image m_rpAttackSpeedFillAdd;
		public Image m_rpAttackSpeedFillSub;
		public Text m_rpAttackSpeedValue;
		public Text m_rpAttackSpeedValueAdd;

		public Image m_rpDamageFill;
		public Image m_rpDamageFillAdd;
		public Image m_rpDamageFillSub;
		public Text m_rpDamageValue;
		public Text m_rpDamageValueAdd;

		public Text m_bonusX;
		public Transform m_bonusView;

		public vehicle CurrVehicle { get; set; }
		public vehicle DiffVehicle { get; set; }

		void Start()
		{

		}

		/// <summary>
		/// A positive iVal means the current vehicle is higher. Example: current speed 120 and
		/// compare speed 80 give iVal 40, fNormVal 0.4, fillSub 0.6 and green "+40". Current 80 and
		/// compare 120 give iVal -40, fNormVal 0.6, fillAdd 0.6 and red "-40". Zero hides the
		/// overlays and the text.
		/// </summary>
		void UpdateDiff(Image fillAdd, Image fillSub, Text addText, float fNormVal, int iVal)
		{
			if (iVal > 0)
			{
				fillAdd.gameObject.SetActive(false);
				fillSub.gameObject.SetActive(true);
				addText.gameObject.SetActive(true);
				fillSub.fillAmount = 1.0f - fNormVal;
				addText.text = "+" + iVal.ToString();
				addText.color = Color.green;
			}
			else if (iVal < 0)
			{
				fillAdd.gameObject.SetActive(true);
				fillSub.gameObject.SetActive(false);
				addText.gameObject.SetActive(true);
				fillAdd.fillAmount = fNormVal;
				// The value is negated so the text shows one minus sign, not "--40".
				addText.text = "-" + (-iVal).ToString();
				addText.color = Color.red;
			}
			else
			{
				fillAdd.gameObject.SetActive(false);
				fillSub.gameObject.SetActive(false);
				addText.gameObject.SetActive(false);
			}
		}

		public void UpdateView()
		{
			// Unity clamps fillAmount to the range 0 to 1, so a hardness above 5000 shows a full
			// bar while the text still shows the real number.
			m_rpHpFill.fillAmount = CurrVehicle.hardness.Value / 5000.0f;
			m_rpHpValue.text = CurrVehicle.hardness.Value.ToString();

			m_rpDamageFill.fillAmount = CurrVehicle.damage.Value / 200.0f;
			m_rpDamageValue.text = CurrVehicle.damage.Value.ToString();
			m_rpSpeedFill.fillAmount = CurrVehicle.speed.Value / 200.0f;
			m_rpSpeedValue.text = CurrVehicle.speed.Value.ToString();
			m_rpAttackSpeedFill.fillAmount = CurrVehicle.attackspeed.Value / 200.0f;
			m_rpAttackSpeedValue.text = CurrVehicle.attackspeed.Value.ToString();

			// Each difference is current minus compare, so it is positive when the current vehicle
			// is stronger in that stat.
			int hp = CurrVehicle.hardness.Value - DiffVehicle.hardness.Value;
			int speed = CurrVehicle.speed.Value - DiffVehicle.speed.Value;
			int atackSpeed = CurrVehicle.attackspeed.Value - DiffVehicle.attackspeed.Value;
			int damage = CurrVehicle.damage.Value - DiffVehicle.damage.Value;

			UpdateDiff(m_rpHpFillAdd, m_rpHpFillSub, m_rpHpValueAdd, DiffVehicle.hardness.Value / 5000.0f, hp);
			UpdateDiff(m_rpSpeedFillAdd, m_rpSpeedFillSub, m_rpSpeedValueAdd, DiffVehicle.speed.Value / 200.0f, speed);
			UpdateDiff(m_rpAttackSpeedFillAdd, m_rpAttackSpeedFillSub, m_rpAttackSpeedValueAdd, DiffVehicle.attackspeed.Value / 200.0f, atackSpeed);
			UpdateDiff(m_rpDamageFillAdd, m_rpDamageFillSub, m_rpDamageValueAdd, DiffVehicle.damage.Value / 200.0f, damage);
			if (CurrVehicle.gold_mult != null)
			{
				m_bonusX.text = "x" + CurrVehicle.gold_mult.Value.ToString();
				m_bonusView.gameObject.SetActive(true);
			}
			else
			{
				m_bonusView.gameObject.SetActive(false);
			}

		}
	}
}
