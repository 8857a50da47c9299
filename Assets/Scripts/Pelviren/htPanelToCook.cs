/*
 * Lists the recipes queued to cook, on the inherited category cell layout. Setup_htPanelToCook
 * destroys the old cells before asking the local database to build the to-cook records. deleteCell
 * removes a cell from the list by id, deletes its record and destroys it.
 */
using UnityEngine;
using UnityEngine.UI;

public class htPanelToCook : htPanelCategories
{
    public static htPanelToCook instance;

	void Start ()
    {
        instance = this;
        _categoryCell.gameObject.SetActive(false);
    }

    public void Setup_htPanelToCook()
    {
        for (int j = 0; j < _categoryCells.Count; j++)// remove any category cells we had already
        {
            Destroy(_categoryCells[j].gameObject);
        }
        _categoryCells.Clear();

        htLocalDatabase.instance.createToCookRecords();  
    }

    public void deleteCell(recipeCell rc)
    {
        for (int i = 0; i < _categoryCells.Count; i++)
        {
            if (rc.id == _categoryCells[i].id)
            {
                _categoryCells.RemoveAt(i);
                break;
            }
        }

        htLocalDatabase.instance.deleteToCookRecord(rc.id);
        Destroy(rc.gameObject);        
    }
}
