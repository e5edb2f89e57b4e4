/*
 * Keeps a checkbox, the intro sequencer's static skip flag and a stored preference in step: Start
 * loads the preference, treating a missing one as not skipping, and each click writes the checkbox
 * state to both the flag and the stored preference.
 */
using UnityEngine;
using UnityEngine.UI;
using RalsaVik.UI;

namespace RalsaVik.ObjectDisplay
{
	public class IntroSequenceToggle : MonoBehaviour
	{
		const string KEY_SKIP_TUTORIAL = "kSkipTutorial";

		[SerializeField]
		public Checkbox toggle;

		void Start()
		{
			bool skip = PlayerPrefs.GetInt(KEY_SKIP_TUTORIAL, 0) == 1;
			IntroSequencer.skipTutorial = skip;

			toggle.UpdateCheckmark(skip);
		}

		void OnEnable()
		{
			toggle.onClick.AddListener(SkipTutorial);
		}

		void SkipTutorial()
		{
			IntroSequencer.skipTutorial = toggle.Status;

			PlayerPrefs.SetInt(KEY_SKIP_TUTORIAL, toggle.Status ? 1 : 0);
			PlayerPrefs.Save();
		}

		void OnDisable()
		{
			toggle.onClick.RemoveListener(SkipTutorial);
		}
	}
}
