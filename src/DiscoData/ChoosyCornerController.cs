/*
 * Lets a user review captured photos one at a time. It fetches image URLs through S3Interface,
 * drops entries whose last four characters are "json" or "lete", shuffles the rest and downloads
 * the chosen image into _originalMat and the display texture. After each download it loads the
 * matching metadata, places four corner handles from it, warps the area they enclose into a square
 * whose side equals the image height, and paints a 13 by 13 grid from the metadata's block colors.
 * Init must run whenever the image size changes so every mat, texture and buffer matches it.
 * Contrast changes write only to _displayMat, so the warp always reads the unaltered _originalMat.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using OpenCVForUnity;

using DiscoCapture;

namespace DiscoData
{
    public class ChoosyCornerController : MonoBehaviour
    {
        /// <summary>
        /// Single live instance; Awake destroys any later object that carries this component.
        /// </summary>
        public static ChoosyCornerController Instance;
        private bool _InitComplete = false;

        public Camera cornerCamera;
        /// <summary>
        /// Preview images for the zoomed-in view around each corner handle, filled by
        /// RenderZoomedInCorners.
        /// </summary>
        public RawImage[] cornerZoomDisplays;
        private Texture2D[] cornerZoomTextures;

        public Canvas canvas;
        /// <summary>
        /// The four draggable corner handles. SortCorners keeps them ordered top-left, top-right,
        /// bottom-right, bottom-left, the same order as the warp's destination points.
        /// </summary>
        public RectTransform[] corners;

        public RawImage displayImage;
        private Texture2D _displayTexture;

        public RawImage perspectiveCorrectedDisplayImage;
        private Texture2D _perspectiveCorrectedDisplayTexture;

        public string imagesDirectoryPath;
        /// <summary>
        /// Set by LoadDirectory. Both the local PNG list and the S3 list move _currentPathIndex, so
        /// it refers to whichever list was loaded last.
        /// </summary>
        private string _currentRootDirectoryPath;

        //S3 Urls
        private string[] _imagePaths;
        /// <summary>
        /// Shuffled S3 image URLs still to be reviewed. Delete and HandleImageDeleted shrink this
        /// array in place.
        /// </summary>
        private string[] _URLs;
        /// <summary>
        /// The running DownloadImage coroutine, if any; LoadImageFromS3AtIndex stops it before
        /// starting another, so only one download is in flight.
        /// </summary>
        private Coroutine _downloadCoroutine;
        private int _currentPathIndex;

        //The number that corresponds to the location index on board is conformed to: index = y*13 + x where x and y are loc on board
        public CapturedFrameMetaData currentMetaData = new CapturedFrameMetaData();

        /// <summary>
        /// The image as loaded. It is the only input to the warp and to CLAHE, and neither of them
        /// changes it.
        /// </summary>
        private Mat _originalMat;
        /// <summary>
        /// Copy of _originalMat with contrast applied, shown in displayImage.
        /// </summary>
        private Mat _displayMat;
        /// <summary>
        /// Square warp output, _perspCorrectedHeight pixels on each side.
        /// </summary>
        private Mat _perspectiveCorrectedMat;
        //declaring this here so we are not creating new floats around
        private float[] _sortedCornerArray = new float[8];
        //New Pieces
        private Mat _perspectiveSrc;
        /// <summary>
        /// Destination points for the warp, the four corners of the output square, written by
        /// InitPerspectiveCorrection.
        /// </summary>
        private Mat _perspectiveDst;
        /// <summary>
        /// Reused pixel buffer for matToTexture2D, sized to the square output; InitDisplays resizes
        /// it whenever the height changes.
        /// </summary>
        private Color32[] _perspectiveCorrectedColors;

        private int _originalWidth;
        private int _originalHeight;
        private int _perspCorrectedWidth;
        /// <summary>
        /// Equals _perspCorrectedHeight, since Init sets both from the image height to keep the
        /// output square.
        /// </summary>
        private int _perspCorrectedHeight;

        public RectTransform blockColorDisplay;
        private CanvasGroup _blockColorCanvasGroup;
        public RectTransform gameBoardBlockPrefab;
        /// <summary>
        /// Indexed [x, y]; filled by InstantiateBlockColorsDisplay and recolored from the metadata
        /// after each download.
        /// </summary>
        private Image[,] blockDisplayImages;
        /// <summary>
        /// Maps every BlockColor the metadata can hold to a display color; Orange is the midpoint
        /// between red and yellow.
        /// </summary>
        private Dictionary<BlockColor, Color> _blockColorToUnityColor = new Dictionary<BlockColor, Color> {
            {BlockColor.Red, Color.red}, {BlockColor.Orange, Color.Lerp(Color.red, Color.yellow, 0.5f)}, {BlockColor.Yellow, Color.yellow},
            {BlockColor.Green, Color.green}, {BlockColor.Blue, Color.blue}, {BlockColor.Purple, new Color(0.54901963f, 0.25882354f, 0.95686275f)},
            {BlockColor.Pink, new Color(0.95686275f, 0.25882354f, 0.83137256f)}, {BlockColor.White, Color.white},{BlockColor.Blank, Color.black}};

        private CLAHE _clahe;
        /// <summary>
        /// Current CLAHE clip limit. It starts at 0, and each download resets it to 0 so a new
        /// image is first shown without contrast changes.
        /// </summary>
        private double _claheClip;

        public Button uiButtonResetCorners;
        public Button uiButtonSaveMetaData;
        public Button uiButtonDelete;
        public Button uiButtonToggleBlockDisplay;
        public GameObject loadingOverlay;
        public GameObject savingOverlay;

        void Awake()
        {
            // A second copy removes its whole GameObject and returns before it can take over
            // Instance or add button listeners.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            // An instance that has already initialised skips setup.
            if (_InitComplete)
            {
                return;
            }

            Instance = this;

            //these are the values of the web browser - it is a GENERIC VALUE!
            //it is important to note that this, _originalWidth, etc, are all set to a generic value.
            //however, it is important to note this, and understand this
            //When we load an image from s3, we load the image based on the _original width and height being this value
            //the code will recalculate these values given the actual size of "loaded" image, based off of the .jpg size
            Init(640, 480);

            // Tile grid is 8 by 6, which is the 4:3 shape of the 640x480 default image.
            _clahe = Imgproc.createCLAHE(_claheClip, new Size(8, 6));

            uiButtonResetCorners.onClick.AddListener(ResetCorners);
            uiButtonSaveMetaData.onClick.AddListener(SaveMetaData);
            uiButtonDelete.onClick.AddListener(Delete);
            uiButtonToggleBlockDisplay.onClick.AddListener(ToggleBlockDisplay);
        }

        /// <summary>
        /// Waiting until the end of the first frame means the URL request starts only after every
        /// object has finished its first Update and render.
        /// </summary>
        private IEnumerator Start()
        {
            yield return new WaitForEndOfFrame();
            GetAllImageUrls();
        }

        private void Init(int width, int height)
        {
            // Returns early when the size is unchanged, so a run of same-sized downloads reuses
            // the buffers. The first call always proceeds because both fields start at 0.
            if (_originalWidth == width && _originalHeight == height)
            {
                return;
            }

            _originalWidth = width;
            _originalHeight = height;
            // The warp output is a square whose side is the image height, e.g. a 1280x720 image
            // gives a 720x720 output.
            _perspCorrectedWidth = height;
            _perspCorrectedHeight = height;

            InitPerspectiveCorrection();
            InitDisplays();

            // Set only after both helpers have run, so on the first call they take their
            // allocation branch, and on every later size change they take their resize branch.
            _InitComplete = true;
        }

        private void InitPerspectiveCorrection()
        {
            float[] dstPoints = null;
            // On later size changes the existing output mat is resized; on the first call the mats
            // are created, including 4x1 two-channel float mats that each hold four x,y points.
            if (_InitComplete)
            {
                Imgproc.resize(_perspectiveCorrectedMat, _perspectiveCorrectedMat, new Size(_perspCorrectedHeight, _perspCorrectedHeight));
            }
            else
            {
                _perspectiveCorrectedMat = new Mat(new Size(_perspCorrectedHeight, _perspCorrectedHeight), CvType.CV_8UC3);

                _perspectiveSrc = new Mat(4, 1, CvType.CV_32FC2);
                _perspectiveDst = new Mat(4, 1, CvType.CV_32FC2);
            }

            // Points in top-left, top-right, bottom-right, bottom-left order; for a height of 480
            // they are (0,0), (480,0), (480,480), (0,480).
            dstPoints = new float[] { 0, 0, _perspCorrectedHeight, 0, _perspCorrectedHeight, _perspCorrectedHeight, 0, _perspCorrectedHeight };
            _perspectiveDst.put(0, 0, dstPoints);
        }

        private void InstantiateBlockColorsDisplay()
        {
            blockDisplayImages = new Image[13, 13];
            _blockColorCanvasGroup = blockColorDisplay.GetComponent<CanvasGroup>();

            // Layout numbers for a 259-unit panel. The last block's far edge is 30.905 + 12 *
            // 15.53 + 10.83 = 228.095, leaving a 30.905 margin on each side. The scale of
            // 1.8532819 makes the panel about 480 units across.
            float blockSize = 15.53f;

            Vector2 startPos = new Vector2(30.905f, 30.905f);
            Vector2 blockDisplayBlockSize = new Vector2(10.83f, 10.83f);

            blockColorDisplay.sizeDelta = new Vector2(259f, 259f);
            float scale = 1.8532819f;
            blockColorDisplay.localScale = new Vector3(scale, scale, scale);

            for (int y = 0; y < 13; ++y)
            {
                for (int x = 0; x < 13; ++x)
                {
                    Vector2 blockPos = startPos + new Vector2(x * blockSize, y * blockSize);
                    RectTransform block = Instantiate(gameBoardBlockPrefab);

                    // Passing true keeps the world position while reparenting; scale, size and
                    // anchored position are then set explicitly, so the parent's 1.85 scale is
                    // applied on top.
                    block.SetParent(blockColorDisplay, true);
                    block.localScale = Vector3.one;
                    block.sizeDelta = blockDisplayBlockSize;
                    block.anchoredPosition = blockPos;

                    Image blockDisplayImage = block.GetComponent<Image>();
                    blockDisplayImage.color = Color.black;
                    blockDisplayImages[x, y] = blockDisplayImage;
                }                
            }
        }

        private void UpdateBlockColorsDisplayFromMetaData()
        {
            // Walks the rows in order, so index = y * 13 + x, matching the board layout used for
            // blockColors.
            int index = 0;
            for (int y = 0; y < 13; ++y)
            {
                for (int x = 0; x < 13; ++x)
                {
                    Image blockDisplayImage = blockDisplayImages[x, y];
                    Color blockDisplayColor = _blockColorToUnityColor[currentMetaData.blockColors[index]];
                    blockDisplayImage.color = blockDisplayColor;

                    index++;
                }
            }
        }

        private void ToggleBlockDisplay()
        {
            // Flips the alpha between 0 and 1. Any partial alpha such as 0.5 truncates to 0 and
            // becomes fully visible.
            _blockColorCanvasGroup.alpha = ((int)_blockColorCanvasGroup.alpha + 1) % 2;
        }

        private void InitDisplays()
        {
            // Runs in both branches, so display scaling follows every size change.
            InitDisplayScaling();

            // After the first Init, the mats, textures and color buffer are resized to the new
            // image size and the square output height. On the first call they are created, along
            // with the render texture and the block grid, and then cleared to black.
            if (_InitComplete)
            {
                Imgproc.resize(_originalMat, _originalMat, new Size(_originalWidth, _originalHeight));
                Imgproc.resize(_displayMat, _displayMat, new Size(_originalWidth, _originalHeight));
                _displayTexture.Resize(_originalWidth, _originalHeight, TextureFormat.RGB24, false);
                _displayTexture.filterMode = FilterMode.Point;

                _perspectiveCorrectedDisplayTexture.Resize(_perspCorrectedHeight, _perspCorrectedHeight, TextureFormat.RGB24, false);
                _perspectiveCorrectedDisplayTexture.filterMode = FilterMode.Point;

                Array.Resize(ref _perspectiveCorrectedColors, _perspCorrectedHeight * _perspCorrectedHeight);
            }
            else
            {
                InitRenderTexture();
                InstantiateBlockColorsDisplay();
                _originalMat = new Mat(new Size(_originalWidth, _originalHeight), CvType.CV_8UC3);
                _displayMat = new Mat(new Size(_originalWidth, _originalHeight), CvType.CV_8UC3);

                _displayTexture = new Texture2D(_originalWidth, _originalHeight, TextureFormat.RGB24, false);
                _displayTexture.filterMode = FilterMode.Point;
                displayImage.texture = _displayTexture;

                _perspectiveCorrectedDisplayTexture = new Texture2D(_perspCorrectedHeight, _perspCorrectedHeight, TextureFormat.RGB24, false);
                _perspectiveCorrectedDisplayTexture.filterMode = FilterMode.Point;
                perspectiveCorrectedDisplayImage.texture = _perspectiveCorrectedDisplayTexture;

                _perspectiveCorrectedColors = new Color32[_perspCorrectedHeight * _perspCorrectedHeight];

                SetDisplayTexturesToBlack();
            }
        }

        public void InitDisplayScaling()
        {
            // Keeps the displayed image 640 units wide. For a 1280-wide image the scale is 0.5 and
            // the handles are scaled by 2, so they keep their on-screen size.
            float scale = 640f / _originalWidth;
            float newSize = 1.0f / scale;
            displayImage.rectTransform.sizeDelta = new Vector2(_originalWidth, _originalHeight);
            displayImage.rectTransform.localScale = new Vector3(scale, scale, 1);
            for (int i = 0; i < corners.Length; ++i)
            {
                var corner = corners[i];
                corner.localScale = new Vector3(newSize, newSize, 1);
            }
        }

        private void SetDisplayTexturesToBlack()
        {
            // Clears both the source and the warp output, and UpdateWarpDisplay also refreshes the
            // corner previews.
            _originalMat.setTo(new Scalar(0, 0, 0));
            Utils.fastMatToTexture2D(_originalMat, _displayTexture);

            _perspectiveCorrectedMat.setTo(new Scalar(0, 0, 0));
            UpdateWarpDisplay();
        }

        private void UpdateWarpDisplay()
        {
            Utils.matToTexture2D(_perspectiveCorrectedMat, _perspectiveCorrectedDisplayTexture, _perspectiveCorrectedColors);
            RenderZoomedInCorners();
        }

        private void LoadDirectory(string rootDirectoryPath, bool recursive)
        {
            if (!Directory.Exists(rootDirectoryPath))
            {
                return;
            }

            _currentRootDirectoryPath = rootDirectoryPath;

            // Collects only .png files. An empty result shows black and sets the index to -1, so
            // stepping forward loads index 0.
            SearchOption searchOption = !recursive ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories;
            _imagePaths = Directory.GetFiles(rootDirectoryPath, "*.png", searchOption);

            if (_imagePaths == null || _imagePaths.Length == 0)
            {
                SetDisplayTexturesToBlack();
                _currentPathIndex = -1;
                return;
            }

            LoadFromDiskAtIndex(0);
        }

        private void IncrementDiskPathIndex()
        {
            LoadFromDiskAtIndex(_currentPathIndex + 1);
        }

        private void DecrementDiskPathIndex()
        {
            LoadFromDiskAtIndex(_currentPathIndex - 1);
        }

        private void LoadFromDiskAtIndex(int index)
        {
            if (_imagePaths == null || _imagePaths.Length == 0)
            {
                return;
            }

            // Out-of-range steps do nothing and leave the index unchanged; it is updated only
            // after a file has actually been read.
            if (index < 0 || index >= _imagePaths.Length)
            {
                return;
            }

            string path = _imagePaths[index];

            if (!File.Exists(path))
            {
                return;
            }

            byte[] imageData = File.ReadAllBytes(path);

            if (imageData == null)
            {
                return;
            }

            _displayTexture.LoadImage(imageData);
            Utils.fastTexture2DToMat(_displayTexture, _originalMat);

            //drop the alpha chanel and restore the mats rgb chanel
            List<Mat> channels = new List<Mat>(4);
            Core.split(_originalMat, channels);
            List<Mat> rgb = new List<Mat>(3);
            rgb.Add(channels[1]);
            rgb.Add(channels[2]);
            rgb.Add(channels[3]);
            Core.merge(rgb, _originalMat);

            _currentPathIndex = index;
        }

        public void HandleImageDeleted()
        {
            // Removes the current URL without deleting anything remotely. The next URL then slides
            // into the same index and is loaded; if the removed one was last, the index goes out
            // of range and nothing loads.
            if (_URLs == null || _currentPathIndex >= _URLs.Length || _currentPathIndex < 0)
            {
                return;
            }

            List<string> urls = new List<string>(_URLs);
            string url = _URLs[_currentPathIndex];
            urls.Remove(url);
            _URLs = urls.ToArray();

            LoadImageFromS3AtIndex(_currentPathIndex);
        }

        private void Delete()
        {
            if (_URLs == null || _currentPathIndex >= _URLs.Length || _currentPathIndex < 0)
            {
                return;
            }

            List<string> urls = new List<string>(_URLs);
            string url = _URLs[_currentPathIndex];
            // List.Remove drops only the first matching entry.
            urls.Remove(url);
            _URLs = urls.ToArray();
            // The metadata URL is derived by replacing ".jpg" with ".json". The remote delete runs
            // as a separate coroutine while the next image starts loading at the same index.
            string metaDataURL = url.Replace(".jpg", ".json");

            StartCoroutine(S3Interface.instance.DeleteCaptureData(url, metaDataURL));

            LoadImageFromS3AtIndex(_currentPathIndex);
        }

        private void SaveMetaData()
        {
            if (_URLs == null || _URLs.Length == 0) { return; }
            if (_currentPathIndex < 0 || _currentPathIndex >= _URLs.Length) { return; }

            // Copies the handle positions into the metadata first, so the upload carries the
            // corners as they are now placed.
            UpdateMetaDataFromCorners();

            string url = _URLs[_currentPathIndex];

            // This overlay is only switched on here; switching it off happens outside this class.
            savingOverlay.SetActive(true);
            currentMetaData.SaveToS3(url);
            StartCoroutine(S3Interface.instance.MarkCaptureScreenComplete(url));
        }

        //code to just iterate faster through a list of images
        private void GetAllImageUrls()
        {
            StartCoroutine(
                S3Interface.instance.GetAllCaptureImages(
                    response =>
                    {
                        //filter out only unfinished jpgs
                        List<string> incompleteUrl = new List<string>(64);
                        for (int i = 0; i < response.Count; ++i)
                        {
                            // Only the last four characters are compared, so ".json" files and
                            // names ending in "complete" are skipped.
                            string fileType = response[i].Substring(response[i].Length - 4, 4);
                            if (fileType == "json" || fileType == "lete")
                            {
                                continue;
                            }
                            
                            incompleteUrl.Add(response[i]);
                        }
                        
                        //randomize incompleteURLS
                        _URLs = new string[incompleteUrl.Count];
                        incompleteUrl.CopyTo(_URLs);
                        System.Random random = new System.Random();
                        int count = _URLs.Length;
                        // Fisher-Yates shuffle, swapping each position from the end with a random
                        // earlier one or itself; each ordering is equally likely.
                        while(count > 1)
                        {
                            int k = random.Next(count--);
                            string tempURL = _URLs[count];
                            _URLs[count] = _URLs[k];
                            _URLs[k] = tempURL;
                        }

                        // Starts with the first shuffled URL. If none remain, the index checks in
                        // LoadImageFromS3AtIndex return without loading anything.
                        LoadImageFromS3AtIndex(0);
                    }
                )
            );
        }

        public void IncrementS3UrlIndex()
        {
            // Holding left shift steps by 5. A step past either end is ignored rather than
            // clamped, e.g. at index 97 of 100, shift+next does nothing.
            int modifier = Input.GetKey(KeyCode.LeftShift) ? 5 : 1;
            LoadImageFromS3AtIndex(_currentPathIndex + modifier);
        }

        public void DecrementUrlIndex()
        {
            int modifier = Input.GetKey(KeyCode.LeftShift) ? 5 : 1;
            LoadImageFromS3AtIndex(_currentPathIndex - modifier);
        }

        private void LoadImageFromS3AtIndex(int index)
        {
            if (_URLs == null || _URLs.Length == 0)
            {
                return;
            }

            if (index < 0 || index >= _URLs.Length)
            {
                return;
            }

            if (_downloadCoroutine != null)
            {
                StopCoroutine(_downloadCoroutine);
                _downloadCoroutine = null;
            }

            string url = _URLs[index];
            string fileExt = url.Substring(url.Length - 4, 4);

            // The index moves as soon as the download starts, so a delete or save during loading
            // applies to this URL.
            _currentPathIndex = index;
            _downloadCoroutine = StartCoroutine(DownloadImage(url));
        }

        private IEnumerator DownloadImage(string url)
        {
            loadingOverlay.SetActive(true);
            using (WWW www = new WWW(url))
            {
                yield return www;
                if (www.error == null)
                {
                    // Init must run before the texture load so the display texture and mats
                    // already match the downloaded image size.
                    // Each read of www.texture makes a new texture, so it is read once and destroyed.
                    Texture2D downloaded = www.texture;
                    // Resizes every buffer before the pixels are copied in, so the texture load
                    // and the texture-to-mat copy see matching sizes.
                    Init(downloaded.width, downloaded.height);
                    Destroy(downloaded);
                    www.LoadImageIntoTexture(_displayTexture);
                    Utils.fastTexture2DToMat(_displayTexture, _originalMat);
                    _originalMat.copyTo(_displayMat);
                }
                else
                {
                    loadingOverlay.SetActive(false);
                    _downloadCoroutine = null;
                    yield break; //error breaks the process, run the next iteration
                }
            }

            // Corners and block colors are set only once the metadata has loaded, and only then is
            // the overlay hidden.
            yield return StartCoroutine(currentMetaData.LoadFromS3(url));
            loadingOverlay.SetActive(false);
            _claheClip = 0.0;
            _clahe.setClipLimit(_claheClip);
            UpdateCornersFromMetaData();
            UpdateBlockColorsDisplayFromMetaData();

            _downloadCoroutine = null;
        }

        public void ResetCorners()
        {
            // Both offsets use the height, so the reset shape is a square of half the image
            // height. For 640x480 the corners are (200,-120), (440,-120), (440,-360), (200,-360).
            float offsetX = _originalHeight / 4f;
            float offsetY = _originalHeight / 4f;
            // Handle y values grow upward, so pixel row r sits at -r; the image center row 240 is
            // placed at -240.
            Vector2 center = new Vector2(_originalWidth / 2.0f, -_originalHeight / 2.0f);

            corners[0].anchoredPosition = center + new Vector2(-offsetX, offsetY);
            corners[1].anchoredPosition = center + new Vector2(offsetX, offsetY);
            corners[2].anchoredPosition = center + new Vector2(offsetX, -offsetY);
            corners[3].anchoredPosition = center + new Vector2(-offsetX, -offsetY);

            SortCorners();
        }

        public Vector2 FindCenterOfPoints()
        {
            var p1 = corners[0].anchoredPosition;
            var p2 = corners[1].anchoredPosition;
            var p3 = corners[2].anchoredPosition;
            var p4 = corners[3].anchoredPosition;

            float centerX = (p1.x + p2.x + p3.x + p4.x) / 4.0f;
            float centerY = (p1.y + p2.y + p3.y + p4.y) / 4.0f;
            Vector2 centerOfPoints = new Vector2(centerX, centerY);
            return centerOfPoints;
        }

        private void WarpFromCurrentCorners()
        {
            int arrIndex = 0;
            int cornIndex = 0;
            // Packs each corner as x and then pixel row (negated y), in the current corner order,
            // into the reused 8-float array.
            for (int i = 0; i < 8; i += 2)
            {

                _sortedCornerArray[i] = corners[cornIndex].anchoredPosition.x;
                _sortedCornerArray[i + 1] = -corners[cornIndex].anchoredPosition.y;
                arrIndex += 2;
                cornIndex++;
            }

            _perspectiveSrc.put(0, 0, _sortedCornerArray);

            // The transform maps the corner quad onto the output square, so the handle order must
            // match the destination order, or the output comes out flipped or twisted.
            using (Mat perspectiveTransform = Imgproc.getPerspectiveTransform(_perspectiveSrc, _perspectiveDst))
            {
                Imgproc.warpPerspective(_originalMat, _perspectiveCorrectedMat, perspectiveTransform,new Size(_perspCorrectedWidth, _perspCorrectedHeight));
            }

            UpdateWarpDisplay();
        }

        public void SortCorners()
        {
            Vector2 centerOfPoints = FindCenterOfPoints();

            //sort the corners by their x position
            Array.Sort(corners, delegate(RectTransform x, RectTransform y) {
                float xX = x.anchoredPosition.x;
                float yX = y.anchoredPosition.x;
                if (xX < yX) return -1;
                else if (xX == yX) return 0;
                else return 1;
            });

            var topL = corners[0];
            var botL = corners[1];
            if (topL.anchoredPosition.y < botL.anchoredPosition.y)
            {
                botL = corners[0];
                topL = corners[1];
            }

            var topR = corners[2];
            var botR = corners[3];
            if (topR.anchoredPosition.y < botR.anchoredPosition.y)
            {
                botR = corners[2];
                topR = corners[3];
            }

            // Stored clockwise from top-left to match the destination points set in
            // InitPerspectiveCorrection.
            corners[0] = topL;
            corners[1] = topR;
            corners[2] = botR;
            corners[3] = botL;

            //update the view of the corners
            WarpFromCurrentCorners();
        }

        private void UpdateCornersFromMetaData()
        {
            // Metadata stores x and pixel row; the row is negated back into handle space. No
            // re-sort is done here, so the stored order decides how the warp is oriented.
            for (int i = 0; i < 4; ++i)
            {
                corners[i].anchoredPosition = new Vector2(currentMetaData.cornerData[2 * i], -currentMetaData.cornerData[2 * i + 1]);
            }

            WarpFromCurrentCorners();
        }

        private void UpdateMetaDataFromCorners()
        {
            for (int i = 0; i < 4; ++i)
            {
                // Reverse of UpdateCornersFromMetaData: the y value is stored as a positive pixel
                // row.
                currentMetaData.cornerData[2 * i] = corners[i].anchoredPosition.x;
                currentMetaData.cornerData[2 * i + 1] = -corners[i].anchoredPosition.y;
            }
        }

        #region Zoomed in Corner Functions

        private void OnDestroy()
        {
            if (renderTexture != null)
            {
                renderTexture.Release();
            }
        }

        private void InitRenderTexture()
        {
            cornerCamera.aspect = 1;
            int renderTextureSize = 256;
            // A single 256x256 square target is shared by all corners; each preview is copied into
            // its own texture.
            renderTexture =
                new RenderTexture(renderTextureSize, renderTextureSize, -1, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
            renderTexture.Create();
            cornerCamera.targetTexture = renderTexture;

            cornerZoomTextures = new Texture2D[4];
            for (int i = 0; i < cornerZoomDisplays.Length; ++i)
            {
                Texture2D texture = new Texture2D(renderTextureSize, renderTextureSize, TextureFormat.ARGB32, false);
                texture.filterMode = FilterMode.Point;
                texture.wrapMode = TextureWrapMode.Clamp;
                cornerZoomTextures[i] = texture;
                cornerZoomDisplays[i].texture = texture;
            }
        }

        private RenderTexture renderTexture;
        public void RenderZoomedInCorners()
        {
            // ReadPixels copies from the active render texture, so it is made active for the loop
            // and cleared afterwards.
            RenderTexture.active = renderTexture;
            for (int i = 0; i < corners.Length; ++i)
            {
                // Places the camera one unit back on z from each handle's world position, so each
                // render shows the image around that corner.
                cornerCamera.transform.position = corners[i].position + new Vector3(0, 0, -1);
                cornerCamera.Render();
                cornerZoomTextures[i].ReadPixels(new UnityEngine.Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0, false);
                cornerZoomTextures[i].Apply();
            }
            RenderTexture.active = null;
        }

        public void IncreaseContrast()
        {
            // Each call raises the clip limit by 0.1 and rebuilds _displayMat from the original,
            // so the steps do not compound.
            _claheClip += 0.1;
            _clahe.setClipLimit(_claheClip);
            ApplyClahe();

            Utils.fastMatToTexture2D(_displayMat, _displayTexture);
            RenderZoomedInCorners();
        }

        public void DecreaseContrast()
        {
            _claheClip -= 0.1;
            // At or below zero the clip is clamped to 0 and the plain original is shown instead of
            // running CLAHE.
            if (_claheClip <= 0.0)
            {
                _claheClip = 0.0;
                _clahe.setClipLimit(_claheClip);
                _originalMat.copyTo(_displayMat);
                Utils.fastMatToTexture2D(_displayMat, _displayTexture);
                RenderZoomedInCorners();
            }
            else
            {
                _clahe.setClipLimit(_claheClip);
                ApplyClahe();

                Utils.fastMatToTexture2D(_displayMat, _displayTexture);
                RenderZoomedInCorners();
            }
        }

        private void ApplyClahe()
        {
            using (Mat hsv = new Mat(_originalMat.size(), CvType.CV_8UC3))
            {
                // The image is converted to HSV and only the V plane is equalised, so hue and
                // saturation stay as they were.
                Imgproc.cvtColor(_originalMat, hsv, Imgproc.COLOR_RGB2HSV);

                List<Mat> hsvPlanes = new List<Mat>(3);
                Core.split(hsv, hsvPlanes);
                // Index 2 is the V plane of the HSV split; it is equalised in place before the
                // planes are merged back.
                _clahe.apply(hsvPlanes[2], hsvPlanes[2]);

                Core.merge(hsvPlanes, hsv);
                Imgproc.cvtColor(hsv, _displayMat, Imgproc.COLOR_HSV2RGB);
            }            
        }

        #endregion
    }
}
