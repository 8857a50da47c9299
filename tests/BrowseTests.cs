using Xunit;

[Collection("app")]
public class BrowseTests
{
	readonly AppFixture fixture;

	public BrowseTests(AppFixture fixture)
	{
		this.fixture = fixture;
	}

	[Fact]
	public void searchShowsTheRecipeCategoriesOrAlertsWhenTheServerIsDown()
	{
		Assert.StartsWith("== recipe categories ==\n1. Mains [image]\n2. Desserts [image]\n3. Barbecue [image]\n", fixture.start().Run("search"));
		// closedUrl gives a port nobody listens on, so the search request fails and the app is
		// expected to show the connection alert instead of the list.
		Player offline = fixture.start(url: AppFixture.closedUrl());
		Assert.Contains("alert Error: You don't have internet connection.", offline.Run("search"));
	}

	[Fact]
	public void aCategoryShowsItsRecipesWithoutTheHiddenOne()
	{
		Player app = fixture.start();
		app.Run("search");
		// Category 3 holds only two visible rows, so a recipe the server marks hidden must not
		// appear as a third.
		Assert.StartsWith("== recipes ==\n1. BBQ Chicken Wings [image]\n2. BBQ Pork Ribs [image]\nheader: search", app.Run("open 3"));
	}

	[Fact]
	public void aCookingTimeShowsItsRecipes()
	{
		Player app = fixture.start();
		Assert.StartsWith("== cooking times ==\n1. Under 30 mins\n2. 30 mins to 1 hour\n3. Over an hour\n", app.Run("times"));
		Assert.StartsWith("== recipes ==\n1. BBQ Pork Ribs [image]\n2. Chicken & Leek Pie [image]\n3. Lemon Tart [image]\n", app.Run("open 3"));
	}

	[Fact]
	public void aRecipeShowsItsDetailsAndAmounts()
	{
		Player app = fixture.start();
		string screen = AppFixture.open(app, 1, 1);
		// The title keeps its doubled space and upper-cased tail, and fractions stay as written on
		// the recipe, e.g. "1 & 1/2 cups".
		Assert.StartsWith("== recipe details ==\nChicken  & LEEK PIE \n[image]\nprep 25 mins\ncook 45 mins\ntotal 1 hr 10 mins\nserves 4\n"
			+ "2 chicken breasts\n2 leeks, sliced\n1/2 cup butter\n1 & 1/2 cups plain flour\n1 cup milk\nsalt, to taste\n"
			+ "Brown the chicken in the butter, then soften the leeks.\n\nStir in the flour", screen);
		Assert.Contains("3/4 cup bbq sauce", AppFixture.open(app, 3, 2));
		Assert.Contains("1 & 1/5 kg potatoes", AppFixture.open(app, 1, 2));
	}

	[Fact]
	public void hoursShowTheirMinutesOnlyWhenThereAreSome()
	{
		Player app = fixture.start();
		// Minutes add up into hours: 30 prep plus 30 cook gives 60, shown as "1 hr" with no "0
		// mins"; 30 plus 60 gives "1 hr 30 mins", and 15 plus 120 gives "2 hrs 15 mins".
		Assert.Contains("prep 30 mins\ncook 30 mins\ntotal 1 hr\n", AppFixture.open(app, 1, 2));
		Assert.Contains("prep 30 mins\ncook 1 hr\ntotal 1 hr 30 mins\n", AppFixture.open(app, 2, 1));
		Assert.Contains("prep 15 mins\ncook 2 hrs\ntotal 2 hrs 15 mins\n", AppFixture.open(app, 3, 2));
	}

	[Fact]
	public void anUnknownRecipeIsAlerted()
	{
		Assert.Contains("alert ERROR: Recipe apple crumble\nnot found.", fixture.start().Run("say apple crumble"));
	}

	[Fact]
	public void findingByIngredientsSearchesEveryCombination()
	{
		Player app = fixture.start();
		app.Run("find");
		app.Run("type flo");
		app.Run("pick 1");
		app.Run("type eggs");
		app.Run("add");
		// Typing "milk" lists matching suggestions under the items already added, which are
		// numbered in the order they went in.
		Assert.Contains("Your items:\n1. flour\n2. eggs\nSuggestions:\n1. milk\n", app.Run("type milk"));
		app.Run("add");
		// Results are grouped by which typed items they match, with the largest group first: all
		// three items, then flour and milk, then eggs alone; each recipe appears once.
		Assert.StartsWith("== recipes ==\nflour, eggs, milk\n1. Pancakes [image]\nflour, milk\n2. Chicken & Leek Pie [image]\neggs\n3. Lemon Tart [image]\nheader: search\n", app.Run("go"));
		// Running the search is expected to hide the ingredient panel.
		Assert.False(app.search.gameObject.activeSelf);
	}

	[Fact]
	public void findingRefusesBlankDuplicateAndEmptySearchesAndWarnsWhenNothingIsFound()
	{
		Player app = fixture.start();
		app.Run("find");
		Assert.Contains("alert Error: Item is blank.", app.Run("add"));
		app.Run("type sugar");
		app.Run("add");
		Assert.Contains("alert Error: Item exists in list.", app.Run("add"));
		// Removing the only item leaves both lists empty, so the next "go" has nothing to search
		// for.
		Assert.Contains("Your items:\nSuggestions:\n", app.Run("remove 1"));
		Assert.Contains("alert Error: Nothing to search for.", app.Run("go"));
		app.Run("type caviar");
		app.Run("add");
		app.Run("type sugar");
		app.Run("add");
		// Clearing empties the whole item list at once, giving the same error as removing items
		// one at a time.
		app.Run("clear");
		Assert.Contains("alert Error: Nothing to search for.", app.Run("go"));
		app.Run("type caviar");
		app.Run("add");
		Assert.Contains("alert Warning: No Recipes found matching items.", app.Run("go"));
	}

	[Fact]
	public void findingLeavesHiddenRecipesOut()
	{
		Player app = fixture.start();
		app.Run("find");
		int cells = app.search._itemCellPrefab.transform.parent.childCount;
		app.Run("close");
		app.Run("find");
		// Closing and reopening the panel must not add a second set of cells beside the item
		// prefab.
		Assert.Equal(cells, app.search._itemCellPrefab.transform.parent.childCount);
		app.Run("type sugar");
		app.Run("add");
		// Sugar is expected to match only Lemon Tart, because any other recipe containing it is
		// hidden.
		Assert.StartsWith("== recipes ==\nsugar\n1. Lemon Tart [image]\nheader: search", app.Run("go"));
	}
}
