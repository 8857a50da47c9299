/*
 * Moves a panel on or off screen by rewriting its RectTransform offsets, and when a panel is shown
 * it picks which of the manager's three header buttons is visible. Awake stores the starting
 * offsets as the off-screen position. Home panels instead get -1000 on the horizontal offset of
 * both corners.
 */
using UnityEngine;

public class pelvirenPanel : MonoBehaviour
{
    public int _whichpanel;
    public RectTransform _rect;
	public Vector2 _offsetMin, _offsetMax;
	public bool _isHome;
	void Awake()
    {
        _rect = GetComponent<RectTransform>();
		_offsetMin = _rect.offsetMin;         
		_offsetMax = _rect.offsetMax;
		if (_isHome) 
		{ 
			_offsetMax = new Vector2(-1000, 0);
			_offsetMin = _offsetMax;
		}
    }
	public void setPosition(bool active)
	{
		if (active) 
		{
			// Showing zeroes only the horizontal offsets and keeps the stored vertical ones.
			_rect.offsetMax = new Vector2 (0, _offsetMax.y);
			_rect.offsetMin = new Vector2 (0, _offsetMin.y);
			if(_whichpanel == 2)
			{
				pelvirenManager.instance._sendlistBTN.SetActive (true);
				pelvirenManager.instance._searchBTN.SetActive (false);
				pelvirenManager.instance._shareBTN.SetActive (false);
			}
			else if(_whichpanel == 1 || _whichpanel == PANEL_ID.recipes)
			{
				pelvirenManager.instance._sendlistBTN.SetActive (false);
				pelvirenManager.instance._searchBTN.SetActive (true);
				pelvirenManager.instance._shareBTN.SetActive (false);
			}
			else
			{
				pelvirenManager.instance._sendlistBTN.SetActive (false);
				pelvirenManager.instance._searchBTN.SetActive (false);
				pelvirenManager.instance._shareBTN.SetActive (true);
			}
		} 
		else 
		{
			_rect.offsetMax = _offsetMax;
			_rect.offsetMin = _offsetMin;
		}
	}
}
