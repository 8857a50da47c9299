/*
 * Favourites panel filled from the local database. Deleting a cell also removes its stored
 * favourite.
 */
using UnityEngine;
using UnityEngine.UI;

public class htPanelFavs : htPanelCategories
{
	public static htPanelFavs instance;

	private void Start ()
{
		instance = this;
		_categoryCell.gameObject.SetActive (false);
	}

	public void Setup_htPanelFavs ()
{
		for (int i = 0; i < _categoryCells.Count; i++) {
			Destroy (_categoryCells [i].gameObject);
		}
		_categoryCells.Clear ();
		htLocalDatabase.instance.createFavRecords ();

		if (_scrollrect != null) {
			_scrollrect.verticalNormalizedPosition = 1f;
		}
	}

	/// <summary>
	/// Removes the first cell with a matching id from the list, deletes the stored favourite with
	/// that id, and then destroys the cell that was passed in.
	/// </summary>
	public void deleteCell (recipeCell rc)
{
		for (int i = 0; i < _categoryCells.Count; i++) {
			if (rc.id == _categoryCells [i].id) {
				_categoryCells.RemoveAt (i);
				break;
			}
		}
		htLocalDatabase.instance.deleteFavRecord (rc.id);
		Destroy (rc.gameObject);
	}
}
