/*
 * Fills one recipe detail screen from lists the caller supplies, then handles its buttons.
 * Setup_htPanelRecipeDetails turns each quantity into whole-and-fraction text and clones one
 * ingredient row per display name. It also splits the title, formats three minute counts into hour
 * and minute slots, restores a saved note and may start loadImageFromServer. The settingup flag
 * covers that work: notesChanging ignores edits while it is set, and it is cleared either at the
 * end of setup or when the image request finishes. addToShoppingList reads the stored ingredient
 * lists back by index, and notes are kept in PlayerPrefs under the recipe name.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class htPanelRecipeDetails : pelvirenPanel
{
    /// <summary>
    /// Set in Start; other code reaches the panel through it.
    /// </summary>
    public static htPanelRecipeDetails instance;
    public GameObject _youtubebtn;
    public YoutubeDemoUsage _youTubeManager;
    public GameObject _keyboardpadding;
    public ScrollRect _scrollrect;
    public Text[] _heading;
    public Text _ingredient;
    public InputField _note;
    public Text[] _time;
    public Text[] _mins;
    public Text _method;
    public RawImage _rawImage;
    /// <summary>
    /// Row clones made by setup. They are destroyed and rebuilt on each setup, and their count
    /// drives the loop in addToShoppingList.
    /// </summary>
    public List<Text> _ingredients = new List<Text>();
    /// <summary>
    /// These lists run in parallel, one entry per ingredient. addToShoppingList reads items,
    /// values, types, optionals, names, ignores and categories with the same index.
    /// </summary>
    public List<int> items = new List<int>();
    public List<string> types = new List<string>();
    public List<string> optionals = new List<string>();
    public List<float> values = new List<float>();
    /// <summary>
    /// Text form of each entry in values, built in setup. It is empty for a zero quantity.
    /// </summary>
    public List<string> valuesDisplay = new List<string>();
    public List<string> names = new List<string>();
    public List<string> ignores = new List<string>();
    public List<string> categories = new List<string>();
    public string _imagePath, _imagetype, _imagename;
    public string _recipename;
    public string _video;
    public Text _serves;    
    public int _id;
    /// <summary>
    /// True while setup runs or its image is still loading. It starts true, so note changes before
    /// the first setup are ignored.
    /// </summary>
    bool settingup = true;
    /// <summary>
    /// Set once the keyboard padding has been shown for the current edit. OnEditNoteEnd and setup
    /// reset it.
    /// </summary>
    bool keyboardloaded;
    public bool pressedVideo;

    void Start()
    {
        instance = this;
        // The ingredient Text is only a template for clones. The video button stays hidden until a
        // setup supplies a video.
        _ingredient.gameObject.SetActive(false);
        _youtubebtn.SetActive(false);
    }

    public void notesChanging()
    {
        Debug.Log(settingup + ":" + keyboardloaded);

        // Changes made while the panel is being filled, such as restoring the saved note, are not
        // treated as the user typing.
        if (settingup)
        {
            return;
        }

        // Only the first change of an edit adds the padding and schedules the scroll. Later
        // keystrokes do nothing until keyboardloaded is reset.
        if (!keyboardloaded)
        {
            keyboardloaded = true;
            _keyboardpadding.SetActive(true);
            // The scroll runs a tenth of a second later, after the padding is active, so the
            // layout can include it before scrolling.
            Invoke("showNotes", 0.1f);
        }
    }

    void startPlayingYT()
    {
        _youTubeManager.PlayFromInput(_video);
    }


    public void playYouTube()
    {
        pressedVideo = true;
        Debug.Log("Setting pressedvideo to " + pressedVideo);

        Debug.Log("playing video " + _video + ":" + pressedVideo);
        _youTubeManager.PlayFromInput(_video);
    }



    void showNotes()
    {
        // 0 is the bottom of the scroll content.
        _scrollrect.verticalNormalizedPosition = 0f;
    }

    /// <summary>
    /// ptm, ctm and ttm are minute counts, each shown in its own pair of time slots. showname and
    /// vl must line up by index. loadPage decides whether the image request and the page-load
    /// counter run.
    /// </summary>
    public void Setup_htPanelRecipeDetails(int i, string n, string im, int ptm, int ctm, int ttm, List<string> showname, string m, List<int>it, List<string> ty, List<string> op, List<float> vl, List<string> nm, List<string> ig, string serves, bool loadPage, string v)
    {
        _serves.text = serves;
        settingup = true;
        // Each setup starts scrolled to the top, with the padding hidden and no edit in progress.
        _scrollrect.verticalNormalizedPosition = 1f;
        keyboardloaded = false;
        _keyboardpadding.SetActive(false);
        items.Clear();
        // The fields take the caller's lists themselves, not copies.
        items = it;
        ignores = ig;
        // This method empties categories and does not refill it. addToShoppingList needs one entry
        // per ingredient in it by the time it runs.
        categories.Clear();
        types.Clear();
        types = ty;
        optionals.Clear();
        optionals = op;
        values.Clear();
        values = vl;

        valuesDisplay.Clear();
        // Each quantity becomes display text. Zero gives an empty string, a whole number prints as
        // is, and anything else becomes a whole part plus a reduced fraction of hundredths.
        for (int j = 0; j < values.Count; j++)
        {
            float wholeNumber = Mathf.Round(values[j]);
            if (values[j] == 0)
            {
                valuesDisplay.Add(string.Empty);
            }
            else if (values[j] / wholeNumber == 1)
            {
                valuesDisplay.Add(values[j].ToString());
            }
            else
            {
                // When rounding went up, step back to the floor: 0.75 rounds to 1, which becomes
                // 0, leaving a fraction of 0.75.
                if (wholeNumber > values[j])
                {
                    wholeNumber = wholeNumber - 1;
                }
                float fraction = values[j] - wholeNumber;
                // hundredths, rid of the float's error (0.3 is 30, 0.125 stays 12.5)
                float numerator = Mathf.Round(fraction * 10000) / 100;
                float denominator = 100;

                // Counts div down from the numerator and stops at the first value that divides
                // both parts. For 0.75 the parts are 75/100; 75 down to 26 fail and 25 divides
                // both, giving 3/4. For 0.125, 12.5 divides itself and 100, giving 1/8. When
                // nothing above 1 fits, the fraction stays over 100.
                float div = numerator;
                bool found = false;
                while (!found)
                {
                    if (div <= 1)
                    {
                        found = true;
                        break;
                    }
                    if (numerator % div == 0 && denominator % div == 0)
                    {
                        numerator = numerator / div;
                        denominator = denominator / div;
                        found = true;
                    }
                    else
                    {
                        div = div - 1f;
                    }
                }
                // 1.25 becomes 1 and 1/4 and shows as "1 & 1/4". Below 1, only the fraction shows,
                // e.g. "3/4".
                if (wholeNumber > 0)
                {
                    valuesDisplay.Add(wholeNumber.ToString() + " & " + numerator.ToString() + "/" + denominator.ToString());
                }
                else   
                {
                    valuesDisplay.Add(numerator.ToString() + "/" + denominator.ToString());
                }

            }
        }
        names.Clear();
        names = nm;
        _video = v;
        // An empty video string hides the play button; any other value shows it.
        if (v == string.Empty)
        {
            _youtubebtn.SetActive(false);
        }
        else
        {
            _youtubebtn.SetActive(true);
        }
        
        _rawImage.texture = null;
        // The shared blank image fills the picture until loadImageFromServer succeeds.
        _rawImage.texture = pelvirenManager.instance._blankImage;
        // Cleared first, so a recipe without a saved note does not show the previous recipe's
        // note.
        _note.text = string.Empty;

        // Rows from the previous recipe are destroyed before new clones are made.
        for (int j = 0; j < _ingredients.Count; j++)
        {
            Destroy(_ingredients[j].gameObject);
        }
        _ingredients.Clear();

        // One row per display name. valuesDisplay is indexed with the same s, so showname must not
        // be longer than values.
        for (int s = 0; s < showname.Count; s++)
        {
            Text t = Instantiate(_ingredient);
            if (valuesDisplay[s] == string.Empty)
            {
                // With no quantity, leading spaces are trimmed. With a quantity, the name is
                // appended directly after the quantity text.
                t.text = showname[s].TrimStart();
            }
            else
            {
                t.text = valuesDisplay[s] + showname[s];
            }
            t.transform.SetParent(_ingredient.transform.parent, false);
            t.gameObject.SetActive(true);
            _ingredients.Add(t);
        }

        _recipename = n;
        // The first word goes to _heading[0]. The rest are joined with spaces, padded by one space
        // at each end and upper-cased into _heading[1]. "Lemon chicken pie" gives "Lemon" and "
        // CHICKEN PIE ". A single word hides the second heading.
        string[] split = n.Split(' ');
        if (split.Length == 1)
        {
            _heading[0].text = n;
            _heading[1].gameObject.SetActive(false);
        }
        else
        {
            _heading[0].text = split[0];
            string htname = " ";
            for (int j = 1; j < split.Length; j++)
            {
                htname += split[j] + " ";
            }
            _heading[1].gameObject.SetActive(true);
            _heading[1].text = htname.ToUpper();
        }


        // Slots 0/1 show ptm, 2/3 show ctm and 4/5 show ttm; in each pair the first is hours and
        // the second is minutes. Under 60, only the minute slot shows, so 45 gives "45 mins".
        if (ptm < 60)
        {
            _time[0].gameObject.SetActive(false);
            _mins[0].gameObject.SetActive(false);
            _time[1].gameObject.SetActive(true);
            _mins[1].gameObject.SetActive(true);
            _time[1].text = ptm.ToString();
            _mins[1].text = "mins";
        }
        else
        {
            _time[0].gameObject.SetActive(true);
            _mins[0].gameObject.SetActive(true);
            _time[1].gameObject.SetActive(true);
            _mins[1].gameObject.SetActive(true);
            // 135 gives 2 and 15, shown as "2 hrs 15 mins". 60 gives 1 and 0; zero minutes hide
            // the second slot, leaving "1 hr".
            int hours = (int)Mathf.Floor(ptm / 60f);
            int mins = ptm % 60;
            if (mins == 0)
            {
                _time[1].gameObject.SetActive(false);
                _mins[1].gameObject.SetActive(false);
            }
            _time[0].text = hours.ToString();
            _time[1].text = mins.ToString();
            string hoursstr = "hrs";
            if (hours == 1)
            {
                hoursstr = "hr";
            }
            string minsstr = "mins";
            if (mins == 1)
            {
                minsstr = "min";
            }
            _mins[0].text = hoursstr;
            _mins[1].text = minsstr;
        }

        // Same layout as above, using slots 2 and 3.
        if (ctm < 60)
        {
            _time[2].gameObject.SetActive(false);
            _mins[2].gameObject.SetActive(false);
            _time[3].gameObject.SetActive(true);
            _mins[3].gameObject.SetActive(true);
            _time[3].text = ctm.ToString();
            _mins[3].text = "mins";
        }
        else
        {            
            _time[2].gameObject.SetActive(true);
            _mins[2].gameObject.SetActive(true);
            _time[3].gameObject.SetActive(true);
            _mins[3].gameObject.SetActive(true);
            int hours = (int)Mathf.Floor(ctm / 60f);
            int mins = ctm % 60;
            if (mins == 0)
            {
                _time[3].gameObject.SetActive(false);
                _mins[3].gameObject.SetActive(false);
            }
            _time[2].text = hours.ToString();
            _time[3].text = mins.ToString();
            string hoursstr = "hrs";
            if (hours == 1)
            {
                hoursstr = "hr";
            }
            string minsstr = "mins";
            if (mins == 1)
            {
                minsstr = "min";
            }
            _mins[2].text = hoursstr;
            _mins[3].text = minsstr;
        }

        // Same layout again, using slots 4 and 5.
        if (ttm < 60)
        {
            _time[4].gameObject.SetActive(false);
            _mins[4].gameObject.SetActive(false);
            _time[5].gameObject.SetActive(true);
            _mins[5].gameObject.SetActive(true);
            _time[5].text = ttm.ToString();
            _mins[5].text = "mins";
        }
        else
        {
            _time[4].gameObject.SetActive(true);
            _mins[4].gameObject.SetActive(true);
            _time[5].gameObject.SetActive(true);
            _mins[5].gameObject.SetActive(true);
            int hours = (int)Mathf.Floor(ttm / 60f);
            int mins = ttm % 60;
            if (mins == 0)
            {
                _time[5].gameObject.SetActive(false);
                _mins[5].gameObject.SetActive(false);
            }
            _time[4].text = hours.ToString();
            _time[5].text = mins.ToString();
            string hoursstr = "hrs";
            if (hours == 1)
            {
                hoursstr = "hr";
            }
            string minsstr = "mins";
            if (mins == 1)
            {
                minsstr = "min";
            }
            _mins[4].text = hoursstr;
            _mins[5].text = minsstr;
        }

       

        _id = i;
        _method.text = m;
        // Notes are stored in PlayerPrefs under the full recipe name, the same key that
        // OnEditNoteEnd writes and deletes.
        string noteStr = PlayerPrefs.GetString(n);
        if (!string.IsNullOrEmpty(noteStr))
        {
            _note.text = noteStr;
        }
        _imagePath = im;
        _imagename = Path.GetFileName(_imagePath);
        // The type is the text after the first dot of the file name, so "pie.jpg" gives "jpg".
        // Only jpg images are requested from the server.
        _imagetype = _imagename.Split('.')[1];
        // setting up ends here, unless the image is still to load
        settingup = loadPage && htDatabseManager.instance.loadRecipePage && _imagetype == "jpg";

        if (loadPage)
        {
            if (htDatabseManager.instance.loadRecipePage && _imagetype == "jpg")
            {
                // Requests the picture by its file name under the server's recipe image folder.
                // The coroutine clears settingup when it ends.
                StartCoroutine(loadImageFromServer(Path.Combine("/pelviren/images/recipes", _imagename)));
            }

            // A PlayerPrefs counter tracks page loads. A missing key counts as 0, values 0 to 3
            // are incremented, and 4 resets to 0 and calls notificationSetup. Starting from no
            // stored value, the fifth load triggers it. A negative stored value stops the
            // counting.
            int loadpage = 0;
            if (PlayerPrefs.HasKey("ht_loadedrecipe"))
            {
                loadpage = PlayerPrefs.GetInt("ht_loadedrecipe");
            }
            Debug.Log("LOADING RECPE PAGE " + loadpage);

            if (loadpage >= 0)
            {
                if (loadpage == 4)
                {   
                    loadpage = 0;
                    PushNotificator.instance.notificationSetup();
                    PlayerPrefs.SetInt("ht_loadedrecipe", loadpage);
                    PlayerPrefs.Save();
                }
                else
                {
                    loadpage++;
                    PlayerPrefs.SetInt("ht_loadedrecipe", loadpage);
                    PlayerPrefs.Save();
                }
            }
        }
        // Runs on every setup, whether or not loadPage is set.
        StartCoroutine(htDatabseManager.instance.getCategoroies(true));
    }

    IEnumerator loadImageFromServer(string serverpath)
    {
        WWWForm htform = new WWWForm();
        htform.AddField("fullpath", serverpath);

        // The requested size is the picture's on-screen rect scaled by cellimageratio and capped
        // at 800 per side. A 500 by 300 rect with ratio 2 asks for 800 by 600.
        RectTransform rt = _rawImage.GetComponent<RectTransform>();
        int webwidth = (int)((rt.rect.width) * pelvirenManager.instance.cellimageratio);
        int webheight = (int)((rt.rect.height) * pelvirenManager.instance.cellimageratio);
        if (webwidth > 800)
        {
            webwidth = 800;
        }
        if (webheight > 800)
        {
            webheight = 800;
        }
        htform.AddField("width", webwidth.ToString());
        htform.AddField("height", webheight.ToString());
        htform.AddField("type", _imagetype);

        WWW htdata = new WWW(htDatabseManager.instance.url + "/downloadImage.php", htform);
        // Waits for the request to complete before reading its bytes.
        yield return htdata;
        Texture2D img = new Texture2D(1, 1, TextureFormat.RGB24, false);
        // If the bytes do not decode as an image, the blank texture from setup stays.
        if (img.LoadImage(htdata.bytes))
        {
            _rawImage.texture = img;
        }
        img = null;
        htdata.Dispose();
        htdata = null;
        // The image work is over, so note edits count from now on.
        settingup = false;
        pelvirenManager.instance.gc();
    }

    public void OnEditNoteEnd()
    {
        // A non-empty note is saved under the recipe name. An empty one removes any saved entry,
        // so no empty note is kept.
        if (_note.text != string.Empty)
        {
            PlayerPrefs.SetString(_recipename, _note.text);
            PlayerPrefs.Save();
        }
        else if (PlayerPrefs.HasKey(_recipename))
        {
            Debug.Log("NNED TO DELETE PREF " + _recipename);
            PlayerPrefs.DeleteKey(_recipename);
            PlayerPrefs.Save();
        }
        // Ending the edit resets the padding, so the next edit shows it again.
        keyboardloaded = false;
        _keyboardpadding.SetActive(false);
    }

    public void addToFavs()
    {
        pelvirenManager.instance.addToFavs(_id, _recipename, _imagePath);
    }

    public void addToShoppingList()
    {
        bool startCooking = false;
        // The panel shown before this one is second from the end of _activePanels, so at least two
        // panels must be active. Coming from anywhere but the recipes panel sets startCooking.
        if (pelvirenManager.instance._activePanels[pelvirenManager.instance._activePanels.Count - 2]._whichpanel != PANEL_ID.recipes)
        {
            startCooking = true;
        }

        // Stores one shopping record per displayed row, indexed in parallel with the other lists.
        // An ingredient marked "yes" in ignores is stored with value 0 and no type.
        for (int i = 0; i < _ingredients.Count; i++)
        {
            if (ignores[i] != "yes")
            {
                htLocalDatabase.instance.InsertShoppingRecord(items[i], _id, values[i], types[i], optionals[i], names[i], categories[i], -99999999, 0);
            }
            else
            {
                htLocalDatabase.instance.InsertShoppingRecord(items[i], _id, 0f, string.Empty, optionals[i], names[i], categories[i], -99999999, 0);
            }
        }
        pelvirenManager.instance.addShopping();
        pelvirenManager.instance.addToToCook(_id, _recipename, _imagePath, startCooking);
    }
}
