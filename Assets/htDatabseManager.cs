/*
 * Downloads recipe data from a web service with Unity WWW requests run as coroutines, and pushes
 * the decoded results straight into the singleton panels and the shared pelvirenManager state.
 * Each coroutine builds its request, sometimes with form fields, and yields until the request
 * finishes. It then parses the JSON with JsonUtility into the nested Serializable structs at the
 * end of the class and disposes the request. getCategoroies must fill pelvirenManager's category
 * list before getItemCategoroies runs, because that method indexes into the list; getCategoroies
 * chains to it itself when asked. Several empty responses fall back to the local database or to
 * the manager's error views.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine.UI;

public class htDatabseManager : MonoBehaviour
{
	/// <summary>
	/// Singleton assigned in Awake; panels such as htPanelCategories reach the coroutines below
	/// through it.
	/// </summary>
	public static htDatabseManager instance;
	/// <summary>
	/// When true, getRecipeDetails opens the details page through addRecipeDetails first, and
	/// getItemCategoroies does not add the recipe's items to the shopping list.
	/// </summary>
	public bool loadRecipePage;
	public bool foundSearchIngredient;
	public string url = "http://recipes.example/pelviren/api";


	/// <summary>
	/// While true, the next ingredient search that has a visible recipe clears the recipe panel
	/// once and then resets this flag. Later searches therefore append their headings and cells
	/// under the earlier ones until a caller sets it back to true.
	/// </summary>
	public bool clearRecipeCells = true;

	/// <summary>
	/// Awake runs before Start on scene objects, so the singleton is set before their Start methods
	/// use it.
	/// </summary>
	private void Awake ()
{
		instance = this;
	}

	/// <summary>
	/// Rebuilds the search panel's item cells, one per item name. This happens only when the
	/// response is non-empty and has at least one item; otherwise the existing cells stay as they
	/// are.
	/// </summary>
	public IEnumerator getItems ()
{

		WWW htdata = new WWW (url + "/getItems.php");

		yield return htdata;
		Debug.Log ("ITEMS");

		if (htdata.text != string.Empty) {
			itemsRows allrows = JsonUtility.FromJson<itemsRows> (htdata.text);
			if (allrows.items.Length > 0) {
				// Destroys each cell's GameObject before clearing the list, so no orphaned cells
				// are left in the scene.
				for (int i = 0; i < pelvirenManager.instance._enterSearchItemPanel._itemCells.Count; i++) {
					Destroy (pelvirenManager.instance._enterSearchItemPanel._itemCells [i].gameObject);
				}
				pelvirenManager.instance._enterSearchItemPanel._itemCells.Clear ();

				for (int i = 0; i < allrows.items.Length; i++) {
					pelvirenManager.instance._enterSearchItemPanel.AddItems (allrows.items [i].name);
				}
				pelvirenManager.instance._enterSearchItemPanel._numberItems = allrows.items.Length;
			}

		}
		htdata.Dispose ();
		htdata = null;
	}

	/// <summary>
	/// Rebuilds the category name list in server order and then appends "Other" at the end. For
	/// example, a server list of Dairy and Meat gives [Dairy, Meat, Other], so 1-based category
	/// number 2 maps to Meat in getItemCategoroies.
	/// </summary>
	public IEnumerator getCategoroies (bool loadrecipes)
{

		WWW htdata = new WWW (url + "/getCategories.php");

		yield return htdata;
		if (htdata.text != string.Empty) {
			categoriesRows allrows = JsonUtility.FromJson<categoriesRows> (htdata.text);
			if (allrows.categories.Length > 0) {
				pelvirenManager.instance._categories.Clear ();
				for (int i = 0; i < allrows.categories.Length; i++) {
					pelvirenManager.instance._categories.Add (allrows.categories [i].category);
				}
				pelvirenManager.instance._categories.Add ("Other");
			}
		} else {
			// With an empty response, the list is rebuilt instead from the categories stored in
			// the local shopping records.
			Debug.Log ("need to get categories from actual shopping list");
			htLocalDatabase.instance.getAllShoppingCategories ();
		}
		// Starts the item lookup only after the category list is set, because that lookup turns
		// numbers into names by position in the list.
		if (loadrecipes) {
			StartCoroutine (getItemCategoroies (htPanelRecipeDetails.instance.items));
		}
		htdata.Dispose ();
		htdata = null;
	}

	/// <summary>
	/// Posts each item id as a repeated items[] field. It reads the reply as space-separated
	/// 1-based category numbers and appends the matching names to the details panel's categories
	/// list, keeping the order of the reply.
	/// </summary>
	public IEnumerator getItemCategoroies (List<int> itemnumbers)
{

		WWWForm htform = new WWWForm ();
		for (int i = 0; i < itemnumbers.Count; i++) {
			htform.AddField ("items[]", itemnumbers [i]);
		}
		WWW htdata = new WWW (url + "/getItemsCategories.php", htform);
		yield return htdata;

		if (htdata.text != string.Empty) {

			string[] s = htdata.text.Split (new char[]{ ' ' });

			// The last token after the final split is not read. For example, "3 1 " splits into
			// ["3","1",""], and the loop adds _categories[2] and then _categories[0].
			for (int i = 0; i < s.Length - 1; i++) {
				htPanelRecipeDetails.instance.categories.Add (pelvirenManager.instance._categories [int.Parse (s [i]) - 1]);
			}

			Debug.Log ("getItemCategories htDatabaseManager loadRecipePage= " + loadRecipePage);
			// When no page is being loaded, the resolved categories are used at once to add the
			// recipe's items to the shopping list.
			if (!loadRecipePage) {
				htPanelRecipeDetails.instance.addToShoppingList ();
			}

		}
		htdata.Dispose ();
		htdata = null;
	}

	/// <summary>
	/// Adds one category cell per row, always with hidden 0, so setupCell only skips ids it already
	/// has. An empty response and an empty array both lead to noInternet.
	/// </summary>
	public IEnumerator getRecipeCategories ()
{

		WWW htdata = new WWW (url + "/getRecipeCategories.php");

		yield return htdata;
		if (htdata.text != string.Empty) {
			recipecategoriesRows allrows = JsonUtility.FromJson<recipecategoriesRows> (htdata.text);
			if (allrows.categories.Length > 0) {
				for (int i = 0; i < allrows.categories.Length; i++) {
					htPanelCategories.instance.setupCell (allrows.categories [i].id, allrows.categories [i].category, allrows.categories [i].image, allrows.categories [i].order, 0, "/pelviren/images/recipes_categories");
				}
				// Even after the cells are built, a set connectionerror flag switches to the
				// no-database view.
				if (pelvirenManager.instance.connectionerror) {
					pelvirenManager.instance.noDatabase ();
				}
			} else {

				Debug.Log ("CANT GET TO CATEGORIES, NEED TO SHOW ERROR");
				pelvirenManager.instance.noInternet ();
			}
		} else {

			Debug.Log ("CANT GET TO CATEGORIES, NEED TO SHOW ERROR");
			pelvirenManager.instance.noInternet ();
		}
		htdata.Dispose ();
		htdata = null;
	}

	/// <summary>
	/// The php path is appended directly to url, so it must start with a slash. When the parsed
	/// recipes array is non-null, the method opens the recipes panel, clears it and adds one cell
	/// per recipe. An empty response shows noDatabase; a reply without recipes changes nothing.
	/// </summary>
	public IEnumerator getRecipes (int id, string php)
{

		WWWForm htform = new WWWForm ();
		htform.AddField ("id", id);
		WWW htdata = new WWW (url + php, htform);
		yield return htdata;
		if (!string.IsNullOrEmpty (htdata.text)) {
			recipeRows allrows = JsonUtility.FromJson<recipeRows> (htdata.text);

			if (allrows.recipes != null) {
				pelvirenManager.instance.addRecipes ();
				htPanelRecipes.instance.Destroy_htPanelRecipes ();
				for (int i = 0; i < allrows.recipes.Length; i++) {
					htPanelRecipes.instance.setupCell (allrows.recipes [i].id, allrows.recipes [i].name, allrows.recipes [i].image, allrows.recipes [i].cat_id, allrows.recipes [i].hidden, "/pelviren/images/recipes");

				}

				if (pelvirenManager.instance.connectionerror) {
					pelvirenManager.instance.noDatabase ();
				}
			}

		} else {
			pelvirenManager.instance.noDatabase ();

		}
		htdata.Dispose ();
		htdata = null;

	}

	/// <summary>
	/// JsonUtility matches JSON keys to these field names, so the reply must hold a "categories"
	/// array of id and title entries.
	/// </summary>
	[System.Serializable]
	public struct cookingTimeRows
	{

		public cookingTimeMap[] categories;

		[System.Serializable]
		public struct cookingTimeMap
		{
			public int id;
			public string title;
		}
	}

	/// <summary>
	/// Posts each ingredient as a repeated ingredients[] field. Results are shown only if at least
	/// one recipe has hidden equal to 0. In that case the method adds a heading that lists the
	/// searched ingredients, followed by the recipe cells sorted by name.
	/// </summary>
	public IEnumerator getRecipesByIngredients (List<string> ingredients, string php)
{

		WWWForm htform = new WWWForm ();
		htform.AddField ("REQUEST_METHOD", "POST");
		for (int i = 0; i < ingredients.Count; i++) {
			Debug.Log ("adding " + ingredients [i]);
			htform.AddField ("ingredients[]", ingredients [i]);
		}
		WWW htdata = new WWW (url + php, htform);
		yield return htdata;
		Debug.Log (htdata.text);
		// An empty reply becomes a default struct whose recipes array is null, so the check below
		// skips all the display work.
		recipeRows rows = string.IsNullOrEmpty (htdata.text) ? new recipeRows () : JsonUtility.FromJson<recipeRows> (htdata.text);
		if (rows.recipes != null && rows.recipes.Length > 0) {

			bool showrecipes = false;
			for (int i = 0; i < rows.recipes.Length; i++) {
				if (rows.recipes [i].hidden == 0) {
					showrecipes = true;
					break;
				}

			}
			if (showrecipes) {
				if (clearRecipeCells) {
					htPanelRecipes.instance.Destroy_htPanelRecipes ();
					clearRecipeCells = false;
				}
				foundSearchIngredient = true;
				// Resets the per-search count so the check after the cells are added covers only
				// this search.
				htPanelRecipes.instance.searchnumberadded = 0;

				//get ingredients list
				string s = ingredients [0];
				// Needs at least one ingredient in the list. Joins the names with a comma and a
				// space, for example [egg, milk] gives "egg, milk".
				for (int i = 1; i < ingredients.Count; i++) {
					s = s + ", " + ingredients [i];
				}

				htPanelRecipes.instance.addSearchHeading (s);
				// Sorts in place with string.CompareTo, which is culture-sensitive. The cells are
				// then created in that order.
				Array.Sort (rows.recipes, (x, y) => x.name.CompareTo (y.name));
				for (int i = 0; i < rows.recipes.Length; i++) {
					htPanelRecipes.instance.setupCell (rows.recipes [i].id, rows.recipes [i].name, rows.recipes [i].image, rows.recipes [i].cat_id, rows.recipes [i].hidden, "/pelviren/images/recipes");
				}
				if (pelvirenManager.instance.connectionerror) {
					pelvirenManager.instance.noDatabase ();
				}

				// If the count is still zero after setupCell, the heading just added, which is the
				// last in searchHeadingCells, is hidden so no empty section shows.
				if (htPanelRecipes.instance.searchnumberadded == 0) {
					htPanelRecipes.instance.searchHeadingCells [htPanelRecipes.instance.searchHeadingCells.Count - 1].gameObject.SetActive (false);
				}
			} else
				Debug.Log ("No Recipes found matching items");
		}
		htdata.Dispose ();
		htdata = null;

	}



	/// <summary>
	/// If the parsed categories array is non-null, the method opens and clears the cooking-times
	/// panel and then adds one two-argument cell per id and title pair.
	/// </summary>
	public IEnumerator getCookingTimes ()
{

		WWWForm htform = new WWWForm ();
		htform.AddField ("REQUEST_METHOD", "POST");

		WWW htdata = new WWW (url + "/getCookingTimes.php", htform);
		yield return htdata;
		cookingTimeRows rows = string.IsNullOrEmpty (htdata.text) ? new cookingTimeRows () : JsonUtility.FromJson<cookingTimeRows> (htdata.text);
		if (rows.categories != null) {
			pelvirenManager.instance.addCookingTimes ();
			htPanelCookingTimes.instance.Setup_htPanelCookingTimes ();
			for (int i = 0; i < rows.categories.Length; i++) {
				htPanelCookingTimes.instance.setupCell (rows.categories [i].id, rows.categories [i].title);
			}
		}
		htdata.Dispose ();
		htdata = null;

	}


	/// <summary>
	/// Posts the recipe name. When items has entries, it prepares the views and passes every field
	/// to the details panel. When items is null, it retries with altered names. An empty reply
	/// shows noDatabase; items that are present but empty do nothing.
	/// </summary>
	public IEnumerator getRecipeDetails (string n, bool loadPage)
{

		WWWForm htform = new WWWForm ();
		htform.AddField ("name", n);
		WWW htdata = new WWW (url + "/recipeDetailsUnity.php", htform);

		yield return htdata;
		Debug.Log ("getRecipeDetails" + htdata.text);
		if (!string.IsNullOrEmpty (htdata.text)) {
			recipeDetailsRows allrows = JsonUtility.FromJson<recipeDetailsRows> (htdata.text);
			if (allrows.items != null) {
				if (allrows.items.Length > 0) {
					if (pelvirenManager.instance._recordCanvas.active) {
						pelvirenManager.instance._recordCanvas.Hide ();
					}
					// Reads the last entry of _activePanels, so that list must not be empty. Panel
					// type 0 also brings back the main panel.
					if (pelvirenManager.instance._activePanels [pelvirenManager.instance._activePanels.Count - 1]._whichpanel == 0) {
						pelvirenManager.instance._mainPanel.SetActive (true);
					}

					if (loadRecipePage) {
						pelvirenManager.instance.addRecipeDetails ();
					}
					// Parallel lists: index i in each list describes the same ingredient row.
					List<string> showname = new List<string> ();
					List<string> name = new List<string> ();
					List<string> type = new List<string> ();
					List<string> optional = new List<string> ();
					List<string> ignore = new List<string> ();
					List<float> value = new List<float> ();
					List<int> itemid = new List<int> ();

					for (int i = 0; i < allrows.items.Length; i++) {
						itemid.Add (allrows.items [i].item);
						value.Add (allrows.items [i].value);
						type.Add (allrows.items [i].type);
						optional.Add (allrows.items [i].optional);
						showname.Add (allrows.items [i].showname);
						name.Add (allrows.items [i].name);
						ignore.Add (allrows.items [i].ignore);
					}

					// Each "<br>" becomes a blank line, for example "Mix.<br>Bake." becomes
					// "Mix.\n\nBake.".
					string desc = allrows.desc.Replace ("<br>", "\n\n");
					htPanelRecipeDetails.instance.Setup_htPanelRecipeDetails (allrows.id, allrows.name, allrows.image, allrows.prep_time, allrows.cook_time, allrows.total_time, showname, desc, itemid, type, optional, value, name, ignore, allrows.serves, loadPage, allrows.video);
				}
			} else {
				// The retries follow a fixed order: " and " becomes " & ", apostrophes are
				// removed, "barbecue" becomes "bbq", and "barbecued" becomes "bbq". Each flag is
				// cleared before its retry, so each variant is tried at most once. Every variant
				// is also lowercased.
				if (pelvirenManager.instance.has_and) {
					pelvirenManager.instance.has_and = false;
					string withand = n.ToLower ().Replace (" and ", " & ");
					StartCoroutine (getRecipeDetails (withand, loadPage));
				} else if (pelvirenManager.instance.has_apostrophe) {
					pelvirenManager.instance.has_apostrophe = false;
					string withapos = n.ToLower ().Replace ("'", string.Empty);
					StartCoroutine (getRecipeDetails (withapos, loadPage));
				} else if (pelvirenManager.instance.has_barbecue) {
					pelvirenManager.instance.has_barbecue = false;
					string withbbq = n.ToLower ().Replace ("barbecue", "bbq");
					StartCoroutine (getRecipeDetails (withbbq, loadPage));
				} else if (pelvirenManager.instance.has_barbecued) {
					pelvirenManager.instance.has_barbecued = false;
					string withbbq = n.ToLower ().Replace ("barbecued", "bbq");
					StartCoroutine (getRecipeDetails (withbbq, loadPage));
				} else {
					Debug.Log ("NOTHING FOUND");
					// Reached once every retry flag is false. The alert names the last form of the
					// name that was tried.
					NativeToolkit.ShowAlert ("ERROR", "Recipe " + n + "\nnot found.", null, "OK");
					if (pelvirenManager.instance._recordCanvas.active) {
						pelvirenManager.instance._recordCanvas.Hide ();
					}
				}

			}
		} else {
			pelvirenManager.instance.noDatabase ();

		}
		htdata.Dispose ();
		htdata = null;
	}


	/// <summary>
	/// Reply shape for getItems: an "items" array whose entries carry only a name.
	/// </summary>
	[System.Serializable]
	public struct itemsRows
	{
		public itemseMap[] items;

		[System.Serializable]
		public struct itemseMap
		{
			public string name;
		}
	}

	/// <summary>
	/// Reply shape for getCategoroies. Only category is read; id plays no part in the 1-based
	/// mapping.
	/// </summary>
	[System.Serializable]
	public struct categoriesRows
	{
		public categoriesMap[] categories;

		[System.Serializable]
		public struct categoriesMap
		{
			public int id;

			public string category;
		}
	}

	/// <summary>
	/// Reply shape for recipe category cells. order is passed through to the cell's setup.
	/// </summary>
	[System.Serializable]
	public struct recipecategoriesRows
	{
		public recipecategoriesMap[] categories;


		[System.Serializable]
		public struct recipecategoriesMap
		{
			public int id;

			public string category;

			public string image;

			public int order;


		}
	}



	/// <summary>
	/// Recipe list rows. A hidden value of 0 counts as visible in the ingredient search.
	/// </summary>
	[System.Serializable]
	public struct recipeRows
	{
		public recipeMap[] recipes;

		[System.Serializable]
		public struct recipeMap
		{
			public int id;

			public string name;

			public string image;


			public int cat_id;

			public int hidden;

		}



	}

	/// <summary>
	/// Recipe details reply. The integer prep_time, cook_time and total_time fields are the ones
	/// passed to the details panel.
	/// </summary>
	[System.Serializable]
	public struct recipeDetailsRows
	{
		public int id;

		public string name;

		public string image;

		public string video;

		public string preptime;

		public int prep_time;

		public string cooktime;

		public int cook_time;

		public string totaltime;

		public int total_time;

		public string serves;

		public string desc;

		public itemsMap[] items;

		[System.Serializable]
		public struct itemsMap
		{
			public int item;

			public float value;

			public string type;

			public string ignore;

			public string optional;

			public string name;

			public string showname;

		}
	}
}
