// Stand-in for the YouTube video player component: it shows which video would play.
using UnityEngine;

public class YoutubeDemoUsage : MonoBehaviour
{
	public string playing;

	public void PlayFromInput(string url)
	{
		playing = url;
		Debug.Log("playing video " + url);
	}
}
