using UnityEngine;

public class PushNotificator : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; the last instance to wake is the one used.
    /// </summary>
    public static PushNotificator instance;

    void Awake()
    {
        instance = this;
    }

    public void notificationSetup()
    {
        NativeToolkit.ShowConfirm("Notifications", "Would you like Hello Table to send you notifications?", notificationAnswer, "Allow", "Don't Allow");
    }

    /// <summary>
    /// Only Allow registers with Firebase; declining does nothing else.
    /// </summary>
    void notificationAnswer(bool allow)
    {
        if (allow)
        {
            firebaseManager.instance.RegisterFirebase();
        }
    }
}
