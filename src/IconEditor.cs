/*
 * Runs a pixel-style icon editor on a 26 by 26 grid. Clicks and drags on this UI rect are turned
 * into grid cells, and each cell is painted with IconColorSelector's current palette choice
 * through the IconChunk2D. The icon camera renders that chunk's mesh into one RenderTexture, which
 * both the editing image and the preview show. Every edit, clear or shift first pushes a copy of
 * the palette coordinates onto iconStack, so Undo can rebuild the earlier drawing. Icons are saved
 * and loaded as JSON by name, and the dropdown lists the .json files in the persistent-data Icons
 * folder.
 */
using System.Collections.Generic;
using System.IO;
using Disco;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VoxelEngine;
using DG.Tweening;

public class IconEditor : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler
{
    private const int iconSize = 26;
    public static IconEditor instance;
    /// <summary>
    /// Last cell computed from pointer input. It is written even when the point falls outside the
    /// grid, but it is only painted after a successful range check.
    /// </summary>
    private GridLocation currentLocation = GridLocation.InvalidLocation;
    public int renderTextureSize = 3840;

    private RectTransform _selfRectTransform;

    public Object gridLinePrefab;
    public GameObject gridLinesContainer;
    private UILineRenderer[] _gridLines;
    public Color gridLineColor;

    public RawImage uiImage;
    public RawImage previewImage;
    public Dropdown uiDropdown;
    public Button loadButton;
    public InputField fileNameField;
    public Button exportButton;
    public Button clearButton;
    public Button uiButtonUndo;
    public Camera uiCamera;

    public Camera iconCamera;
    public IconCamera2 iconCameraController;

    private IconChunk2D _iconChunk;
    private GameObject _iconGameObject;
    private MeshFilter _iconMeshFilter;
    private bool isDragging;
    private RenderTexture _renderTex;

    [Header("State Tracking")]
    public Stack<Icon> iconStack = new Stack<Icon>();
    public static string iconDirectoryPath = "/Icons/";
    public string iconFileName { get; private set; }

    void Awake()
    {
        // The first instance wins; any later copy destroys its own GameObject before it wires
        // anything up.
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;

        // initialize references
        _selfRectTransform = GetComponent<RectTransform>();
        uiImage = GetComponent<RawImage>();

        // One square texture is both the camera's target and the texture of the editing and
        // preview images, so the two always show the same frame.
        _renderTex = new RenderTexture(renderTextureSize, renderTextureSize, 0, RenderTextureFormat.ARGB32);
        iconCamera.targetTexture = _renderTex;

        uiImage.texture = _renderTex;
        previewImage.texture = _renderTex;

        iconCameraController = iconCamera.GetComponent<IconCamera2>();

        // subscribe to button events
        exportButton.onClick.AddListener(Save);
        clearButton.onClick.AddListener(Clear);
        loadButton.onClick.AddListener(LoadSelectedDropdownIcon);
        uiButtonUndo.onClick.AddListener(Undo);

        // fill the dropdown with the saved icons
        InitDropdown();
    }

    void Start()
    {
        // allocate vertex buffers in advance so we don't have to destroy them later
        MeshData2D.vertices = new Vector3[6800];
        MeshData2D.uv = new Vector2[6800];

        // initialize the VGM
        VoxelGeometryManager.instance.InitForIconEditor();

        // create an empty icon
        var icon = new Icon(iconSize, iconSize);

        // get a chunk2D from the pool, and build
        _iconChunk = IconChunk2DPool.instance.Spawn();
        _iconGameObject = new GameObject("3D Icon");
        _iconGameObject.layer = LayerMask.NameToLayer("Voxel Mesh");
        _iconMeshFilter = _iconGameObject.AddComponent<MeshFilter>();
        _iconChunk.mesh = new Mesh();
        // The filter is given the chunk's own Mesh object, so this GameObject draws the chunk's
        // mesh.
        _iconMeshFilter.mesh = _iconChunk.mesh;
        _iconChunk.InitWithIcon(icon);
        _iconGameObject.AddComponent<MeshRenderer>().material = ColorPalette.instance.defaultTileMaterial;

        // set position and scale
        _iconGameObject.transform.position = new Vector3(-13, -13, 0);
        _iconGameObject.transform.localScale = Vector3.one;

        // create grid lines
        BuildLines();
    }

    void Update()
    {
        // Command with Z undoes and Command with S saves; each arrow key moves the whole drawing
        // one cell.
        if ((Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand)) && Input.GetKeyDown(KeyCode.Z))
            Undo();

        if ((Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand)) && Input.GetKeyDown(KeyCode.S))
            Save();

        if (Input.GetKeyDown(KeyCode.UpArrow))
            ShiftBlocksUp();

        if (Input.GetKeyDown(KeyCode.DownArrow))
            ShiftBlocksDown();

        if (Input.GetKeyDown(KeyCode.LeftArrow))
            ShiftBlocksLeft();

        if (Input.GetKeyDown(KeyCode.RightArrow))
            ShiftBlocksRight();
    }

    private void Undo()
    {
        // An empty history makes this a no-op; a popped state is not kept anywhere else.
        if (iconStack.Count == 0)
            return;

        var lastState = iconStack.Pop();
        _iconChunk.InitWithIcon(lastState);
    }

    private void InitDropdown()
    {
        var iconPaths = GetSavedIconPaths();

        // if there are no saved icons, use an empty list
        if (iconPaths == null)
            iconPaths = new string[]{};

        var listOptionData = new System.Collections.Generic.List<Dropdown.OptionData>();
        for (int i = 0; i < iconPaths.Length; i++)
        {
            // Option labels are file names without folder or extension: …/Icons/tree.json splits
            // on '/' to tree.json, then on '.' to tree. A name with more dots keeps only its first
            // part, so a.b.json is listed as a.
            string[] pathSplit1 = iconPaths[i].Split(new char[] { '/' });
            string[] pathSplit2 = pathSplit1[pathSplit1.Length-1].Split(new char[] { '.' });
            listOptionData.Add(new Dropdown.OptionData(pathSplit2[0]));
        }

        uiDropdown.options = listOptionData;
    }

    /// <summary>
    /// Loads the icon selected in the dropdown into the editor.
    /// </summary>
    public void LoadSelectedDropdownIcon()
    {
        // The caption text is both the file to load and the new save name. Both name fields change
        // even when the load returns null and the drawing stays as it was.
        LoadIconFromJSON(uiDropdown.captionText.text);
        fileNameField.text = uiDropdown.captionText.text;
        iconFileName = uiDropdown.captionText.text;
    }

    public string[] GetSavedIconPaths()
    {
        var directoryPath = Application.persistentDataPath + iconDirectoryPath;
        if (Directory.Exists(directoryPath))
        {
            // get every file in the directory
            var files = Directory.GetFiles(directoryPath, "*.json");

            return files;
        }
        else
        {
            // A missing folder is created and null is returned, which InitDropdown treats as an
            // empty list.
            Directory.CreateDirectory(directoryPath);
            return null;
        }
    }

    public void Clear()
    {
        // The snapshot comes first so Undo can restore the cleared drawing. Only the text field is
        // emptied; iconFileName keeps its old value.
        SaveState();
        fileNameField.text = string.Empty;
        _iconChunk.InitWithIcon(new Icon(iconSize, iconSize));
    }

    public void Save()
    {
        // An empty name only plays a punch-scale animation on the field, and nothing is written.
        if(fileNameField.text == string.Empty)
        {
            fileNameField.transform.DOPunchScale(new Vector3(1.2f, 1.2f, 1.2f), UIAnimationManager.speedMedium, 10, 1);
            return;
        }

        iconFileName = fileNameField.text;
        iconCameraController.shouldSaveThisFrame = true;
        SaveIconToJSON(iconFileName);
    }

    public void SaveIconToJSON(string fileName)
    {
        bool isNewFile;
        _iconChunk.iconDataModel.SaveToJson(iconFileName, out isNewFile);

        // A rebuild happens only when the save reports a new file, so the new name is in the list
        // before the search below.
        if(isNewFile)
            InitDropdown();

        // update the dropdown to display the file that we just saved
        for (int i = 0; i < uiDropdown.options.Count; i++)
        {
            if (uiDropdown.options[i].text == iconFileName)
            {
                uiDropdown.value = i;
                break;
            }
        }
    }

    public void LoadIconFromJSON(string fileName)
    {
        var icon = Icon.LoadFromJson(fileName);
        // A null result leaves the drawing untouched; loading pushes no undo snapshot.
        if (icon == null) return;

        _iconChunk.InitWithIcon(icon);
    }

    public void LoadIconFromBinary(string fileName)
    {
        var icon = Icon.LoadFromBinary(fileName);
        if (icon == null) return;

        _iconChunk.InitWithIcon(icon);
    }

    private void SaveState()
    {
        var icon = new Icon(_iconChunk.iconDataModel.iconDimensionX, _iconChunk.iconDataModel.iconDimensionY);
        // The snapshot gets its own cloned array, so later assignments into the live array, such
        // as those made by the shift methods, do not reach it.
        icon.paletteCoordinates = (GridLocation[])_iconChunk.iconDataModel.paletteCoordinates.Clone();
        iconStack.Push(icon);
    }

    #region Drawing

    public void OnPointerClick(PointerEventData eventData)
    {
        // Ignored while a drag is active or when the point is off the grid; each accepted click
        // pushes one snapshot before painting.
        if (isDragging || !CalculateCurrentBlockLocation(eventData.position)) 
            return;

        SaveState();

        UpdateIconAtCurrentLocation();
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (!CalculateCurrentBlockLocation(eventData.position)) 
            return;

        // The snapshot is taken only here. OnDrag and OnEndDrag paint without one, so a single
        // Undo reverts a whole stroke.
        SaveState();
        UpdateIconAtCurrentLocation();
        isDragging = true;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!CalculateCurrentBlockLocation(eventData.position)) 
            return;

        UpdateIconAtCurrentLocation();
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // The flag is cleared before the range check, so a drag that ends off the grid still
        // resets it.
        isDragging = false;
        if (!CalculateCurrentBlockLocation(eventData.position)) 
            return;

        UpdateIconAtCurrentLocation();
    }

    private bool CalculateCurrentBlockLocation(Vector2 inputPos)
    {
        Vector2 localPoint = Vector2.zero;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(_selfRectTransform, inputPos, uiCamera, out localPoint);
        // Adding half the size moves the origin to the lower-left corner when the pivot is
        // centered.
        localPoint.Set(localPoint.x + _selfRectTransform.sizeDelta.x / 2, localPoint.y + _selfRectTransform.sizeDelta.y / 2);

        // Cell = floor(offset / cell size). Example: a width of 520 gives 20-unit cells, so local
        // x -250 becomes 10 and column 0, and local x 255 becomes 515 and column 25. Column c
        // comes from x and row r from y.
        var location = new GridLocation(
                Mathf.FloorToInt(localPoint.x / (_selfRectTransform.sizeDelta.x / iconSize)),
                Mathf.FloorToInt(localPoint.y / (_selfRectTransform.sizeDelta.y / iconSize)));

        currentLocation = location;
        if (location.c < 0 || location.c >= iconSize)
            return false;

        if (location.r < 0 || location.r >= iconSize)
            return false;

        return true;
    }

    private void UpdateIconAtCurrentLocation()
    {
        _iconChunk.UpdateBlockAtLocation(currentLocation.c, currentLocation.r, IconColorSelector.instance.currentPaletteChoice);
    }

    #endregion

    #region Grid Lines

    private void BuildLines()
    {
        // 27 lines in each direction bound 26 cells, including both outer edges.
        var verticalCount = iconSize + 1;
        var horizontalCount = iconSize + 1;

        int verticalWidth = iconSize;
        int horizontalWidth = iconSize;

        // The cell pitch, used for spacing and length; each line is 2 units thick.
        float cellSize = _selfRectTransform.sizeDelta.x / iconSize;

        // Vertical lines fill slots 0 to 26 and horizontal lines fill slots 27 to 53.
        _gridLines = new UILineRenderer[verticalCount + horizontalCount];
        var lineIndex = 0;

        for (int i = 0; i < verticalCount; i++)
        {
            var lineGameObject = Instantiate(gridLinePrefab) as GameObject;
            var rt = lineGameObject.GetComponent<RectTransform>();
            var ui = lineGameObject.GetComponent<UILineRenderer>();

            lineGameObject.transform.SetParent(gridLinesContainer.transform);
            lineGameObject.transform.localScale = Vector3.one;
            lineGameObject.transform.localPosition = Vector3.zero;
            lineGameObject.transform.localRotation = Quaternion.identity;

            // Each vertical line spans iconSize * cellSize and sits at x = i * cellSize; with a
            // 520-wide rect that gives x = 0, 20, …, 520.
            rt.sizeDelta = new Vector2(2, verticalWidth * cellSize);
            rt.anchoredPosition = new Vector2(i * cellSize, 0);
            ui.Points = new[] { Vector2.zero, new Vector2(0, 1) };
            ui.color = gridLineColor;

            _gridLines[lineIndex] = ui;
            lineIndex++;
        }

        for (int i = 0; i < horizontalCount; i++)
        {
            var lineGameObject = Instantiate(gridLinePrefab) as GameObject;
            var rt = lineGameObject.GetComponent<RectTransform>();
            var ui = lineGameObject.GetComponent<UILineRenderer>();

            lineGameObject.transform.SetParent(gridLinesContainer.transform);
            lineGameObject.transform.localScale = Vector3.one;
            lineGameObject.transform.localPosition = Vector3.zero;
            lineGameObject.transform.localRotation = Quaternion.identity;

            // Horizontal lines also use the cell size taken from the width, so the grid covers the
            // rect exactly only when the rect is square.
            rt.sizeDelta = new Vector2(horizontalWidth * cellSize, 2);
            rt.anchoredPosition = new Vector2(0, i * cellSize);
            ui.Points = new[] { Vector2.zero, new Vector2(1, 0) };
            ui.color = gridLineColor;

            _gridLines[lineIndex] = ui;
            lineIndex++;
        }
    }

    public void ColorGridLines(Color color)
    {
        // BuildLines must have run in Start first, since _gridLines is null before that.
        for (int i = 0; i < _gridLines.Length; i++)
            _gridLines[i].color = color;
    }

    #endregion

    #region Shift Blocks

    public void ShiftBlocksRight()
    {
        SaveState();

        // Edits the chunk's live data model in place, then rebuilds the chunk from that same
        // object.
        var icon = _iconChunk.iconDataModel;
        // Cells are stored row-major: index = row * iconDimensionX + col.
        for (int row = 0; row < icon.iconDimensionY; row++)
        {
            int rc = (row * icon.iconDimensionX);
            // Walking from the right end lets each cell copy its left neighbour before that
            // neighbour is overwritten. In a 26-wide row, index 25 takes 24, down to 1 taking 0;
            // the last column's content is dropped and column 0 is emptied.
            for (int col = icon.iconDimensionX - 1; col > 0; col--)
            {
                icon.paletteCoordinates[rc + col] = icon.paletteCoordinates[rc + col - 1];
            }

            icon.paletteCoordinates[rc] = GridLocation.InvalidLocation;
        }

        _iconChunk.InitWithIcon(icon);
    }

    public void ShiftBlocksLeft()
    {
        SaveState();

        var icon = _iconChunk.iconDataModel;
        for (int row = 0; row < icon.iconDimensionY; row++)
        {
            int rc = (row * icon.iconDimensionX);
            // Mirror case, walking forward: each cell takes its right neighbour, and the last
            // column is emptied.
            for (int col = 0; col < icon.iconDimensionX - 1; col++)
            {
                icon.paletteCoordinates[rc + col] = icon.paletteCoordinates[rc + col + 1];
            }

            icon.paletteCoordinates[rc + icon.iconDimensionX - 1] = GridLocation.InvalidLocation;
        }

        _iconChunk.InitWithIcon(icon);
    }

    public void ShiftBlocksUp()
    {
        SaveState();

        var icon = _iconChunk.iconDataModel;

        // Moves every cell one row toward higher row indices: index i takes i - width, walking
        // backward so each source is read before it is overwritten. The highest row is dropped and
        // row 0 is emptied.
        for (int i = icon.paletteCoordinates.Length - 1; i >= icon.iconDimensionX; i--)
        {
            icon.paletteCoordinates[i] = icon.paletteCoordinates[i - icon.iconDimensionX];
        }

        for (int i = 0; i < icon.iconDimensionX; i++)
        {
            icon.paletteCoordinates[i] = GridLocation.InvalidLocation;
        }

        _iconChunk.InitWithIcon(icon);
    }

    public void ShiftBlocksDown()
    {
        SaveState();

        var icon = _iconChunk.iconDataModel;

        // Reverse of ShiftBlocksUp: each cell takes the one a row higher in index order, walking
        // forward, and the last row is emptied.
        for (int i = 0; i < icon.paletteCoordinates.Length - icon.iconDimensionX; i++)
        {
            icon.paletteCoordinates[i] = icon.paletteCoordinates[i + icon.iconDimensionX];
        }

        for (int i = icon.paletteCoordinates.Length - icon.iconDimensionX; i < icon.paletteCoordinates.Length; i++)
        {
            icon.paletteCoordinates[i] = GridLocation.InvalidLocation;
        }

        _iconChunk.InitWithIcon(icon);
    }

    #endregion
}
