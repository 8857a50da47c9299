/*
 * Collects ingredient entries from the user and queries recipes for them in widening fallbacks.
 * AddItems fills hidden suggestion cells that updteList filters by the input text, while AddItem
 * and ClearSingle manage the chosen entries. makeSearchListCombos copies the entries into
 * searchlist and starts createSearchLists. Each pass keeps the first item and leaves removeamount
 * of the others out; removeamount rises until only the first item is queried, then that item is
 * dropped and passes restart. When searchlist empties, the panel closes and opens recipes if the
 * database manager's foundSearchIngredient flag is set.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;


public class entersearchitem : MonoBehaviour
{
	public InputField _enteritemINPUT;
	public searchCellItem _searchCellItemPrefab;
	public searchCellItem _itemCellPrefab;
	public Button _searchBTN;
	public Text _searchTXT;
	public List<searchCellItem> _searchCellItems = new List<searchCellItem>();
	public List<searchCellItem> _itemCells = new List<searchCellItem>();
	public List<string> searchlist = new List<string>();
	/// <summary>
	/// updteList walks this many cells of _itemCells.
	/// </summary>
	public int _numberItems;
	private bool open;
	/// <summary>
	/// Number of items after the first that are left out per query in the current pass;
	/// makeSearchListCombos resets it to 0.
	/// </summary>
	public int removeamount = 3;

	void Awake()
	{
		// The templates stay hidden; clones are parented beside them.
		_searchCellItemPrefab.gameObject.SetActive(false);
		_itemCellPrefab.gameObject.SetActive(false);
		Close();
	}

	public bool HasItem(string n)
	{
		bool found = false;
		for(int i=0;i<_searchCellItems.Count;i++)
		{
			if(_searchCellItems[i]._itemTXT.text==n)
			{
				found = true;
				break;
			}
		}
		return found;
	}

	public void clearInput()
	{
		_enteritemINPUT.text=string.Empty;
	}

	public void updteList()
	{
		// Lowercased and trimmed to match _itemSTR, which AddItems stores the same way; an empty
		// input hides every cell.
		string searchstring = _enteritemINPUT.text.ToLower().Trim();
		for(int i=0; i < _numberItems; i++)
		{
			string l = _itemCells[i]._itemSTR;
			if(l.Contains(searchstring) && searchstring!=string.Empty)
			{
				_itemCells[i].gameObject.SetActive(true);
			}
			else
			{
				_itemCells[i].gameObject.SetActive(false);
			}
		}
	}

	public void AddItems(string n)
	{
		searchCellItem sci = Instantiate(_itemCellPrefab);
		sci.transform.SetParent(_itemCellPrefab.transform.parent, false);
		sci._itemTXT.text = n;
		sci._itemSTR = n.ToLower().Trim();
		sci.gameObject.SetActive(false);
		_itemCells.Add(sci);
	}

	public void makeSearchListCombos()
	{
		if (_searchCellItems.Count > 0) {
			// foundSearchIngredient is reset here and read at the end to choose between opening
			// recipes and showing the warning.
			htDatabseManager.instance.clearRecipeCells = true;
			htDatabseManager.instance.foundSearchIngredient = false;
			searchlist.Clear ();
			removeamount = 0;
			for (int i = 0; i < _searchCellItems.Count; i++)
			{
				searchlist.Add (_searchCellItems[i]._itemTXT.text.Trim ());
			}
			// Stays disabled while the coroutine chain runs; Close re-enables it.
			_searchBTN.interactable = false;
			_searchTXT.text = "Searching...";
			StartCoroutine (createSearchLists ());
		} else {
			Debug.Log ("Nothing to search for.");
			NativeToolkit.ShowAlert("Error", "Nothing to search for.", null, "OK");
		}
	}


	IEnumerator createSearchLists()
	{
		// ignorArray holds the excluded positions in rising order; index 0 is never excluded.
		// searchlist.Count is appended as an end marker, so with four items and removeamount 2 the
		// array is [1,2,4].
		int postoadjust = removeamount - 1;
		List<int> ignorArray = new List<int>();
		for (int i = 0; i < removeamount; i++)
		{
			ignorArray.Add(i + 1);
		}
		ignorArray.Add(searchlist.Count);
		// With nothing excluded, one query with all items.
		if (removeamount == 0) {
			string thelist = searchlist [0];
			List<string> theingredients = new List<string> ();
			theingredients.Add (searchlist [0]);
			for (int i = 1; i < searchlist.Count; i++) {
					thelist = thelist + "::" + searchlist [i];
					theingredients.Add (searchlist [i]);
			}
			Debug.Log (thelist+":"+theingredients.Count);
			yield return StartCoroutine (htDatabseManager.instance.getRecipesByIngredients (theingredients, "/getRecipesByIngredients.php"));
		} else {
			while(postoadjust >= 0)
			{
				// Advances the excluded position at postoadjust until it meets the next one,
				// querying each time. With four items, {1,2} queries items 0 and 3, then {1,3}
				// queries items 0 and 2.
				while (ignorArray[postoadjust] < ignorArray[postoadjust + 1]) 
				{
					string thelist = searchlist [0];
					List<string> theingredients = new List<string> ();
					theingredients.Add (searchlist [0]);
					for (int i = 1; i < searchlist.Count; i++) {
						if (!ignorArray.Contains (i)) {
							thelist = thelist + "::" + searchlist [i];
							theingredients.Add (searchlist [i]);
						}
					}
					// arraystr only goes to the log.
					string arraystr = "{";
					for (int j = 0; j < ignorArray.Count; j++) {
						arraystr = arraystr + "," + ignorArray [j];
					}
					arraystr = arraystr + "}";
					Debug.Log (thelist + ":" + arraystr);
					ignorArray [postoadjust]++;
					// Each query finishes before the next combination is built.
					yield return StartCoroutine (htDatabseManager.instance.getRecipesByIngredients (theingredients, "/getRecipesByIngredients.php"));
				}
				// Steps back from the end value, then finds the rightmost position with room below
				// its neighbour, bumps it and packs the following positions behind it. In the
				// example, [1,4,4] becomes [1,3,4], then [2,3,4], so {2,3} queries items 0 and 1.
				ignorArray[postoadjust]--;
				postoadjust = removeamount-1;
				while(postoadjust >= 0 && (ignorArray[postoadjust + 1] - ignorArray[postoadjust]) <= 1)
				{
					postoadjust--;
				}
				if (postoadjust >= 0) 
				{
					ignorArray[postoadjust]++;
					for (int j = 0; j < (ignorArray.Count - postoadjust - 2); j++)
					{
						ignorArray[postoadjust + (j + 1)] = ignorArray[postoadjust + j] + 1;
					}
				}
			}
		}

		// The next pass is a new coroutine and this one ends. When removeamount reaches Count,
		// item 0 was just queried alone, so it is removed and passes restart on the rest.
		removeamount++;
		if (removeamount <= searchlist.Count -1)
		{
			Debug.Log ("need to search down List");

			StartCoroutine (createSearchLists ());
		} else {
			if (searchlist.Count > 0) {
				searchlist.RemoveAt (0);
				removeamount = 0;
				if (searchlist.Count > 0) {
					StartCoroutine (createSearchLists ());
				} else {
					Debug.Log ("FINISHED SEARCH");
					Close ();

					Debug.Log ("NUMBER FOUND RECIPES IS " +htDatabseManager.instance.foundSearchIngredient);
					if(htDatabseManager.instance.foundSearchIngredient)
					{
						pelvirenManager.instance.addRecipes ();
					}
					else
					{
						Debug.Log ("ENTER SEARCH ITEM No Recipes found matching items");
						NativeToolkit.ShowAlert("Warning", "No Recipes found matching items.", null, "OK");		
					}
				}
			}
		}
	}

	public void ClearList()
	{
		for(int i=0;i<_searchCellItems.Count;i++)
		{
			Destroy(_searchCellItems[i].gameObject);
		}
		_searchCellItems.Clear();
	}

	public void ClearSingle(searchCellItem sci)
	{
		int pos=0;
		for(int i=0;i<_searchCellItems.Count;i++)
		{
			if(_searchCellItems[i]._itemTXT.text==sci._itemTXT.text)
			{
				Destroy(sci.gameObject);
				pos=i;
				break;
			}
		}
		    _searchCellItems.RemoveAt(pos);
	}

	public void AddItem(Text n)
	{
		Debug.Log ("ADDDING "+_enteritemINPUT.text);
		if(n.text.Trim()==string.Empty)
		{
			NativeToolkit.ShowAlert("Error", "Item is blank.", null, "OK");
			return;
		}

		// Duplicates are judged by exact text, so entries that differ in case or spacing are both
		// added.
		if(HasItem(n.text))
		{
			NativeToolkit.ShowAlert("Error", "Item exists in list.", null, "OK");		
		}
		else
		{
			searchCellItem sci = Instantiate(_searchCellItemPrefab);
			sci.transform.SetParent(_searchCellItemPrefab.transform.parent, false);
			sci._itemTXT.text = n.text;
			sci.gameObject.SetActive(true);
			_searchCellItems.Add(sci);
		}
	}

	public void Close()
	{
		_enteritemINPUT.text=string.Empty;
		open=false;
		_searchBTN.interactable = true;
		_searchTXT.text="Search";
		// Runs after the input is cleared, so every suggestion cell is hidden.
		updteList();
		gameObject.SetActive(false);
	}
		
	public void Open()
	{
		// Stops repeated Open calls from starting getItems again while the panel is open.
		if(open)
		{
			return;
		}
		gameObject.SetActive(true);
		open=true;
		Debug.Log ("OPEN SEARCH");
		StartCoroutine (htDatabseManager.instance.getItems ());
	}		

}
