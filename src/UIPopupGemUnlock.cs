/// <summary>
/// The popup that offers a gem-locked item; UIColorPicker only names its type.
/// </summary>
public class UIPopupGemUnlock : UIPopupMenu
{
}
