/*
 * Unity component that takes Inspector-set references to a panel, a RawImage and five
 * RectTransforms for the centre and four corners, and checks the keyboard each frame for the G
 * key.
 */
using UnityEngine;
using UnityEngine.UI;

public class TestRect : MonoBehaviour {
    public Transform panel;
    public RectTransform rectCenter;
    public RectTransform rectTL;
    public RectTransform rectTR;
    public RectTransform rectBL;
    public RectTransform rectBR;
    
    private Image _uiImageCenter;
    private Image _uiImageTL;
    private Image _uiImageTR;
    private Image _uiImageBL;
    private Image _uiImageBR;
    
    private Button _uiButtonCenter;
    private Button _uiButtonTL;
    private Button _uiButtonTR;
    private Button _uiButtonBL;
    private Button _uiButtonBR;
    
    private UIRectangle _uiRectangle;
    
    public bool shouldBlock;

    [SerializeField] private RawImage _rawImage;

    private void Awake() {
    }

    private void Update() {
        // GetKeyDown is true only on the frame the key goes down, so holding G acts once.
        if (Input.GetKeyDown(KeyCode.G)) {
            var streamingFilePath = "https://media.example/videos/create-email-template.ogv";
        }
    }

}
