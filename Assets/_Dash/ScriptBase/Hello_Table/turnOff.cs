using UnityEngine;

/// <summary>
/// Has no members. It only marks an object, such as the black screen.
/// </summary>
public class turnOff : MonoBehaviour
{
}
