using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class ingredient : MonoBehaviour
{
    public List<int> id = new List<int>();
    public int item;
    public List<string> types = new List<string>();
    public List<string> optionals = new List<string>();
    public List<string> names = new List<string>();
    public List<int> _recipeIDs = new List<int>();
    public List<float> values = new List<float>();
    public int state;
    public int category;
    public Text _ingredient;
    public Toggle _crossOutTGL;

    /// <summary>
    /// 1 means crossed out and 0 means open. Every recipe record merged into this row is updated so
    /// the stored state matches the row.
    /// </summary>
    public void crossOut(bool isOn)
    {
        state = isOn ? 1 : 0;
        for (int i = 0; i < _recipeIDs.Count; i++)
        {
            htLocalDatabase.instance.updateShoppingRecord(_recipeIDs[i], item, state);
        }
    }

    /// <summary>
    /// Deletes the stored record for each recipe merged into this row. It does not remove the row
    /// itself.
    /// </summary>
    public void delteListEntry()
    {
        for (int i = 0; i < _recipeIDs.Count; i++)
        {
            htLocalDatabase.instance.deleteShoppingRecord(_recipeIDs[i], item);
        }
    }
}
