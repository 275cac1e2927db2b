/*
 * Appends a countdown in brackets to a localized label, for example "(5)", then "(4)", and so on.
 * OnEnable restarts the count from countDown and sets the next tick one second ahead. Update
 * writes the first value on its first frame, then drops the count by one each second and holds it
 * at zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class GeriSayim : MonoBehaviour
{

	private Text text;

	private string baseText;
	public int countDown;

	public int count;

	private double nextChange;

	private bool init;
	void OnEnable()
	{
		count = countDown;
		text = GetComponent<Text>();
		// The localized text is read only once, so later enables keep the first language.
		if (baseText == null)
		{
			baseText = GetComponent<LocalizedText>().GetLocalizedValue();
		}
		nextChange = Time.time + 1;
		init = true;
	}

	// Update is called once per frame
	void Update()
	{
		if (init == true)
		{
			init = false;
			text.text = baseText + "(" + count + ")";
		}
		if (Time.time > nextChange)
		{
			string textValue = baseText;
			count--;
			if (count < 0)
			{
				count = 0;
			}
			textValue = textValue + "(" + count + ")";
			text.text = textValue;
			nextChange = Time.time + 1;
		}
	}
}
