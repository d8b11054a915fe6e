/// <summary>
/// A button that raises OnClick when the pointer clicks it.
/// </summary>
public class UIButton : BloxelCreator.UIInteractable
{
}
