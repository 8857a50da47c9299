/// <summary>
/// Compared with _whichpanel to check for the recipes list below recipe details.
/// </summary>
public class PANEL_ID
{
    public const int recipes = 4;
}
