using UnityEngine;

public class RecordingCanvas : MonoBehaviour
{
	public void Hide()
	{
		gameObject.SetActive (false);
	}

	public void onSpeechResult(string heard)
	{
		// Flags are checked on the lowercased text, but the unchanged text is passed on.
		string s = heard.ToLower ();
		pelvirenManager.instance.has_and = s.Contains (" and ");
		pelvirenManager.instance.has_apostrophe = s.Contains ("'");
		pelvirenManager.instance.has_barbecued = s.Contains ("barbecued");
		// "barbecued" contains "barbecue", so the past form is excluded to keep the two flags
		// exclusive.
		pelvirenManager.instance.has_barbecue = s.Contains ("barbecue") && !pelvirenManager.instance.has_barbecued;
		pelvirenManager.instance.addRecipeAfterSTT (heard);
	}
}
