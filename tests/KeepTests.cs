/*
 * Tests for what the app keeps locally: notes, favourites, the to-cook list and the shopping list.
 * Most tests fill the list by scanning two recipes' QR codes through withTwoRecipesListed and then
 * check both the screen text and the rows in the local database. Chicken & Leek Pie and Pancakes
 * share butter, milk and flour, which is what the summing and crossing tests depend on. Tests that
 * pass one folder to two starts check what survives a restart.
 */
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Shopping = htLocalDatabase.ht_shopping;

[Collection("app")]
public class KeepTests
{
	readonly AppFixture fixture;

	public KeepTests(AppFixture fixture)
	{
		this.fixture = fixture;
	}

	// Chicken & Leek Pie and Pancakes on the shopping list, through their QR codes.
	Player withTwoRecipesListed(string folder = null)
	{
		Player app = fixture.start(folder);
		app.Run("scan Chicken & Leek Pie");
		app.Run("scan Pancakes");
		return app;
	}

	[Fact]
	public void aNoteIsKeptUnderTheRecipeNameAndDeletedWhenEmptied()
	{
		string folder = fixture.newFolder();
		Player app = fixture.start(folder);
		AppFixture.open(app, 1, 1);
		app.Run("note Use up the leftover chicken");
		// The note's LayoutElement height is read after a short note so it can be compared once
		// the text grows.
		float height = app.details._note.GetComponent<LayoutElement>().preferredHeight;
		app.Run("note Use up the leftover chicken from Sunday, and add a handful of peas and some fresh thyme at the end");
		// A longer note must make the box taller, so the layout follows the text length.
		Assert.True(app.details._note.GetComponent<LayoutElement>().preferredHeight > height);
		app.quit();

		app = fixture.start(folder);
		Assert.Contains("[Use up the leftover chicken from Sunday,", AppFixture.open(app, 1, 1));
		// A note with no text deletes the PlayerPrefs key named after the recipe rather than
		// saving an empty string.
		app.Run("note");
		Assert.False(PlayerPrefs.HasKey("Chicken & Leek Pie"));
		Assert.Contains("\n[]\n", AppFixture.open(app, 1, 1));
		AppFixture.open(app, 1, 2);
		app.Run("note Freezes well");
		// After a note is saved, the details page is expected at the bottom of its scroll view,
		// where the note sits.
		Assert.Equal(0f, app.details._scrollrect.verticalNormalizedPosition);
	}

	[Fact]
	public void favouritesAreAddedOnceSortedDeletedAndOpened()
	{
		Player app = fixture.start();
		AppFixture.open(app, 1, 2);
		Assert.Contains("alert Added: Added in Favourties list", app.Run("fav"));
		Assert.Contains("alert Exists: Already in your Favourties List", app.Run("fav"));
		AppFixture.open(app, 1, 1);
		app.Run("fav");
		// Favourites are sorted by name, so Chicken & Leek Pie comes first although it was added
		// second.
		Assert.StartsWith("== favourites ==\n1. Chicken & Leek Pie [image]\n2. Shepherds Pie [image]\n", app.Run("favs"));
		// Deleting row 1 must remove the row from ht_favs as well as from the screen.
		Assert.StartsWith("== favourites ==\n1. Shepherds Pie [image]\nheader", app.Run("delete 1"));
		Assert.Equal(new[] { "Shepherds Pie" }, app.local.dynamicDB.ExecuteSelectString("Select name from ht_favs"));
		Assert.StartsWith("== recipe details ==\nShepherds  PIE", app.Run("open 1"));
	}

	[Fact]
	public void addingToTheListSavesEveryIngredientUnderItsCategoryAndJoinsToCook()
	{
		Player app = fixture.start();
		AppFixture.open(app, 3, 2);
		var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
		comma.NumberFormat.NumberDecimalSeparator = ",";
		// A culture with a comma as decimal mark checks that amounts are stored the same way in
		// any locale; it is set back before any assertion, so a failing check cannot leave it in
		// place for later tests.
		CultureInfo.CurrentCulture = comma;
		string screen = app.Run("addlist");
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		// Ingredients are grouped under their shopping category, and an amount is rounded up for
		// display: the 3/4 cup of bbq sauce shows as "1 cups" while 0.75 is stored; salt has no
		// amount and is stored as 0.
		Assert.StartsWith("== shopping list ==\nMeat & Fish\n1. [ ] 1 kg pork ribs\nPantry\n2. [ ] 1 cups bbq sauce\nHerbs & Spices\n3. [ ] salt\n", screen);
		var rows = app.local.dynamicDB.Select<Shopping>("Select * from ht_shopping ORDER BY id");
		Assert.Equal(new[] { "pork ribs:Meat & Fish:1", "bbq sauce:Pantry:0.75", "salt:Herbs & Spices:0" }, rows.Select(r => r.name + ":" + r.category + ":" + r.value));
		// Every row keeps the id of the recipe it came from, and the recipe also lands on the
		// to-cook list.
		Assert.All(rows, r => Assert.Equal(2, r.recipeid));
		Assert.Equal(new[] { "BBQ Pork Ribs" }, app.local.dynamicDB.ExecuteSelectString("Select name from ht_tocook"));
	}

	[Fact]
	public void toCookIsSortedDeletedAndOpened()
	{
		Player app = withTwoRecipesListed();
		Assert.StartsWith("== to cook ==\n1. Chicken & Leek Pie [image]\n2. Pancakes [image]\n", app.Run("tocook"));
		Assert.StartsWith("== to cook ==\n1. Pancakes [image]\nheader", app.Run("delete 1"));
		// Deleting from the to-cook screen also removes the database row, leaving one.
		Assert.Equal(1, app.local.dynamicDB.Count<htLocalDatabase.ht_tocook>());
		Assert.StartsWith("== recipe details ==\nPancakes\n", app.Run("open 1"));
	}

	[Fact]
	public void anItemFromTwoRecipesShowsOnceWithTheAmountsSummedAndRoundedUp()
	{
		string screen = withTwoRecipesListed().Run("shopping");
		// Both recipes need milk, so the list shows a single milk row with the amounts added up,
		// here 3 cups; the rows stay separate in the database.
		Assert.Contains("Dairy & Eggs\n3. [ ] 1 cups butter\n4. [ ] 3 cups milk\n5. [ ] 2 eggs\nPantry\n6. [ ] 3 cups flour\nHerbs & Spices\n7. [ ] salt\n", screen);
	}

	[Fact]
	public void aScannedRecipeGoesOnTheListWithoutItsDetailsPage()
	{
		Player app = fixture.start();
		string screen = app.Run("scan Pancakes");
		Assert.StartsWith("== shopping list ==\nDairy & Eggs\n1. [ ] 2 cups milk\n2. [ ] 2 eggs\n3. [ ] 1 cups butter\nPantry\n4. [ ] 2 cups flour\n", screen);
		// Scanning adds the recipe without opening its details panel, number 6, and the scanner
		// object is gone afterwards.
		Assert.DoesNotContain(app.manager._activePanels, p => p._whichpanel == 6);
		Assert.True(app.manager._scannerObject == null);
	}

	[Fact]
	public void ownItemsGoUnderTheirCategoryAndNeedAName()
	{
		Player app = withTwoRecipesListed();
		app.Run("shopping");
		// A name of only spaces counts as no name.
		Assert.Contains("alert Error: You must enter a name  for the item", app.Run("item  | Bakery"));
		// Bread goes under Bakery, which sits between Dairy & Eggs and Pantry in the server's
		// category order, so the rows after it are numbered one higher.
		Assert.Contains("Dairy & Eggs\n3. [ ] 1 cups butter\n4. [ ] 3 cups milk\n5. [ ] 2 eggs\nBakery\n6. [ ] bread\nPantry\n", app.Run("item bread | Bakery"));
		Assert.Contains("5. [ ] 2 eggs\n6. [ ] cheese\nBakery\n", app.Run("item cheese | Dairy & Eggs"));
		Shopping bread = app.local.dynamicDB.Select<Shopping>("Select * from ht_shopping WHERE name = 'bread'").Single();
		// Items added by hand belong to no recipe and are stored with recipe id -1.
		Assert.Equal(-1, bread.recipeid);
		Assert.Equal("Bakery", bread.category);
	}

	[Fact]
	public void crossingIsSavedForEveryRecipeAndKeptAfterARestart()
	{
		string folder = fixture.newFolder();
		Player app = withTwoRecipesListed(folder);
		app.Run("shopping");
		Assert.Contains("6. [x] 3 cups flour", app.Run("cross 6"));
		// Flour comes from both recipes, so crossing the one row on screen must set state 1 on
		// both database rows.
		Assert.Equal(new[] { 1, 1 }, app.local.dynamicDB.ExecuteSelectInt("Select state from ht_shopping WHERE name = 'flour'"));
		// Going home and back rebuilds the list, which must still read the crossed state.
		Assert.Contains("6. [x] 3 cups flour", app.Run("home") + app.Run("shopping"));
		app.quit();
		Assert.Contains("6. [x] 3 cups flour\n", fixture.start(folder).Run("shopping"));
	}

	[Fact]
	public void deletingCrossedItemsAsksFirstAndHidesEmptyHeaders()
	{
		Player app = withTwoRecipesListed();
		app.Run("shopping");
		app.Run("cross 1");
		app.Run("cross 6");
		Assert.Contains("confirm Message: Only crossed out items will be deleted.", app.Run("deletecrossed"));
		// Answering no deletes nothing, so the crossed leeks row stays.
		Assert.Contains("1. [x] 2 leeks", app.Run("no"));
		app.Run("deletecrossed");
		Assert.StartsWith("== shopping list ==\nMeat & Fish\n1. [ ] 2 chicken breast\nDairy & Eggs\n", app.Run("yes"));
		// Flour was the only Pantry item, so once its rows are deleted the Pantry heading is not
		// drawn.
		Assert.DoesNotContain("Pantry", app.screen());
		Assert.Equal(0, app.local.dynamicDB.Count<Shopping>("WHERE state = 1"));
		Assert.Equal(7, app.local.dynamicDB.Count<Shopping>());
	}

	[Fact]
	public void deletingAllItemsEmptiesListAndDatabase()
	{
		Player app = withTwoRecipesListed();
		app.Run("shopping");
		Assert.Contains("confirm Message: All items in the shopping list will be deleted.", app.Run("deleteall"));
		Assert.StartsWith("== shopping list ==\nheader", app.Run("yes"));
		Assert.Equal(0, app.local.dynamicDB.Count<Shopping>());
	}

	[Fact]
	public void theSharedListLeavesCrossedItemsOut()
	{
		Player app = withTwoRecipesListed();
		app.Run("shopping");
		app.Run("cross 1");
		string email = app.Run("sharelist");
		Assert.Contains("email to  bcc hello@recipeapp.example: Can you pick up a few items?", email);
		Assert.Contains("<b>Meat & Fish</b><br/><ul><li>2 chicken breast<br/></li></ul>", email);
		// Only the email part is searched, because the screen before it still lists the crossed
		// Fruit & Veg row; leeks were the only item in that category, so it must not be sent.
		Assert.DoesNotContain("Fruit & Veg", email.Substring(email.IndexOf("email")));
	}
}
