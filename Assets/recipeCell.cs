using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class recipeCell : MonoBehaviour
{
	public int id;
	public string categoryname;
	public Text _nameTXT;
	public RawImage _image;

	public void setupcell (int i, string n, string im, int order, string serverpath)
{
		setupcell (i, n);
		StartCoroutine (loadImageFromServer (serverpath + "/" + im));
	}

	public void setupcell (int i, string n)
{
		id = i;
		categoryname = n;
		_nameTXT.text = n;
	}

	IEnumerator loadImageFromServer (string serverpath)
{
		WWWForm htform = new WWWForm ();
		htform.AddField ("fullpath", serverpath);
		WWW htdata = new WWW (htDatabseManager.instance.url + "/downloadImage.php", htform);
		yield return htdata;
		// This is a 1x1 placeholder that LoadImage resizes. If the bytes don't decode, the current
		// texture stays.
		Texture2D img = new Texture2D (1, 1, TextureFormat.RGB24, false);
		if (img.LoadImage (htdata.bytes)) {
			_image.texture = img;
		}
		htdata.Dispose ();
	}

	/// <summary>
	/// Started on the manager, so the request keeps running even if this cell is destroyed
	/// meanwhile.
	/// </summary>
	public void openCategory ()
{
		htDatabseManager.instance.StartCoroutine (htDatabseManager.instance.getRecipes (id, "/getRecipes.php"));
	}

	public void openCookingTime ()
{
		htDatabseManager.instance.StartCoroutine (htDatabseManager.instance.getRecipes (id, "/getRecipesByCookingTime.php"));
	}

	public void openRecipe ()
{
		// For recipe cells, categoryname holds the recipe name, which is the lookup key.
		htDatabseManager.instance.StartCoroutine (htDatabseManager.instance.getRecipeDetails (categoryname, true));
	}

	public void deleteFav ()
{
		htPanelFavs.instance.deleteCell (this);
	}

	public void deleteToCook ()
{
		htPanelToCook.instance.deleteCell (this);
	}
}
