/*
 * Tests for start-up and navigation: where the shopping categories come from online and offline,
 * how panels stack as the user moves back and forth, and the database helper used for local
 * storage. The offline test reuses a data folder from an earlier online run, so the database file
 * and its rows must survive the restart.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Fav = htLocalDatabase.ht_favs;

[Collection("app")]
public class StartTests
{
	readonly AppFixture fixture;

	public StartTests(AppFixture fixture)
	{
		this.fixture = fixture;
	}

	[Fact]
	public void startOnlineTakesTheShoppingCategoriesFromTheServerPlusOther()
	{
		Player app = fixture.start();
		// Online, the categories are the server's list in its order, with "Other" added at the
		// end.
		Assert.Equal(new[] { "Fruit & Veg", "Meat & Fish", "Dairy & Eggs", "Bakery", "Pantry", "Herbs & Spices", "Other" }, app.manager._categories);
		Assert.StartsWith("== home ==\nHello Table\nheader: share", app.screen());
	}

	[Fact]
	public void startOfflineTakesTheCategoriesFromTheSavedListAndKeepsTheDatabase()
	{
		string folder = fixture.newFolder();
		Player first = fixture.start(folder);
		string database = first.local.dynamicDB.GetDataBasePath();
		Assert.True(File.Exists(database));
		first.Run("shopping");
		first.Run("item bread | Bakery");
		first.quit();

		Player offline = fixture.start(folder, AppFixture.closedUrl());
		// Offline, the categories come from the saved shopping rows, only Bakery here, plus
		// "Other".
		Assert.Equal(new[] { "Bakery", "Other" }, offline.manager._categories);
		Assert.Contains("Bakery\n1. [ ] bread", offline.Run("shopping"));
		offline.Run("deleteall");
		offline.Run("yes");
		offline.local.getAllShoppingCategories();
		// Once the list is emptied and the categories are fetched again, only "Other" is left.
		Assert.Equal(new[] { "Other" }, offline.manager._categories);
	}

	[Fact]
	public void backHomeAndReopeningMoveBetweenPanels()
	{
		Player app = fixture.start();
		Assert.StartsWith("== shopping list ==", app.Run("shopping"));
		Assert.Contains("header: send list", app.screen());
		app.Run("favs");
		Assert.Contains("header: search", app.Run("search"));
		string screen = app.Run("shopping");
		Assert.StartsWith("== shopping list ==", screen);
		// Reopening the shopping list moves it to the top of the stack rather than adding it
		// twice: after shopping, favs, search and shopping the panels are home 0, favourites 3,
		// search 1, shopping 2.
		Assert.Equal(new[] { 0, 3, 1, 2 }, app.manager._activePanels.Select(p => p._whichpanel));
		screen = app.Run("back");
		// Back removes the top panel and shows the one below, first search and then favourites,
		// each with its own header.
		Assert.StartsWith("== recipe categories ==", screen);
		Assert.Contains("header: search", screen);
		Assert.StartsWith("== favourites ==", app.Run("back"));
		Assert.Contains("header: share", app.screen());
		Assert.StartsWith("== home ==", app.Run("home"));
		// Home keeps only panel 0 and hides the main panel.
		Assert.Single(app.manager._activePanels);
		Assert.False(app.manager._mainPanel.activeSelf);
	}

	[Fact]
	public void theLocalDatabaseCallsWorkOnTheCopiedFile()
	{
		EasySQLiteManager db = fixture.start().local.dynamicDB;
		Assert.True(db.ExistTable<Fav>());
		Assert.True(db.HasColumn<htLocalDatabase.ht_shopping>("category"));
		Assert.False(db.HasColumn<htLocalDatabase.ht_shopping>("colour"));
		db.Insert(new Fav { id = 1, name = "Pancakes", image = "p.jpg" });
		db.InsertAll(new List<Fav> { new Fav { id = 2, name = "Tart's", image = "t.jpg" }, new Fav { id = 3, name = "Pie", image = "" } });
		db.UpdateRecord(new Fav { id = 1, name = "Crepes", image = "c.jpg" });
		// Put updates row 3, which exists, and inserts row 4, which doesn't, giving four rows
		// whose ids sum to 1+2+3+4 = 10.
		db.Put(new Fav { id = 3, name = "Shepherds Pie" });
		db.Put(new Fav { id = 4, name = "Ribs", image = "" });
		Assert.Equal(4, db.Count<Fav>());
		Assert.Equal(10, db.SumField<Fav>("id"));
		Assert.Equal("c.jpg", db.Select<Fav>("Select * from ht_favs WHERE id = 1").Single().image);
		Assert.Equal(new[] { "Crepes", "Tart's", "Shepherds Pie", "Ribs" }, db.ExecuteSelectString("Select name from ht_favs ORDER BY id"));
		// The apostrophe is doubled inside the SQL string so that the query runs.
		Assert.Equal(2, db.ExecuteSelectIntSingle("Select id from ht_favs WHERE name = 'Tart''s'"));
		db.Delete(new Fav { id = 2 });
		Assert.Equal(new[] { 1, 3, 4 }, db.ExecuteSelectInt("Select id from ht_favs ORDER BY id"));
		Assert.Equal(1, db.Count<Fav>("WHERE id > 3"));
		db.DeleteAll<Fav>();
		Assert.Equal(0, db.Count<Fav>());
		db.InsertAll(new List<Fav> { new Fav { id = 5, name = "Tart" }, new Fav { id = 5, name = "Flan" }, new Fav { id = 6, name = "Pie" } });
		// When InsertAll gets two rows with id 5, only the first is kept and the rest of the batch
		// still goes in.
		Assert.Equal(new[] { "Tart", "Pie" }, db.ExecuteSelectString("Select name from ht_favs ORDER BY id"));
		// Columns map onto properties by name: the 7 fits into a short, and the NULL column must
		// not fail the read.
		Assert.Equal(7, db.Select<Amount>("Select 7 AS amount, NULL AS total").Single().amount);
		Application.platform = RuntimePlatform.IPhonePlayer;
		string iosPath = db.GetDataBasePath();
		// Application.platform is shared by every test, so it is set back to Android before the
		// path is checked.
		Application.platform = RuntimePlatform.Android;
		Assert.Equal(Path.Combine(Application.streamingAssetsPath, "pelviren.db"), iosPath);
	}

	/// <summary>
	/// Holds a query result whose column types differ from the property types, for the Select test
	/// above.
	/// </summary>
	class Amount
	{
		public short amount { get; set; }
		public long total { get; set; }
	}
}
