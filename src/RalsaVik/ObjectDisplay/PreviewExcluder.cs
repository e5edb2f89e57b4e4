/*
 * Collects the objects tagged as excluded from preview during Awake and quits the app if none are
 * found. SetPreview then hides those objects while preview is on and shows them when it is off.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.XR;
using RalsaVik.Utils;

namespace RalsaVik.ObjectDisplay
{
	/// <summary>
	/// Allows 3d preview 
	/// </summary>
	public class PreviewExcluder : MonoBehaviour
	{
		/// <summary>
		/// Static, so the latest Awake's search replaces any earlier set, and SetPreview acts on
		/// that shared set whichever instance calls it.
		/// </summary>
		static GameObject[] excludeFromPreview = null;

		void Awake()
		{
			excludeFromPreview = GameObject.FindGameObjectsWithTag("ExcludedFromPreview");
			if (excludeFromPreview == null || excludeFromPreview.Length == 0)
			{
				HUD.LogError("StereoDisplay:Awake missing preview objects", true);
				AppManager.Quit();
			}
		}

		public void SetPreview(bool preview)
		{
			bool enable = !preview;
			HUD.Log("StereoDisplay:SetPreview " + preview, false);

			//Our magical switch to allow the user to see the 3d objects vs 2d in unity 
			if (excludeFromPreview != null)
			{
				HUD.Log("StereoDisplay:SetPreview turning " + excludeFromPreview.Length + " preview objects " + enable, true);
				for (int i = 0; i < excludeFromPreview.Length; i++)
				{
					HUD.Log("StereoDisplay:SetPreview turning " + excludeFromPreview[i].name + " " + (enable ? "on" : "off."), true);
					excludeFromPreview[i].SetActive(enable);
					excludeFromPreview[i].SetActive(!preview);
				}
			}
		}
	}
}
