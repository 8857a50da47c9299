/*
 * Keeps a stack of UI panels in _activePanels, where the last entry is the one on screen, and
 * rearranges it as menu buttons are pressed. Each addX method finds the panel with panelLoaded. It
 * then either appends the panel through addPanel or pulls it to the top through reOrderPanels;
 * both hide the entry underneath and show the new top with setPosition. A QR scanner object can
 * sit over the stack: _qrloaded tracks it, and most navigation calls close it through
 * removeQRScanner. back pops one entry, and home resets the stack to panel 0 alone.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using UnityEngine.UI;



public class pelvirenManager : MonoBehaviour
{
	public Transform _scannerRoot;
	public Transform _scannerObject;
	public Transform _scannerPrefab;
	public RecordingCanvas _recordCanvas;
	public entersearchitem _enterSearchItemPanel;
	public GameObject _shareBTN, _sendlistBTN, _searchBTN;
	public AudioSource _beepAS;
	/// <summary>
	/// True from loadQRScanner until removeQRScanner. It stops the scanner being opened twice and
	/// tells the navigation methods to close it.
	/// </summary>
	private bool _qrloaded;
	public UnityEngine.UI.RectMask2D _turnMEOn;
	/// <summary>
	/// Set in Awake; other classes reach the stack and the header buttons through it.
	/// </summary>
	public static pelvirenManager instance;
	/// <summary>
	/// The last entry is shown and the one below it is hidden on every push. Methods index Count-1
	/// and Count-2 directly, so they expect enough entries to be present.
	/// </summary>
	public List<pelvirenPanel> _activePanels = new List<pelvirenPanel>();
	/// <summary>
	/// Indexed by panel id: _htPanels[wp] must be the panel whose _whichpanel is wp, because
	/// methods search _activePanels by _whichpanel and then push _htPanels[wp].
	/// </summary>
	public pelvirenPanel[] _htPanels;
	public GameObject _mainPanel;
	public bool _intoCookMenu;
	public Texture2D _blankImage,_notAvailable;
	public List<string> _categories = new List<string>();
	public turnOff _blackScreen;
	public float cellimageratio;
	public bool connectionerror, has_and,has_barbecue,has_barbecued,has_apostrophe;

	void Awake ()
	{
		instance = this;
		_turnMEOn.enabled = true;
		// Ratio of screen width to 800; the float divisor keeps the fraction, e.g. 1080 / 800f =
		// 1.35.
		cellimageratio = Screen.width / 800f;
	}

	void Start()
	{
		Application.targetFrameRate = 60;
		Screen.orientation = ScreenOrientation.Portrait;

		// Runs as a coroutine on the database manager, so Start returns before the categories
		// arrive.
		StartCoroutine (htDatabseManager.instance.getCategoroies (false));
	}
	public void noInternet()
	{
		Debug.Log ("You don't have internet connection.");
		NativeToolkit.ShowAlert("Error", "You don't have internet connection.", null, "OK");
	}
	public void noDatabase()
	{
		Debug.Log ("You don't have databse connection.");
		NativeToolkit.ShowAlert("Databse Error", "Unabele to connect to database.\nPlease check your internet connection.", null, "OK");
	}

	public void loadQRScanner()
	{
		if (_qrloaded) {
			return;
		}
		// If the top panel has id 0, the main panel is switched on first, as the addX methods do
		// when the stack holds one entry.
		if (_activePanels [_activePanels.Count -1]._whichpanel == 0) {
			_mainPanel.SetActive (true);
		}
		_qrloaded = true;		
		if(_scannerObject == null){
			_scannerObject = Instantiate (_scannerPrefab);
			_scannerObject.SetParent (_scannerRoot, false);
			_scannerObject.SetAsLastSibling ();
		} else {
			_scannerObject.gameObject.SetActive (true);
		}

		// Hides the current top panel; making the scanner the last sibling draws it above the
		// other children of _scannerRoot.
		_activePanels [_activePanels.Count - 1].setPosition (false);
		_scannerObject.SetAsLastSibling ();
	}

	public void addShoppingAfterQR(string dataText)
	{
		Debug.Log ("addShopping aftrQR "+dataText);
		// panelLoaded returns 0 when the panel is absent, so 0 means push a new entry. Otherwise
		// the entry moves to the top, or is shown again if it is already there.
		int oldPos = panelLoaded (2);
		if (oldPos == 0) 
		{
			addPanel (2);
		}
		else 
		{
			if(oldPos != _activePanels.Count-1)
			{
				reOrderPanels (2, (oldPos));
			}
			else
			{
				_activePanels[_activePanels.Count -1].setPosition (true);
			}
		}
		_sendlistBTN.SetActive (true);
		// Clearing this lets addShopping rerun the shopping setup when that panel is already on
		// top.
		htDatabseManager.instance.loadRecipePage = false;
		// The only difference from addRecipeAfterSTT is the false flag passed to getRecipeDetails.
		StartCoroutine (htDatabseManager.instance.getRecipeDetails (dataText, false));
		if(_recordCanvas.active)
		{
			_recordCanvas.Hide ();
		}
	}



	public void addRecipeAfterSTT(string v)
	{
		StartCoroutine (htDatabseManager.instance.getRecipeDetails (v, true));
	}

	public void removeQRScanner(string dataText = "")
	{
		// Cleared before addShoppingAfterQR, so addPanel and reOrderPanels, which call back here
		// while the flag is set, do not re-enter.
		_qrloaded = false;
		if(dataText!=string.Empty)
		{
			addShoppingAfterQR(dataText);
		}

		_scannerObject.SetAsFirstSibling ();
		_scannerObject.gameObject.SetActive (false);
		// The scanner is destroyed rather than kept, so the next loadQRScanner finds
		// _scannerObject null and instantiates a fresh one from _scannerPrefab.
		Destroy (_scannerObject.gameObject);
		gc ();
	}

	public void gc()
	{
		Resources.UnloadUnusedAssets ();
	}

	public void addToFavs(int id,string n,string im)
	{
		htLocalDatabase.instance.InsertFavRecord (id, n , im);
	}

	public void addToToCook(int id,string n,string im,bool showmessage)
	{
		htLocalDatabase.instance.InsertToCookRecord (id, n , im,showmessage);
	}

	/// <summary>
	/// Calls the method named by a on this component through Invoke with zero delay, so it runs
	/// outside this call; a name that matches no method does nothing here.
	/// </summary>
	public void InvokeAction(string a)
	{
		Invoke (a, 0f);
	}
	#region PANEL_FUNCTIONS
	public void shareEmail()
	{
		if (_qrloaded) {
			removeQRScanner (string.Empty);
		}

		Debug.Log ("Pressed share email");
		string _message;
		_message = "Hi, Look what I just got. <br/>It’s so quick and easy to use. The recipes are great and the shopping list function is fantastic. <br/><br/>Check it out...!!!<br/><br/>App Store Link: <a href='https://apps.example/app/pelviren'>https://apps.example/app/pelviren</a><br/><br/>Website: <a href='http://www.pelviren.example'>http://www.pelviren.example</a>";
		NativeToolkit.SendEmail("You should see this App", _message, "", "", "", "hello@pelviren.example");
	}
    
	/// <summary>
	/// Linear search for the first entry with _whichpanel == wp. It returns 0 both for a match at
	/// index 0 and for no match, so callers read 0 as not loaded.
	/// </summary>
	public int panelLoaded(int wp)
	{
		for (int i = 0; i < _activePanels.Count; i++) {
			if (_activePanels [i]._whichpanel == wp) {
				return i;
			}
		}
		return 0;
	}

	private void addPanel(int wp)
	{		
		if (_qrloaded) {
			removeQRScanner (string.Empty);
		}
		// Appends only when this panel is not already on top, so pushing the shown panel twice
		// adds no duplicate. Either way its RectTransform goes last among its siblings so it draws
		// on top.
		if (_activePanels [_activePanels.Count - 1]._whichpanel != wp) {
			_activePanels.Add (_htPanels [wp]);
		}
		_htPanels[wp]._rect.SetAsLastSibling ();
		_activePanels [_activePanels.Count - 2].setPosition (false);
		_activePanels [_activePanels.Count - 1].setPosition (true);
		gc ();
	}

	private void reOrderPanels(int wp,int pp)
	{
		if (_qrloaded) {
			removeQRScanner (string.Empty);
		}
		_htPanels [wp]._rect.SetAsLastSibling ();
		// Moves the existing entry to the end without duplicating it: [0,1,2] with wp=1 and pp=1
		// becomes [0,2,1], hiding 2 and showing 1.
		_activePanels.RemoveAt (pp);
		_activePanels.Add (_htPanels [wp]);
		_activePanels [_activePanels.Count - 2].setPosition (false);
		_activePanels [_activePanels.Count - 1].setPosition (true);
		gc ();

	}

	public void addSearch()
	{
		// With only the base entry present, the main panel container is switched on before the
		// first push.
		if (_activePanels.Count == 1) 
		{
			_mainPanel.SetActive (true);
			addPanel (1);
		} else {
			int oldPos = panelLoaded (1);
			if (oldPos == 0) 
			{
				addPanel (1);
			} 
			else 
			{
				// Already on top with no scanner open: nothing moves and the setup is skipped.
				if(oldPos == _activePanels.Count-1 && !_qrloaded )
				{
					return;
				}
				reOrderPanels (1, (oldPos));
			}
		}
		if (_qrloaded) {
			removeQRScanner (string.Empty);
		} else {
			htPanelCategories.instance.Setup_htPanelCategories ();				
		}

	}

	public void addShopping()
	{		
		Debug.Log ("addShopping");
		htLocalDatabase.instance.getMaxShoppingLIST();

		if (_activePanels.Count == 1)
		{			
			_mainPanel.SetActive (true);
			addPanel (2);
		} else {
			int oldPos = panelLoaded (2);
			if (oldPos == 0) 
			{
				addPanel (2);
			} 
			else 
			{
				if(oldPos == _activePanels.Count-1 && !_qrloaded)
				{
					// When shopping is already on top, setup reruns only once after each reset of
					// loadRecipePage, which addShoppingAfterQR clears.
					if(!htDatabseManager.instance.loadRecipePage)
					{
						htDatabseManager.instance.loadRecipePage=true;
						htPanelShopping.instance.Setup_htPanelShopping ();
					}
					return;
				}
				reOrderPanels (2, (oldPos));
			}
		}
		_sendlistBTN.SetActive (true);
		if (_qrloaded) {
			removeQRScanner (string.Empty);
		} else {
			htPanelShopping.instance.Setup_htPanelShopping ();								
		}	
	}

	public void addFavs()
	{
		if (_activePanels.Count == 1) 
		{			
			_mainPanel.SetActive (true);
			addPanel (3);
		} else {
			int oldPos = panelLoaded (3);
			if (oldPos == 0) 
			{
				addPanel (3);
			} 
			else 
			{
				if(oldPos == _activePanels.Count-1 && !_qrloaded)
				{
					return;  
				}
				reOrderPanels (3, (oldPos));
			}
		}
		if (_qrloaded) {
			removeQRScanner (string.Empty);
		} else {
			htPanelFavs.instance.Setup_htPanelFavs ();								
		}
	}

   public void addToCook()
	{
		if (_activePanels.Count == 1) 
		{			
			_mainPanel.SetActive (true);
			addPanel (7);	 
		} else {
			int oldPos = panelLoaded (7);
			if (oldPos == 0) 
			{
				addPanel (7);
			} 
			else 
			{
				if(oldPos == _activePanels.Count-1 && !_qrloaded)
				{
					return;  
				}
				reOrderPanels (7, (oldPos));
			}
		}
		if (_qrloaded) {
			removeQRScanner (string.Empty);
		} else {
			htPanelToCook.instance.Setup_htPanelToCook ();								
		}
	}

	public void addRecipes()
	{		
		if (_qrloaded) {
			removeQRScanner (string.Empty);
		}
		// Unlike addSearch and the similar methods, there is no early return when the panel is
		// already on top. reOrderPanels then removes and re-appends it, which leaves the order
		// unchanged but reapplies setPosition.
		int oldPos = panelLoaded (PANEL_ID.recipes);
		if (oldPos == 0) 
		{
			addPanel (PANEL_ID.recipes);
		} 
		else 
		{
			reOrderPanels (PANEL_ID.recipes, (oldPos));
		}
	}

	public void addCookingTimes()
	{
		if (_qrloaded) {
			removeQRScanner (string.Empty);
		}
		int oldPos = panelLoaded (5);
		if (oldPos == 0) 
		{
			addPanel (5);
		} 
		else 
		{
			reOrderPanels (5, (oldPos));
		}
	}

	public void addRecipeDetails()
	{
		if (_qrloaded) {
			removeQRScanner (string.Empty);
		}
		int oldPos = panelLoaded (6);
		if (oldPos == 0) 
		{
			addPanel (6);
		} 
		else 
		{
			reOrderPanels (6, (oldPos));
		}
	}

	public void home()
	{
		Debug.Log ("pressed home");
		if (_qrloaded) {
			removeQRScanner (string.Empty);
			Debug.Log ("have removed qr scanner home");
		}
		_mainPanel.SetActive (false);
		// Starts at 1 so the entry at index 0 is not moved off screen.
		for (int i = 1; i < _activePanels.Count; i++)
		{
			_activePanels[i].setPosition (false);
		}
		// The stack is rebuilt as _htPanels[0] alone, whatever was at index 0 before.
		_activePanels.Clear ();
		_activePanels.Add (_htPanels [0]);
		_activePanels [0].setPosition (true);
	}

	public void back()
	{
		
		if (_qrloaded) {
			removeQRScanner (string.Empty);
		} else {
			int positions = _activePanels.Count;
			// Going from two entries to one switches the main panel off, mirroring the addX
			// methods that switch it on at one entry.
			if (positions == 2)
			{
				_mainPanel.SetActive (false);
			}
			_activePanels [positions - 1].setPosition (false);
			_activePanels.RemoveAt (positions - 1);
		}
		_activePanels [_activePanels.Count - 1].setPosition (true);
		gc ();
	}
    #endregion
}
