/*
 * Each click of the assigned button loads a popup prefab from Resources and hands it to the shared
 * overlay canvas.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISceneController : MonoBehaviour
{
    public Button uiButton;

    void Start()
    {
        uiButton.onClick.AddListener(DoThing);
    }

    void DoThing()
    {
        // The prefab is loaded anew on every click; Resources.Load returns null if nothing exists
        // at that path.
        UIOverlayCanvas.instance.Popup(Resources.Load("Prefabs/UIPopupBoardActivation"));
    }
}
