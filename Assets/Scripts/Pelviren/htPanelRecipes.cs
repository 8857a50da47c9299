/*
 * Shows recipe cells and search headings on the category panel layout it inherits. Start hides the
 * two templates. addSearchHeading clones the heading template under the same parent and keeps the
 * clone. Destroy_htPanelRecipes destroys every kept heading and category cell and scrolls back to
 * the top.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class htPanelRecipes : htPanelCategories
{
    public static htPanelRecipes instance;
    public Text searchHeadingTXT;

    public List<Text> searchHeadingCells = new List<Text>();

    void Start()
    {
        instance = this;
        _categoryCell.gameObject.SetActive(false);
        searchHeadingTXT.gameObject.SetActive(false);
    }

    public void addSearchHeading(string t)
    {
        Text rc = Instantiate(searchHeadingTXT);
        rc.text = t;
        rc.transform.SetParent(searchHeadingTXT.transform.parent, false);
        rc.gameObject.SetActive(true);
        searchHeadingCells.Add(rc);
    }

    public void Destroy_htPanelRecipes()
    {
        for (int j = 0; j < searchHeadingCells.Count; j++)
        {
            Destroy(searchHeadingCells[j].gameObject);
        }
        searchHeadingCells.Clear();

        for (int j = 0; j < _categoryCells.Count; j++)// remove any category cells we had already
        {           
            Destroy(_categoryCells[j].gameObject);
        }
        _categoryCells.Clear();

        // The scroll position is reset only when a ScrollRect is assigned.
        if (_scrollrect != null)
        {
            _scrollrect.verticalNormalizedPosition = 1;
        }
    }
}
