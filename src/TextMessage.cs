/*
 * Wraps a required Text component: Start posts startingText, each post logs the message through
 * HUD and replaces the text, and clear empties it.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class TextMessage : MonoBehaviour
{
	public string startingText = null;
	private Text textField = null;

	private void Awake()
	{
		textField = GetComponent<Text>();
		if(textField == null)
			Debug.LogError("no text field on " + gameObject.name);
	}

	private void Start()
	{
		// startingText is null unless set in the inspector, and whatever it holds is posted as is.
		post(startingText);
	}

	public void clear()
	{
		textField.text = string.Empty;
	}

	public void post(string text)
	{
		HUD.Log("posting message " + text);
		textField.text = text;
	}
}
