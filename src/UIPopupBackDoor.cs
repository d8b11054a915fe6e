/*
 * Popup menu whose Init only puts the given message into its text.
 */
using UnityEngine;

public class UIPopupBackDoor : UIPopupMenu
{
    public TMPro.TextMeshProUGUI uiTextMessage;

    public void Init(string message)
    {
        uiTextMessage.SetText(message);
    }
}
