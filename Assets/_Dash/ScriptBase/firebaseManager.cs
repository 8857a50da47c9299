/*
 * Sets up Firebase Messaging and logs incoming messages, showing an alert for notifications. Start
 * registers only if the ht_firebaseregistered preference exists. RegisterFirebase resolves
 * dependencies if needed, then InitializeFirebase hooks the message and token events and stores
 * that preference. A received token subscribes the app to two topics. fromBackground suppresses
 * the alert for the first notification arriving within ten seconds of resuming. DebugLog mirrors
 * each line into logText, trimmed from the front.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Firebase;
using Firebase.Messaging;

public class firebaseManager : MonoBehaviour
{
	/// <summary>
	/// Cap on logText length in characters.
	/// </summary>
	private const int kMaxLogSize = 16382;
	public static firebaseManager instance;
	bool UIEnabled = true;

	string logText = string.Empty;

	// When the app starts, check to make sure that we have
	// the required dependencies to use Firebase, and if not,
	// add them if possible.
	DependencyStatus dependencyStatus = DependencyStatus.UnavailableOther;
	private string topic = "PelviRen";
	private string topicDev = "PelviRenDev";
	/// <summary>
	/// 1 shows alerts. It is 0 for ten seconds after a resume, until resetFromBackground or a
	/// suppressed notification sets it back.
	/// </summary>
	private int fromBackground;

	void Awake()
	{
		instance = this;
		Debug.Log ("firebaseManager AWAKE");
	}

	void Start()
	{
		Debug.Log ("firebaseManager Start");
		fromBackground = 1;
		if (PlayerPrefs.HasKey ("ht_firebaseregistered")) 
			{
				Debug.Log ("firebaseManager Start RegisterFirebase");
				RegisterFirebase ();
			} 
			else {
				Debug.Log ("USER HAS NOT ACCEPTED TO REGISTER FIREBASE YET");
			}
	}

	public void RegisterFirebase ()
	{
		Debug.Log ("firebaseManager RegisterFirebase");
		if (dependencyStatus != DependencyStatus.Available) {
			// The continuation runs when the fix task completes, and it initializes only if the
			// recheck reports Available.
			FirebaseApp.FixDependenciesAsync().ContinueWith(task => {
				dependencyStatus = FirebaseApp.CheckDependencies();
				if (dependencyStatus == DependencyStatus.Available) {
					InitializeFirebase();
				} else {
					Debug.LogError(
						"Could not resolve all Firebase dependencies: " + dependencyStatus);
				}
			});
		} else {
			InitializeFirebase();
		}
	}

	void InitializeFirebase() {
		FirebaseMessaging.MessageReceived += OnMessageReceived;
		FirebaseMessaging.TokenReceived += OnTokenReceived;
		// Lets Start register on later launches and tells OnDestroy that handlers may need
		// removing.
		PlayerPrefs.SetInt("ht_firebaseregistered",1);
		PlayerPrefs.SetInt ("ht_loadedrecipe", -1);
		PlayerPrefs.Save ();
		DebugLog("Firebase Messaging Initialized");
	}

	void OnApplicationPause(bool paused)
	{
		if (!paused) 
		{
			fromBackground = 0;
			// Invoke finds resetFromBackground by name, so renaming that method breaks this call
			// without a compile error.
			Invoke("resetFromBackground",10f);
		}
	}

	void resetFromBackground()
	{
		fromBackground = 1;
	}

	public void OnMessageReceived(object sender, MessageReceivedEventArgs e)
	{
		DebugLog("Received a new message "+fromBackground);
		var notification = e.Message.Notification;
		if (notification != null) 
		{
			DebugLog("title: " + notification.Title);
			DebugLog("body: " + notification.Body);
			if(fromBackground > 0)
			{
			NativeToolkit.ShowAlert("Hello from Hello Table",notification.Body,null,"OK");
			}
			else
			{
				fromBackground=1;
			}
		}
		else
		{
			DebugLog("notification is Nullable");
		}
		if (e.Message.From.Length > 0) 
		{
			DebugLog("from: " + e.Message.From);
		}
		else
		{
			DebugLog("e.Message.From.Length == 0");
		}
		if (e.Message.Data.Count > 0) {
			DebugLog("data:");
			foreach (KeyValuePair<string, string> iter in
				e.Message.Data) 
			{
				DebugLog("  " + iter.Key + ": " + iter.Value);

			}
		}
		else
		{
			DebugLog("e.Data.Count == 0");
		}

	}

	public void OnTokenReceived(object sender, TokenReceivedEventArgs token)
	{
		DebugLog("Received Registration Token");
		FirebaseMessaging.Subscribe(topic);
		FirebaseMessaging.Subscribe(topicDev);
	}
	public void OnDestroy()
	{
		// Handlers are removed only when the preference records that registration has happened on
		// some launch.
		if (PlayerPrefs.GetInt ("ht_firebaseregistered") == 1) {
			FirebaseMessaging.MessageReceived -= OnMessageReceived;
			FirebaseMessaging.TokenReceived -= OnTokenReceived;
		}
	}

	public void DebugLog(string s)
	{
		Debug.Log(s);
		print(s);
		logText += s + "\n";

		// Drops the oldest line on each pass until the text fits the cap.
		while (logText.Length > kMaxLogSize)
		{
			int index = logText.IndexOf("\n");
			logText = logText.Substring(index + 1);
		}
	}

}
