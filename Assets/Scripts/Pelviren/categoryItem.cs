using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// Holds a category label, its id and its ingredients; it has no behaviour.
/// </summary>
public class categoryItem : MonoBehaviour
{
    public Text _category;
    public int _categoryID;
    public List<ingredient> _ingredients = new List<ingredient>();
}
