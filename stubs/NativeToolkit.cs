// Stand-in for NativeToolkit, the phone's native dialogs and mail composer: what it shows goes to the
// player's screen, and a confirm waits for the user's yes or no.
using System;
using System.Collections.Generic;

public static class NativeToolkit
{
	public static List<string> shown = new List<string>();
	static Action<bool> confirmCallback;

	internal static void reset()
	{
		shown.Clear();
		confirmCallback = null;
	}

	public static void ShowAlert(string title, string message, Action<bool> callback = null, string btnText = "OK")
	{
		shown.Add("alert " + title + ": " + message + " [" + btnText + "]");
	}

	public static void ShowConfirm(string title, string message, Action<bool> callback, string yesText, string noText)
	{
		shown.Add("confirm " + title + ": " + message + " [" + yesText + "/" + noText + "]");
		confirmCallback = callback;
	}

	// The user's answer to the open confirm.
	public static void answer(bool yes)
	{
		Action<bool> callback = confirmCallback;
		confirmCallback = null;
		callback?.Invoke(yes);
	}

	public static void SendEmail(string subject, string body, string attachment, string to, string cc, string bcc)
	{
		shown.Add("email to " + to + " bcc " + bcc + ": " + subject + "\n" + body);
	}
}
