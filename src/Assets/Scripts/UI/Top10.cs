using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public class Top10 : MonoBehaviour {

	    public Text[] m_names;
	    public Text[] m_points;

	    // Use this for initialization
		void Start () {
		
		}
		
		// Update is called once per frame
		void Update () {
		
		}
	}
}
