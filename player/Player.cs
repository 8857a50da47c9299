// The host's part of Pelviren: the scene that Unity would load (every object and wiring, built in code),
// the player loop, the typed commands that stand for the taps, and the text screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Firebase.Messaging;
using UnityEngine;
using UnityEngine.UI;

public class Player
{
	public pelvirenManager manager;
	public htDatabseManager web;
	public htLocalDatabase local;
	public htPanelCategories categories;
	public htPanelShopping shopping;
	public htPanelRecipeDetails details;
	public entersearchitem search;
	public RecordingCanvas recorder;
	Transform chosen, suggestions;
	GameObject managers, canvas;

	/// <summary>
	/// Paths and the cache folder are set up first, before the scene is built, loaded and run until
	/// nothing is pending.
	/// </summary>
	public Player(string url, string dataFolder)
	{
		Engine.Reset();
		Application.persistentDataPath = dataFolder;
		Application.temporaryCachePath = Path.Combine(dataFolder, "cache");
		Application.streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
		Directory.CreateDirectory(Application.temporaryCachePath);
		Engine.Run(() =>
		{
			build(url);
			Engine.Load(managers, canvas);
			Engine.RunUntilIdle();
		});
	}

	static GameObject node(string name, Transform parent)
	{
		var g = new GameObject(name);
		g.transform.SetParent(parent, false);
		return g;
	}

	static T add<T>(string name, Transform parent) where T : Component, new()
	{
		return node(name, parent).AddComponent<T>();
	}

	static Text label(string name, Transform parent, string text = "")
	{
		Text t = add<Text>(name, parent);
		t.text = text;
		return t;
	}

	static InputField field(string name, Transform parent)
	{
		InputField f = add<InputField>(name, parent);
		f.textComponent = add<Text>("text", f.transform);
		f.textComponent.rectTransform.rect = new Rect(0, 0, 600, 40);
		return f;
	}

	static T panel<T>(string name, int which, Transform parent) where T : pelvirenPanel, new()
	{
		T p = add<T>(name, parent);
		p._whichpanel = which;
		return p;
	}

	// A list panel: its content holds the cell that the panel copies for each row.
	static T list<T>(string name, int which, Transform parent) where T : htPanelCategories, new()
	{
		T p = panel<T>(name, which, parent);
		p._scrollrect = p.gameObject.AddComponent<ScrollRect>();
		p._cellParent = node("content", p.transform).transform;
		// The "Row" in the template's name makes print put a cell's pieces on one numbered line.
		p._categoryCell = add<recipeCell>("cellRow", p._cellParent);
		p._categoryCell._nameTXT = label("name", p._categoryCell.transform);
		p._categoryCell._image = add<RawImage>("image", p._categoryCell.transform);
		return p;
	}

	static searchCellItem searchCell(string name, Transform parent)
	{
		searchCellItem s = add<searchCellItem>(name, parent);
		s._itemTXT = label("item", s.transform);
		return s;
	}

	void build(string url)
	{
		managers = new GameObject("managers");
		manager = managers.AddComponent<pelvirenManager>();
		web = managers.AddComponent<htDatabseManager>();
		web.url = url;
		// True makes recipe details open their panel and keeps fetched item categories out of the
		// shopping list.
		web.loadRecipePage = true;
		local = managers.AddComponent<htLocalDatabase>();
		local.dynamicDB = managers.AddComponent<EasySQLiteManager>();
		local.dynamicDB.dataBaseFileName = "pelviren.db";
		managers.AddComponent<firebaseManager>();
		managers.AddComponent<PushNotificator>();
		manager._beepAS = managers.AddComponent<AudioSource>();

		canvas = new GameObject("canvas");
		Transform c = canvas.transform;
		manager._turnMEOn = canvas.AddComponent<RectMask2D>();
		manager._blackScreen = add<turnOff>("black screen", c);
		manager._blankImage = new Texture2D(1, 1) { name = "blank" };
		manager._notAvailable = new Texture2D(1, 1) { name = "not available" };
		manager._mainPanel = node("main panel", c);
		manager._mainPanel.SetActive(false);
		Transform header = node("header", c).transform;
		manager._shareBTN = node("share", header);
		manager._searchBTN = node("search", header);
		manager._sendlistBTN = node("send list", header);
		// Home shows only the share button, so the header starts that way.
		manager._searchBTN.SetActive(false);
		manager._sendlistBTN.SetActive(false);

		pelvirenPanel home = panel<pelvirenPanel>("home", 0, c);
		home._isHome = true;
		label("title", home.transform, "Hello Table");
		categories = list<htPanelCategories>("recipe categories", 1, c);

		shopping = panel<htPanelShopping>("shopping list", 2, c);
		Transform items = node("content", shopping.transform).transform;
		shopping._categoryPrefab = add<categoryItem>("category", items);
		shopping._categoryPrefab._category = label("name", shopping._categoryPrefab.transform);
		ingredient ing = add<ingredient>("ingredientRow", items);
		ing._crossOutTGL = add<Toggle>("crossed", ing.transform);
		// Flipping the toggle runs crossOut, which is how "cross" strikes out an item.
		ing._crossOutTGL.onValueChanged.AddListener(ing.crossOut);
		ing._ingredient = label("name", ing.transform);
		shopping._ingredientPrefab = ing;

		htPanelRecipes recipes = list<htPanelRecipes>("recipes", PANEL_ID.recipes, c);
		recipes.searchHeadingTXT = label("heading", recipes._cellParent);
		details = panel<htPanelRecipeDetails>("recipe details", 6, c);
		buildDetails(details.transform);
		// Each panel sits at the index of its own number, from home at 0 to "to cook" at 7, with
		// recipes in slot 4.
		manager._htPanels = new pelvirenPanel[] { home, categories, shopping, list<htPanelFavs>("favourites", 3, c), recipes,
			list<htPanelCookingTimes>("cooking times", 5, c), details, list<htPanelToCook>("to cook", 7, c) };
		// Home is the bottom entry of the stack. top always reads the last entry.
		manager._activePanels.Add(home);

		enteritem box = add<enteritem>("enter item", c);
		box._enteritemINPUT = field("name", box.transform);
		box._categoryDD = add<Dropdown>("category", box.transform);
		box._categoryDD.captionText = label("caption", box._categoryDD.transform);
		box._dropdowntxt = box._categoryDD.captionText;
		shopping._categoryList = box._categoryDD;
		shopping._enteritem = box;

		search = add<entersearchitem>("search items", c);
		search._enteritemINPUT = field("item", search.transform);
		// Each keystroke refilters the suggestions.
		search._enteritemINPUT.onValueChanged.AddListener(text => search.updteList());
		chosen = node("chosen", search.transform).transform;
		label("title", chosen, "Your items:");
		search._searchCellItemPrefab = searchCell("chosenRow", chosen);
		suggestions = node("suggestions", search.transform).transform;
		label("title", suggestions, "Suggestions:");
		search._itemCellPrefab = searchCell("suggestionRow", suggestions);
		search._searchBTN = add<Button>("search button", search.transform);
		search._searchTXT = label("label", search._searchBTN.transform);
		manager._enterSearchItemPanel = search;

		recorder = add<RecordingCanvas>("recorder", c);
		recorder.gameObject.SetActive(false);
		manager._recordCanvas = recorder;
		manager._scannerRoot = node("scanner root", c).transform;
		manager._scannerPrefab = new GameObject("scanner").transform;
	}

	void buildDetails(Transform d)
	{
		details._scrollrect = d.gameObject.AddComponent<ScrollRect>();
		Transform heading = node("headingRow", d).transform;
		details._heading = new Text[] { label("first word", heading), label("rest", heading) };
		details._rawImage = add<RawImage>("image", d);
		details._rawImage.GetComponent<RectTransform>().rect = new Rect(0, 0, 1080, 720);
		details._time = new Text[6];
		details._mins = new Text[6];
		string[] times = { "prep", "cook", "total" };
		for (int i = 0; i < 6; i++)
		{
			// Even i opens a labelled row and odd i joins the row before it. For example, i = 2
			// and 3 both fill "cookRow", giving two time and unit pairs per row.
			Transform row = i % 2 == 0 ? label(times[i / 2] + "Row", d, times[i / 2]).transform : details._mins[i - 1].transform.parent;
			details._time[i] = label("time", row);
			details._mins[i] = label("unit", row);
		}
		details._serves = label("serves", label("servesRow", d, "serves").transform);
		details._ingredient = label("ingredient", node("ingredients", d).transform);
		details._method = label("method", d);
		details._note = field("note", d);
		resizeInputField resize = details._note.gameObject.AddComponent<resizeInputField>();
		resize.inputField = details._note;
		resize.layoutElement = details._note.gameObject.AddComponent<LayoutElement>();
		details._note.onValueChanged.AddListener(text => details.notesChanging());
		details._note.onValueChanged.AddListener(text => resize.ResizeInput());
		details._note.onEndEdit.AddListener(text => details.OnEditNoteEnd());
		details._youtubebtn = label("video button", d, "Watch the video").gameObject;
		details._youTubeManager = d.gameObject.AddComponent<YoutubeDemoUsage>();
		details._keyboardpadding = node("keyboard padding", d);
	}

	public pelvirenPanel top
	{
		get { return manager._activePanels[manager._activePanels.Count - 1]; }
	}

	// The active components of a type below root, in the order the screen shows them.
	static List<T> cells<T>(Transform root)
	{
		var found = new List<T>();
		for (int i = 0; i < root.childCount; i++)
		{
			GameObject g = root.GetChild(i).gameObject;
			// Inactive objects and everything under them are skipped, so hidden templates and
			// filtered-out suggestions never get a number.
			if (g.activeSelf)
			{
				T c = g.GetComponent<T>();
				if (c != null)
				{
					found.Add(c);
				}
				found.AddRange(cells<T>(g.transform));
			}
		}
		return found;
	}

	// Runs one command, then frames until nothing is pending, and returns the screen.
	public string Run(string line)
	{
		// Alerts from the previous command are dropped, so the screen shows only this one's.
		NativeToolkit.shown.Clear();
		string error = null;
		Engine.Run(() =>
		{
			// An exception is reported above the screen, and the pending frames still run.
			try
			{
				command(line.Trim());
			}
			catch (Exception e)
			{
				Debug.LogError(e);
				error = "error: " + e.Message + Environment.NewLine;
			}
			Engine.RunUntilIdle();
		});
		return error + screen();
	}

	void command(string line)
	{
		string verb = line.Split(' ')[0];
		string rest = line.Substring(verb.Length).Trim();
		// Commands take 1-based numbers. A missing number gives -1, so indexing throws and Run
		// reports the error.
		int n = int.TryParse(rest, out int number) ? number - 1 : -1;
		// Refused before any effect, just as a hidden control can't be tapped.
		if (!onScreen(verb, out string where))
		{
			throw new InvalidOperationException(verb + " needs " + where + " on screen");
		}
		switch (verb)
		{
		case "home":
			manager.home();
			break;
		case "back":
			manager.back();
			break;
		case "search":
			manager.addSearch();
			break;
		case "shopping":
			manager.addShopping();
			break;
		case "favs":
			manager.addFavs();
			break;
		case "tocook":
			manager.addToCook();
			break;
		case "times":
			// The string overload of StartCoroutine finds the coroutine by its method name.
			web.StartCoroutine("getCookingTimes");
			break;
		case "open":
			recipeCell cell = cells<recipeCell>(top.transform)[n];
			if (top._whichpanel == 1)
			{
				cell.openCategory();
			}
			else if (top._whichpanel == 5)
			{
				cell.openCookingTime();
			}
			else
			{
				cell.openRecipe();
			}
			break;
		case "delete":
			if (top._whichpanel == 3)
			{
				cells<recipeCell>(top.transform)[n].deleteFav();
			}
			else
			{
				cells<recipeCell>(top.transform)[n].deleteToCook();
			}
			break;
		case "note":
			// Setting text does not end editing, so onEndEdit is raised as leaving the field
			// would.
			details._note.text = rest;
			details._note.onEndEdit.Invoke(rest);
			break;
		case "fav":
			details.addToFavs();
			break;
		case "addlist":
			details.addToShoppingList();
			break;
		case "item":
			// The format is "name|category". The category must equal a dropdown option's text
			// exactly.
			string[] parts = rest.Split('|');
			shopping.showEnterItem();
			shopping._enteritem._enteritemINPUT.text = parts[0].Trim();
			if (parts.Length > 1)
			{
				int category = shopping._categoryList.options.IndexOf(parts[1].Trim());
				if (category < 0)
				{
					throw new ArgumentException("no category " + parts[1].Trim());
				}
				shopping._categoryList.value = category;
			}
			shopping.saveEnterItem();
			break;
		case "cross":
			Toggle toggle = cells<ingredient>(shopping.transform)[n]._crossOutTGL;
			toggle.isOn = !toggle.isOn;
			break;
		case "deletecrossed":
			shopping.pressedDeleteCrossed();
			break;
		case "deleteall":
			shopping.pressedDeleteAll();
			break;
		case "yes":
		case "no":
			NativeToolkit.answer(verb == "yes");
			break;
		case "sharelist":
			shopping.shareList();
			break;
		case "find":
			categories.showSearchItemPanel();
			break;
		case "type":
			search._enteritemINPUT.text = rest;
			break;
		case "pick":
			// The number counts only the suggestions left visible by the typed text.
			search.AddItem(cells<searchCellItem>(suggestions)[n]._itemTXT);
			break;
		case "add":
			search.AddItem(search._enteritemINPUT.textComponent);
			break;
		case "remove":
			search.ClearSingle(cells<searchCellItem>(chosen)[n]);
			break;
		case "clear":
			search.ClearList();
			break;
		case "go":
			search.makeSearchListCombos();
			break;
		case "scan":
			// The scanner is a device: once it is open, it reads the code the user typed.
			manager.loadQRScanner();
			Engine.RunUntilIdle();
			manager.removeQRScanner(rest);
			break;
		case "push":
			FirebaseMessaging.deliver(new FirebaseMessage { Notification = new FirebaseNotification { Title = "Hello Table", Body = rest }, From = "/topics/PelviRen" });
			break;
		case "pause":
		case "resume":
			// pause sends true, resume sends false.
			Engine.SendMessage("OnApplicationPause", verb == "pause");
			break;
		case "say":
			// The recogniser is a device: it hears what the user typed.
			recorder.gameObject.SetActive(true);
			Engine.RunUntilIdle();
			recorder.onSpeechResult(rest);
			break;
		case "close":
			search.Close();
			break;
		case "video":
			details.playYouTube();
			break;
		case "share":
			manager.shareEmail();
			break;
		default:
			throw new ArgumentException("unknown command " + verb);
		}
	}

	// Whether the control that a command taps is on screen, as the app shows it; where it would be.
	bool onScreen(string verb, out string where)
	{
		switch (verb)
		{
		case "back":
			where = "a panel above home";
			return manager._activePanels.Count > 1;
		case "note":
		case "fav":
		case "addlist":
			where = "the recipe details";
			return top == details;
		case "video":
			where = "the recipe details with a video button";
			return top == details && details._youtubebtn.activeSelf;
		case "item":
		case "cross":
		case "deletecrossed":
		case "deleteall":
		case "sharelist":
			where = "the shopping list";
			return top == shopping;
		case "type":
		case "pick":
		case "add":
		case "remove":
		case "clear":
		case "go":
		case "close":
			where = "the search panel";
			return search.gameObject.activeSelf;
		// Other commands have no screen condition.
		default:
			where = null;
			return true;
		}
	}

	public void quit()
	{
		Engine.Run(Engine.Unload);
	}

	public string screen()
	{
		var sb = new StringBuilder();
		sb.AppendLine("== " + top.name + " ==");
		print(sb, top.transform);
		var buttons = new[] { manager._shareBTN, manager._searchBTN, manager._sendlistBTN };
		sb.AppendLine("header: " + string.Join(", ", buttons.Where(b => b.activeSelf).Select(b => b.name)));
		foreach (GameObject overlay in new[] { search.gameObject, shopping._enteritem.gameObject, recorder.gameObject })
		{
			if (overlay.activeSelf)
			{
				sb.AppendLine("-- " + overlay.name + " --");
				print(sb, overlay.transform);
			}
		}
		if (manager._scannerObject != null && manager._scannerObject.gameObject.activeSelf)
		{
			sb.AppendLine("-- scanner --");
		}
		// Cleared after printing so a started video is reported only once.
		if (details._youTubeManager.playing != null)
		{
			sb.AppendLine("video playing: " + details._youTubeManager.playing);
			details._youTubeManager.playing = null;
		}
		foreach (string s in NativeToolkit.shown)
		{
			sb.AppendLine(s);
		}
		return sb.ToString();
	}

	// One line for each active text, field, toggle and image; a row's pieces share a line, cells numbered.
	static void print(StringBuilder sb, Transform t)
	{
		int cell = 0;
		for (int i = 0; i < t.childCount; i++)
		{
			GameObject g = t.GetChild(i).gameObject;
			if (!g.activeSelf)
			{
				continue;
			}
			// A "Row" becomes one line. Only rows holding a cell component get a number, counted
			// separately under each parent.
			if (g.name.Contains("Row"))
			{
				var pieces = new List<string>();
				collect(g.transform, pieces);
				bool isCell = g.GetComponent<recipeCell>() != null || g.GetComponent<ingredient>() != null || g.GetComponent<searchCellItem>() != null;
				sb.AppendLine((isCell ? ++cell + ". " : string.Empty) + string.Join(" ", pieces));
				continue;
			}
			string own = piece(g);
			if (own != null)
			{
				sb.AppendLine(own);
			}
			print(sb, g.transform);
		}
	}

	static void collect(Transform t, List<string> pieces)
	{
		string own = piece(t.gameObject);
		if (own != null)
		{
			pieces.Add(own);
		}
		for (int i = 0; i < t.childCount; i++)
		{
			if (t.GetChild(i).gameObject.activeSelf)
			{
				collect(t.GetChild(i), pieces);
			}
		}
	}

	/// <summary>
	/// The first match wins, in this order: field, toggle, image, dropdown, text. An image without
	/// a texture and empty text give nothing.
	/// </summary>
	static string piece(GameObject g)
	{
		InputField field = g.GetComponent<InputField>();
		Toggle toggle = g.GetComponent<Toggle>();
		RawImage image = g.GetComponent<RawImage>();
		Dropdown dropdown = g.GetComponent<Dropdown>();
		Text text = g.GetComponent<Text>();
		if (field != null)
		{
			return "[" + field.text + "]";
		}
		if (toggle != null)
		{
			return toggle.isOn ? "[x]" : "[ ]";
		}
		if (image != null)
		{
			return image.texture == null ? null : "[image]";
		}
		if (dropdown != null)
		{
			return "{" + string.Join(" | ", dropdown.options) + "}";
		}
		// Text inside a field is skipped, since the field prints its own text.
		bool inField = g.transform.parent.GetComponent<InputField>() != null;
		return text == null || text.text == string.Empty || inField ? null : text.text;
	}
}
