using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// _itemSTR, the lowercase trimmed copy, is what updteList matches. Only suggestion cells set it.
/// </summary>
public class searchCellItem : MonoBehaviour
{
	public Text _itemTXT;
	public string _itemSTR;
}
