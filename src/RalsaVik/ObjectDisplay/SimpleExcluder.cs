/*
 * Switches a simple mode that hides every object tagged as excluded from simple while it is on and
 * shows them again when it is off, reporting each change as an analytics event.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;

namespace RalsaVik.ObjectDisplay
{
	public class SimpleExcluder : MonoBehaviour
	{
		GameObject[] fullInterface;
		bool simpleActivated;

		void Awake()
		{
			HUD.Log("SimpleMode:Awake!", true);
			fullInterface = GameObject.FindGameObjectsWithTag("ExcludedFromSimple");
		}

		/// <summary>
		/// Flips the last state set; this starts off, so the first call turns simple mode on.
		/// </summary>
		public void ToggleSimple()
		{
			ToggleSimple(!simpleActivated);
		}

		public void ToggleSimple(bool enable)
		{
			HUD.Log("SimpleMode:EnableSimple!", enable);
			simpleActivated = enable;
			for (int c = 0; c < fullInterface.Length; c++)
			{
				fullInterface[c].SetActive(!enable);
			}

			Analytics.CustomEvent("SimpleMode", new System.Collections.Generic.Dictionary<string, object>
			{
				{ "State", enable }
			});
		}
	}
}
