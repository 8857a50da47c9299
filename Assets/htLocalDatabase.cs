/*
 * Keeps favourites, a to-cook list and a shopping list as rows in a local database reached through
 * dynamicDB, with one row class per table and id as the primary key. Each method runs a fresh
 * SELECT into one of three shared list fields. It then inserts rows, deletes rows, or hands the
 * rows to a singleton panel to build cells. Shopping rows are looked up by their recipe and item
 * pair, and an update is done as a delete followed by an insert that keeps the old id.
 */
using UnityEngine;
using System.Collections.Generic;

public class htLocalDatabase : MonoBehaviour
{
	public EasySQLiteManager dynamicDB;
	/// <summary>
	/// Assigned in Start, so it is only available after this component's Start has run.
	/// </summary>
	public static htLocalDatabase instance;
	public class ht_favs
	{
		[EasySQLiteManager.PrimaryKey]
		public int id { get; set; }

		public string name { get; set; }

		public string image { get; set; }
	}

	public class ht_tocook
	{
		[EasySQLiteManager.PrimaryKey]
		public int id { get; set; }

		public string name { get; set; }

		public string image { get; set; }
	}

	/// <summary>
	/// One shopping-list line. state is an integer handed to the shopping panel, and category
	/// groups rows under a heading.
	/// </summary>
	public class ht_shopping
	{
		[EasySQLiteManager.PrimaryKey]
		public int id { get; set; }

		public int item { get; set; }

		public int recipeid { get; set; }

		public string type { get; set; }

		public string optional { get; set; }

		public float value { get; set; }

		public string name { get; set; }

		public int state { get; set; }

		public string category { get; set; }

	}


	private void Start ()
{
		instance = this;
	}


	/// <summary>
	/// Shared buffers that every query overwrites, so a list only reflects the most recent call.
	/// </summary>
	private List<ht_favs> favslist;
	private List<ht_tocook> tocooklist;
	private List<ht_shopping> shoppinglist;

	/// <summary>
	/// Loads every row and deletes them one at a time.
	/// </summary>
	public void deleteAllShoppingRecords ()
{
		shoppinglist = dynamicDB.Select<ht_shopping> ("Select * from ht_shopping");
		Debug.Log (shoppinglist.Count);
		if (shoppinglist.Count > 0) {
			for (int i = 0; i < shoppinglist.Count; i++) {
				dynamicDB.Delete<ht_shopping> (shoppinglist [i]);
			}
		}
	}

	/// <summary>
	/// Rebuilds the manager's category list from the distinct categories of the stored rows, in row
	/// order, and adds "Other" unless it is already there. For example, rows with Dairy, Meat and
	/// Dairy give [Dairy, Meat, Other].
	/// </summary>
	public void getAllShoppingCategories ()
{
		shoppinglist = dynamicDB.Select<ht_shopping> ("Select * from ht_shopping");
		pelvirenManager.instance._categories.Clear ();
		if (shoppinglist.Count > 0) {
			for (int i = 0; i < shoppinglist.Count; i++) {
				if (!pelvirenManager.instance._categories.Contains (shoppinglist [i].category)) {
					pelvirenManager.instance._categories.Add (shoppinglist [i].category);
				}


			}

		}
		if (!pelvirenManager.instance._categories.Contains ("Other")) {
			pelvirenManager.instance._categories.Add ("Other");
		}

	}

	/// <summary>
	/// Deletes every row that matches the recipe and item pair, not just the first one.
	/// </summary>
	public void deleteShoppingRecord(int recipeid,int item)
{
		shoppinglist = dynamicDB.Select<ht_shopping> ("Select * from ht_shopping WHERE recipeid = " + recipeid + " AND item = " + item);
		for (int i = 0; i < shoppinglist.Count; i++) {
			Debug.Log ("DELETETING SHOPPING LIST ITEM  "+shoppinglist [i].name+":"+shoppinglist [i].recipeid);
			dynamicDB.Delete<ht_shopping> (shoppinglist [i]);
		}
	}

	/// <summary>
	/// Doubles any single quotes so the category fits inside the SQL literal, for example Cook's
	/// becomes 'Cook''s'; null is treated as an empty category. The heading is added only when rows
	/// exist, and the rows come back ordered by id.
	/// </summary>
	public void getShoppingRecord (string _category)
{
		string escapedCategory = (_category ?? string.Empty).Replace ("'", "''");
		shoppinglist = dynamicDB.Select<ht_shopping> ("Select * from ht_shopping WHERE category = '" + escapedCategory + "' ORDER BY id");
		if (shoppinglist.Count > 0) {
			htPanelShopping.instance.setupCategory (_category);
			for (int i = 0; i < shoppinglist.Count; i++) {
				htPanelShopping.instance.setupIngredient (shoppinglist [i].item, shoppinglist [i].type, shoppinglist [i].optional, shoppinglist [i].name, shoppinglist [i].recipeid,  shoppinglist [i].value,  shoppinglist [i].state,shoppinglist [i].id);
			}

		}
	}

	/// <summary>
	/// Acts only when exactly one row matches; zero or several matches leave the table unchanged.
	/// The row is rebuilt with the same id and the new state.
	/// </summary>
	public void updateShoppingRecord (int recipeid,int item, int state)
{
		shoppinglist = dynamicDB.Select<ht_shopping> ("Select * from ht_shopping WHERE recipeid = " + recipeid + " AND item = " + item);
		Debug.Log ("FOUND ITEMS "+ shoppinglist.Count);
		if (shoppinglist.Count == 1) {
			float v = shoppinglist [0].value;
			string t = shoppinglist [0].type;
			string o = shoppinglist [0].optional;
			string n = shoppinglist [0].name;
			string c = shoppinglist [0].category;
			int id = shoppinglist [0].id;
			// The delete must come first, because InsertShoppingRecord skips a pair that already
			// exists.
			deleteShoppingRecord(recipeid,item);
			InsertShoppingRecord (item, recipeid, v, t, o, n, c,id, state);
		}
	}

	/// <summary>
	/// Returns one more than the largest id, or 0 for an empty table. For example, ids 0, 3 and 5
	/// give 6.
	/// </summary>
	public int getMaxShoppingLIST()
{
		int max = -1;
		shoppinglist = dynamicDB.Select<ht_shopping> ("Select * from ht_shopping");
		for (int i = 0; i < shoppinglist.Count; i++) {
			if (shoppinglist [i].id > max) {
				max = shoppinglist [i].id;
			}
		}
		return max + 1;
	}

	/// <summary>
	/// Returns the row count, which differs from getMaxShoppingLIST when ids have gaps: ids 0, 3
	/// and 5 give 3 here.
	/// </summary>
	public int getMaxShoppingID ()
{
		shoppinglist = dynamicDB.Select<ht_shopping> ("Select * from ht_shopping");		
		return shoppinglist.Count;
	}


	/// <summary>
	/// An id of -99999999 means "choose the next free id". Nothing is written if a row for the same
	/// item and recipe pair already exists.
	/// </summary>
	public void InsertShoppingRecord (int item,int recipeid, float value, string type, string optional, string name, string category,int id= -99999999,int state = 0)
{
			shoppinglist = dynamicDB.Select<ht_shopping> ("Select * from ht_shopping WHERE item = " + item+ " AND recipeid = "+recipeid);
			if (shoppinglist.Count == 0)  {
				if (id == -99999999) {
					id = getMaxShoppingLIST ();
				}
				Debug.Log ("Adding "+name+":"+category+":ID "+id+":"+recipeid);
				ht_shopping record = new ht_shopping ();
				record.id = id;
				record.item = item;
				record.type = type;
				record.optional = optional;
				record.value = value;
				record.name = name;
				record.state = state;
				record.recipeid = recipeid;
				record.category = category;
				dynamicDB.Insert<ht_shopping> (record);
			}

	}

	/// <summary>
	/// Returns true only when exactly one row has this id.
	/// </summary>
	private bool doesFavExist (int id)
{
		favslist = dynamicDB.Select<ht_favs> ("Select * from ht_favs WHERE id = " + id);
		Debug.Log ("NUMBER OF LOCAL FAVS WITH ID "+id+" = "+ favslist.Count);
		if (favslist.Count == 1) {
			return true;
		}	
		return false;
	}

	/// <summary>
	/// Shows an alert in both cases, whether the id already exists or the record is added.
	/// </summary>
	public void InsertFavRecord (int id, string name, string image)
{
		if (doesFavExist (id)) {
			NativeToolkit.ShowAlert ("Exists", "Already in your Favourties List", null, "OK");
			return;
		}
		ht_favs record = new ht_favs ();
		record.id = id;
		record.name = name;
		record.image = image;
		dynamicDB.Insert<ht_favs> (record);
		NativeToolkit.ShowAlert ("Added", "Added in Favourties list", null, "OK");
	}


	/// <summary>
	/// Builds a cell per stored favourite with order and hidden set to 0. Because hidden is 0,
	/// setupCell keeps every cell except a repeated id. The cells are then sorted by name.
	/// </summary>
	public void createFavRecords ()
{
		favslist = dynamicDB.Select<ht_favs> ("Select * from ht_favs");
		for (int i = 0; i < favslist.Count; i++) {
			htPanelFavs.instance.setupCell (favslist [i].id, favslist [i].name, favslist [i].image, 0, 0, "/pelviren/images/recipes");
		}
		if (pelvirenManager.instance.connectionerror) {
			pelvirenManager.instance.noDatabase ();
		}
		htPanelFavs.instance.sortCells ();
	}

	public void deleteFavRecord (int id)
{
		favslist = dynamicDB.Select<ht_favs> ("Select * from ht_favs WHERE id = " + id);
		if (favslist.Count == 1) {
			dynamicDB.Delete<ht_favs> (favslist [0]);
		}
	}


	private bool doesToCookExist (int id)
{
		tocooklist = dynamicDB.Select<ht_tocook> ("Select * from ht_tocook WHERE id = " + id);
		if (tocooklist.Count == 1) {
			return true;
		}	
		return false;
	}

	/// <summary>
	/// showmessage set to false makes the insert silent, including when the record already exists.
	/// </summary>
	public void InsertToCookRecord (int id, string name, string image, bool showmessage)
{
		if (doesToCookExist (id)) {
			if (showmessage) {
				NativeToolkit.ShowAlert ("Exists", "Already in your To Cook List", null, "OK");
			}
			return;
		}
		ht_tocook record = new ht_tocook ();
		record.id = id;
		record.name = name;
		record.image = image;
		dynamicDB.Insert<ht_tocook> (record);
		if (showmessage) {
			NativeToolkit.ShowAlert ("Added", "Added into To Cook List", null, "OK");
		}
	}


	public void createToCookRecords ()
{
		tocooklist = dynamicDB.Select<ht_tocook> ("Select * from ht_tocook");
		for (int i = 0; i < tocooklist.Count; i++) {
			htPanelToCook.instance.setupCell (tocooklist [i].id, tocooklist [i].name, tocooklist [i].image, 0, 0, "/pelviren/images/recipes");
		}
		if (pelvirenManager.instance.connectionerror) {
			pelvirenManager.instance.noDatabase ();
		}
		htPanelToCook.instance.sortCells ();
	}

	public void deleteToCookRecord (int id)
{
		tocooklist = dynamicDB.Select<ht_tocook> ("Select * from ht_tocook WHERE id = " + id);
		if (tocooklist.Count == 1) {
			dynamicDB.Delete<ht_tocook> (tocooklist [0]);
		}
	}
}
