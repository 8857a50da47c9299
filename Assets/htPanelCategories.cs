/*
 * Shows a scrolling list of cells cloned from a hidden template and tracked in _categoryCells.
 * Setup destroys the old cells and starts the category download, which calls back into the
 * six-argument setupCell for each row. The cooking-times and favourites panels derive from this
 * class.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

public class htPanelCategories : pelvirenPanel
{
	public static htPanelCategories instance;
	public List<recipeCell> _categoryCells = new List<recipeCell> ();
	public ScrollRect _scrollrect;
	public recipeCell _categoryCell;
	public Transform _cellParent;

	public int searchnumberadded;

	private void Start ()
{
		instance = this;
		// Hides the template so only the clones appear.
		_categoryCell.gameObject.SetActive (false);
	}


	public void showSearchItemPanel ()
{
		pelvirenManager.instance._enterSearchItemPanel.Open ();
	}


	public void Setup_htPanelCategories ()
{
		for (int i = 0; i < _categoryCells.Count; i++) {
			Destroy (_categoryCells [i].gameObject);
		}
		_categoryCells.Clear ();
		StartCoroutine (htDatabseManager.instance.getRecipeCategories ());

		if (_scrollrect != null) {
			_scrollrect.verticalNormalizedPosition = 1f;
		}
	}


	/// <summary>
	/// Skips hidden rows and ids that already have a cell. searchnumberadded counts only the cells
	/// actually created.
	/// </summary>
	public void setupCell (int id, string category, string image, int order, int hidden, string serverpath)
{

			if (hidden == 0) {

				bool found = false;
				for (int i = 0; i < _categoryCells.Count; i++) {
					if (_categoryCells [i].id == id) {
						found = true;
						break;
					}
				}
				if (!found) {
					searchnumberadded++;
					recipeCell cs = Instantiate (_categoryCell);
					cs.transform.SetParent (_cellParent, false);
					cs.gameObject.SetActive (true);
					cs.setupcell (id, category, image, order, serverpath);
					_categoryCells.Add (cs);
				}
			}

	}

	/// <summary>
	/// Adds a cell with no hidden or duplicate check, parented under the template's parent rather
	/// than _cellParent.
	/// </summary>
	public void setupCell (int id, string category)
{
		recipeCell cs = Instantiate (_categoryCell);
		cs.transform.SetParent (_categoryCell.transform.parent, false);
		cs.gameObject.SetActive (true);
		cs.setupcell (id, category);
		_categoryCells.Add (cs);
	}


	/// <summary>
	/// Sorts by categoryname and sets each cell's sibling index, so the on-screen order matches the
	/// list order.
	/// </summary>
	public void sortCells ()
{
		recipeCell[] s = new recipeCell[_categoryCells.Count];
		for (int i = 0; i < _categoryCells.Count; i++) {

			s [i] = _categoryCells [i];
		}
		Array.Sort (s, (x, y) => x.categoryname.CompareTo (y.categoryname));
		_categoryCells.Clear ();
		for (int i = 0; i < s.Length; i++) {
			

			s[i].transform.SetSiblingIndex(i);
			_categoryCells.Add (s [i]);
		}
	}
}
