using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds references to an item input, a label and a category dropdown.
/// </summary>
public class enteritem : MonoBehaviour
{
    public InputField _enteritemINPUT;
    public Text _dropdowntxt;
    public Dropdown _categoryDD;
}
