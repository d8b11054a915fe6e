/*
 * Shows a popup offering a guest sync. On Start it hides the home screen if one is present and
 * shows the user's avatar cover, or a default icon when there is no avatar. It also shows the
 * guest asset count and user name, then hooks the Yes button. Yes sets CurrentUser.syncWithGuest
 * and dismisses the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class UIPopupSyncGuest : UIPopupMenu
{
	public Image uiImageUserIcon;
	public TextMeshProUGUI uiTextUserName;
	public UIProjectCover userAvatar;
	public UIMenuPanel menuPanel;
	public UIButton uiButtonYes;
    public TextMeshProUGUI uiTextDynamicCount;

    void Start()
    {
		if(HomeController.instance != null)
		{
			HomeController.instance.HideForOverlay();
		}
		
        if (CurrentUser.instance.account.avatar != null)
        {
            userAvatar.Init(CurrentUser.instance.account.avatar, new CoverStyle(BloxelBoard.baseUIBoardColor, 4, 2, 0, false));
            uiImageUserIcon.transform.localScale = Vector3.zero;
        }
        else
        {
            userAvatar.transform.localScale = Vector3.zero;
            uiImageUserIcon.transform.localScale = Vector3.one;
        }
		
        int assetCount = BloxelProject.GetGuestAssetCount();
        // With 3 guest assets and the fallback texts, this reads "There are 3 Unsynced Assets".
        string _primaryString = LocalizationManager.getInstance().getLocalizedText("account61", "There are") + " " + assetCount + " " + LocalizationManager.getInstance().getLocalizedText("account62", "Unsynced Assets");
        uiTextDynamicCount.SetText(_primaryString);

        uiTextUserName.SetText(CurrentUser.instance.account.userName);
        uiButtonYes.OnClick += handleYes;
    }
	
	void OnDestroy()
	{
		uiButtonYes.OnClick -= handleYes;
	}

	void handleYes()
	{
		CurrentUser.syncWithGuest = true;
		Dismiss();
	}
}
