/*
 * Cooking-times version of the category panel with its own singleton; getCookingTimes fills it
 * through the two-argument setupCell after setup clears it.
 */
using UnityEngine;
using UnityEngine.UI;

public class htPanelCookingTimes : htPanelCategories
{
	public static htPanelCookingTimes instance;
	public Texture2D[] _ctImages;

	private void Start ()
{
		instance = this;
		_categoryCell.gameObject.SetActive (false);
	}


	public void Setup_htPanelCookingTimes ()
{
		for (int i = 0; i < _categoryCells.Count; i++) {
			Destroy (_categoryCells [i].gameObject);
		}
		_categoryCells.Clear ();
		if (_scrollrect != null) {
			_scrollrect.verticalNormalizedPosition = 1f;
		}
	}




}
