/*
 * Builds and edits the shopping list screen: category headings, ingredient rows under them, an
 * entry form for manual items, deletion and emailing. Setup_htPanelShopping clears the screen,
 * fills the category dropdown and asks the local database for each category's records;
 * turnOnIngredients then gives every row its text. setupCategory sets _currentCategory and
 * setupIngredient attaches new rows to it, so a category must be set before its rows are added.
 * Rows live both in _ingredients and in their heading's own list, and deletions keep both in step.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

public class htPanelShopping : pelvirenPanel
{
    public static htPanelShopping instance;
    public categoryItem _categoryPrefab;
    public ingredient _ingredientPrefab;
    public Dropdown _categoryList;
    public enteritem _enteritem;
    /// <summary>
    /// The heading that setupIngredient adds rows to. It is set by setupCategory, or by
    /// saveEnterItem when the category already exists.
    /// </summary>
    categoryItem _currentCategory;

    public List<categoryItem> _slcategoryies = new List<categoryItem>();
    public List<ingredient> _ingredients = new List<ingredient>();

    void Start()
    {
        instance = this;
        _categoryPrefab.gameObject.SetActive(false);
        _ingredientPrefab.gameObject.SetActive(false);
        _enteritem.gameObject.SetActive(false);
    }

    public void showEnterItem()
    {
        // Selects the last category in the dropdown and clears the form before it opens.
        _categoryList.value = pelvirenManager.instance._categories.Count - 1;
        _enteritem.gameObject.SetActive(true);
        _enteritem._enteritemINPUT.text = string.Empty;
        _enteritem._dropdowntxt.text = "Select a Category";
    }

    public void closeEnterItem()
    {
        _enteritem.gameObject.SetActive(false);
    }

    public void shareList()
    {
        string allcats = string.Empty;
        // Only uncrossed rows (state 0) are shared, and a category whose rows are all crossed out
        // is left out. Each kept category becomes a bold title followed by a bulleted list.
        for (int i = 0; i < _slcategoryies.Count; i++)
        {
            bool hasUncrossed = false;
            for (int j = 0; j < _slcategoryies[i]._ingredients.Count; j++)
            {
                if (_slcategoryies[i]._ingredients[j].state == 0)
                {
                    hasUncrossed = true;
                    break;
                }
            }
            if (hasUncrossed)
            {
                allcats += "<br/><b>" + _slcategoryies[i]._category.text + "</b><br/><ul>";
                string allings = string.Empty;
                for (int j = 0; j < _slcategoryies[i]._ingredients.Count; j++)
                {
                    if (_slcategoryies[i]._ingredients[j].state == 0)
                    {
                        allings += "<li>" + _slcategoryies[i]._ingredients[j]._ingredient.text + "<br/></li>";
                    }
                }
                allcats += allings + "</ul>";
            }
        }

        Debug.Log("Pressed share list");

        string body = "<html><body>"
                    + "Hello,"
                    + "<br/><br/>"
                    + "I’m cooking a delicious meal and wondered if you wouldn’t mind picking up a few extra things.<br/><br/>"
                    + allcats
                    + "<br/><br/>"
                    + "Thanks!"
                    + "<br/><br/>"
                    + "Check out the Hello TABLE App:"
                    + "<a href='https://itunes.apple.com/us/app/pelviren/id000000000?ls=1&mt=8'>https://itunes.apple.com/us/app/pelviren/id000000000?ls=1&mt=8</a>"
                    + "<br/><br/>"
                    + "Website: <a href='http://www.recipeapp.example'>http://www.recipeapp.example</a>"
                    + "</body></html>";
        // Hands the subject line and the HTML body to NativeToolkit.SendEmail.
        NativeToolkit.SendEmail("Can you pick up a few items?",
                                body,
                                string.Empty,
                                string.Empty,
                                string.Empty,
                                "hello@recipeapp.example");
    }

    public void saveEnterItem()
    {   
        Debug.Log(_enteritem._enteritemINPUT.text + ":" + _enteritem._categoryDD.captionText.text);
  
        // An empty name only shows an alert; the form still closes at the end.
        if (_enteritem._enteritemINPUT.text == string.Empty)
        {
            NativeToolkit.ShowAlert("Error","You must enter a name  for the item");
        }
        else
        {
            int cp = -1;
            // Finds the heading whose text matches the chosen dropdown caption. If none exists,
            // setupCategory creates one. Otherwise the heading is reused and shown again, since
            // checkCategoryHeadings may have hidden it.
            for (int i = 0; i < _slcategoryies.Count; i++)
            {
                if (_slcategoryies[i]._category.text == _enteritem._categoryDD.captionText.text)
                {
                    cp = i;
                    break;
                }
            }
            Debug.Log("CP IS " + cp);

            if (cp < 0)
            {
                setupCategory(_enteritem._categoryDD.captionText.text);
            }
            else
            {
                _currentCategory = _slcategoryies[cp];
                _currentCategory.gameObject.SetActive(true);
            }
            int sid = htLocalDatabase.instance.getMaxShoppingLIST();
            // Manual items get a negative item number from the next list id, e.g. sid 7 gives -8,
            // and recipe id -1. The distinct item number stops setupIngredient from merging the
            // entry into another row.
            int ingid = -(sid+1);
            setupIngredient(ingid, string.Empty, string.Empty, _enteritem._enteritemINPUT.text, -1, 0, 0, sid);
            // setupIngredient appended the new row last in _ingredients, so this index displays
            // it.
            turnOnIngredient(_ingredients.Count - 1);
            // Moves the new row to just below the heading's earlier rows. With the heading at
            // sibling 3 and the new row as its third, the row goes to index 6.
            int currentcat = _currentCategory.transform.GetSiblingIndex();
            _currentCategory._ingredients[_currentCategory._ingredients.Count - 1].transform.SetSiblingIndex(currentcat + _currentCategory._ingredients.Count);
            // The same item, list id, name and category are stored in the local database.
            htLocalDatabase.instance.InsertShoppingRecord(ingid, -1, 0, string.Empty, string.Empty, _enteritem._enteritemINPUT.text, _enteritem._categoryDD.captionText.text, sid, 0);
        }
        closeEnterItem();
    }

    public void pressedDeleteAll()
    {
        NativeToolkit.ShowConfirm("Message", "All items in the shopping list will be deleted.", deleteAllItems, "OK", "No");
    }

    public void pressedDeleteCrossed()
    {
        NativeToolkit.ShowConfirm("Message", "Only crossed out items will be deleted.", deleteCrossedItems, "OK", "No");
    }

    /// <summary>
    /// Receives the user's answer from the confirm dialog; only OK (true) deletes.
    /// </summary>
    void deleteAllItems(bool result)
    {
        if (result)
        {
            htLocalDatabase.instance.deleteAllShoppingRecords();
            clearShoppingList();
        }
    }

    void deleteCrossedItems(bool result)
    {
        if (result)
        {
            // Walks backwards so RemoveAt does not skip rows. DestroyImmediate removes the object
            // now, so checkCategoryHeadings sees those rows as null in the heading lists during
            // this same call.
            for (int i = _ingredients.Count - 1; i >= 0; i--)
            {
                if (_ingredients[i].state == 1)
                {
                    _ingredients[i].delteListEntry();
                    DestroyImmediate(_ingredients[i].gameObject);
                    _ingredients.RemoveAt(i);
                }                
            }
            checkCategoryHeadings();
        }
    }

    void clearShoppingList()
    {
        // Destroys every heading and row and empties both lists. The database is left unchanged.
        for (int i = 0; i < _slcategoryies.Count; i++)
        {
            Destroy(_slcategoryies[i].gameObject);
        }
        _slcategoryies.Clear();

        for (int i = 0; i < _ingredients.Count; i++)
        {
            Destroy(_ingredients[i].gameObject);
        }
        _ingredients.Clear();
    }

	public void Setup_htPanelShopping()
    {
        Debug.Log("Checking we have categoreies stored");
        // Starts a category request when no categories are stored yet.
        if (pelvirenManager.instance._categories.Count == 0)
        {            
            StartCoroutine(htDatabseManager.instance.getCategoroies(false));
        }
        
        
        _currentCategory = null;
        _categoryList.ClearOptions();
        // The dropdown lists every stored category, with the last one selected.
        _categoryList.AddOptions(pelvirenManager.instance._categories);
        _categoryList.value = pelvirenManager.instance._categories.Count - 1;
        clearShoppingList();
        

        for (int j = 0; j < pelvirenManager.instance._categories.Count; j++)
        {
            // Asks the local database for each category's records, in stored list order.
            htLocalDatabase.instance.getShoppingRecord(pelvirenManager.instance._categories[j]);
        }
        
        // Once all rows exist, each gets its text and crossed state.
        turnOnIngredients();
    }

    public void setupCategory(string _cat)
    {
        _currentCategory = Instantiate(_categoryPrefab);
        _currentCategory._category.text = _cat;
        // _categoryID is the category's position in the stored list. If the name is not there, it
        // keeps the prefab's value.
        for (int i = 0; i < pelvirenManager.instance._categories.Count; i++)
        {
            if (_cat == pelvirenManager.instance._categories[i])
            {
                _currentCategory._categoryID = i;
                break;
            }
        }

        _slcategoryies.Add(_currentCategory);
        _currentCategory.transform.SetParent(_categoryPrefab.transform.parent, false);// set its parent to the background
        // Moves the new heading in front of the first heading with a higher ID, keeping headings
        // in stored category order. With no higher ID, it stays last.
        for (int i = 0; i < _slcategoryies.Count; i++)
        {
            if (_currentCategory._categoryID < _slcategoryies[i]._categoryID)
            {
                _currentCategory.transform.SetSiblingIndex(_slcategoryies[i].transform.GetSiblingIndex());
                break;
            }
        }      
        _currentCategory.gameObject.SetActive(true);
    }

    public void setupIngredient(int item, string type, string optional, string name, int recipeid, float value, int state, int id)
    {
        // Rows in state 2 are not shown at all.
        if (state == 2)
        {
            return;
        }

        bool newIngredient = true;
        // A row with the same item and state absorbs the entry: its recipe, value, type, optional
        // and name lists grow, but its id list does not. Crossed and uncrossed entries of one item
        // stay separate rows.
        for (int i = 0; i < _ingredients.Count; i++)
        {
            if (item == _ingredients[i].item && state == _ingredients[i].state)
            {
                _ingredients[i]._recipeIDs.Add(recipeid);
                _ingredients[i].values.Add(value);
                _ingredients[i].types.Add(type);
                _ingredients[i].optionals.Add(optional);
                _ingredients[i].names.Add(name);
                newIngredient = false;
                break;
            }
        }

        if (newIngredient)
        {
            // A new row sits under the same parent as the headings and joins both _ingredients and
            // the current heading's list, so _currentCategory must be set.
            ingredient sli = Instantiate(_ingredientPrefab);
            sli.transform.SetParent(_currentCategory.transform.parent, false);
            sli.id.Add(id);
            sli.item = item;
            sli.types.Add(type);
            sli.optionals.Add(optional);
            sli.names.Add(name);
            sli._recipeIDs.Add(recipeid);
            sli.values.Add(value);
            sli.state = state;
            sli.category = _currentCategory._categoryID;
            _ingredients.Add(sli);
            _currentCategory._ingredients.Add(sli);
        }
    }

    void turnOnIngredient(int i)
    {
        float total = 0;
        int index = 0;
        bool zero = false;

        // Sums every merged value and remembers the index of the last zero one.
        for (int j = 0; j < _ingredients[i].values.Count; j++)
        {
            total += _ingredients[i].values[j];
            if (_ingredients[i].values[j] == 0)
            {
                index = j;
                zero = true;
            }
        }

        // If any entry has no amount, or the total is zero, the row shows only a name.
        if (total == 0 || zero)
        {
            _ingredients[i]._ingredient.text = _ingredients[i].names[index];
        }
        else
        {            
            // Otherwise the total is rounded up and shown with the first entry's type and name.
            // Entries of 1.5 and 2 cups of flour total 3.5 and show "4 cups flour".
            int roundedValue = (int)Math.Ceiling(total);
            string optio = string.Empty;
            for (int j = 0; j < _ingredients[i].optionals.Count; j++)
            {
                if (_ingredients[i].optionals[j] == string.Empty)
                {
                    optio = string.Empty;
                    break;
                }
                else
                {
                    if (_ingredients[i].optionals[j].Length > optio.Length)
                    {
                        optio = _ingredients[i].optionals[j];                       
                    }
                }
            }
            if (_ingredients[i].types[0] != string.Empty)
            {
                _ingredients[i]._ingredient.text = roundedValue.ToString() + " " + _ingredients[i].types[0] + " " + _ingredients[i].names[0];
            }
            else
            {
                _ingredients[i]._ingredient.text = roundedValue.ToString() + " " + _ingredients[i].names[0];
            }
        }
        _ingredients[i].gameObject.SetActive(true);
        // Crossed rows (state 1) get their toggle switched on.
        if (_ingredients[i].state == 1)
        {
            _ingredients[i]._crossOutTGL.isOn = true;
        }
    }

    public int getHighestID()
    {
        // Returns the largest list id over all rows and their merged ids, or -1 when the list is
        // empty.
        int id = -1;

        for (int i = 0; i < _ingredients.Count; i++)
        {
            for (int j = 0; j < _ingredients[i].id.Count; j++)
            {
                if (_ingredients[i].id[j] > id)
                {
                    id = _ingredients[i].id[j];
                }
            }
        }

        return id;
    }

    public void turnOnIngredients()
    {
        for (int i = 0; i < _ingredients.Count; i++)
        {
            turnOnIngredient(i);
        }
    }

    /// <summary>
    /// Drops the rows with this item from the heading whose ID is cid. If that heading is left
    /// empty, it is destroyed. Only the first matching heading is touched.
    /// </summary>
    void checkCategory(int cid, int item)
    {
        for (int i = 0; i < _slcategoryies.Count; i++)
        {
            if (_slcategoryies[i]._categoryID == cid)
            {
                for (int j = _slcategoryies[i]._ingredients.Count - 1; j >= 0; j--)
                {
                    if (_slcategoryies[i]._ingredients[j].item == item)
                    {
                        _slcategoryies[i]._ingredients.RemoveAt(j);
                    }
                }
                
                if (_slcategoryies[i]._ingredients.Count == 0)
                {
                    Destroy(_slcategoryies[i].gameObject);
                    _slcategoryies.RemoveAt(i);
                }
                break;
            }
        }
    }

    void checkCategoryHeadings()
    {
        for (int i = 0; i < _slcategoryies.Count; i++)
        {
            // Removes references to rows Unity has destroyed, since those compare equal to null.
            // Headings left with no rows are hidden, not destroyed.
            for (int j = _slcategoryies[i]._ingredients.Count - 1; j >= 0; j--)
            {
                if (_slcategoryies[i]._ingredients[j] == null)
                {
                    _slcategoryies[i]._ingredients.RemoveAt(j);
                }
            }
           
            if (_slcategoryies[i]._ingredients.Count == 0)
            {
                _slcategoryies[i].gameObject.SetActive(false);
            }            
        }
    }
}
