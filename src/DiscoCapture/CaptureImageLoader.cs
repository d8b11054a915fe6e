using System.Collections;
using System.IO;
using UnityEngine;
using OpenCVForUnity;

namespace DiscoCapture
{
    public class CaptureImageLoader : MonoBehaviour
    {
        /// <summary>
        /// The cached image is always resized to this size, and CopyImageDataToMatrix requires
        /// destinations of the same size.
        /// </summary>
        private static readonly Size _Size = new Size(_Width, _Height);
        private const int _Width = 640;
        private const int _Height = 480;

        private Texture2D _currentTexture;
        private Mat _currentImageData;

        //the link to the parent directory where we should save all our data too
        public static readonly string SavePath = "/S3Data/";

        private Coroutine _downloadAllCoroutine;
        int _saveIndex = 0;

        void Start()
        {
            _currentTexture = new Texture2D(_Width, _Height, TextureFormat.RGB24, false);
            _currentTexture.filterMode = FilterMode.Point;
            _currentTexture.wrapMode = TextureWrapMode.Clamp;
            _currentTexture.Apply();

            _currentImageData = new Mat(_Size, CvType.CV_8UC3);
        }

        /// <summary>
        /// Copies the image data the most recent image loaded with LoadImageFromDisk into the given destination matrix
        /// </summary>
        /// <param name="dst"></param>
        /// <returns></returns>
        public bool CopyImageDataToMatrix(Mat dst)
        {
            // Only a 640x480 destination is accepted, matching the cached image; anything else is
            // left untouched and false is returned.
            if (dst.width() != _Width || dst.height() != _Height)
            {
                return false;
            }

            _currentImageData.copyTo(dst);

            return true;
        }

        /// <summary>
        /// Loads the given image and uses it treat it as the source image for the perspective warp. 
        /// If the image provided is not 640x480, the center 4:3 portion of the image will be used
        /// </summary>
        /// <returns></returns>
        public bool LoadImageFromDisk(string path)
        {
            if (!File.Exists(path))
            {
                return false;
            }

            byte[] imageData = File.ReadAllBytes(path);

            if (imageData == null)
            {
                return false;
            }

            _currentTexture.LoadImage(imageData);
            _currentTexture.filterMode = FilterMode.Point;
            _currentTexture.wrapMode = TextureWrapMode.Clamp;

            //this function checks the width and height of the dst matrix, and no matter if it is square or not will do this
            //one pixel per pixel assignment, so if the texture is not 640x480 from the start, it will not assign correctly
            if (_currentImageData.width() == _currentTexture.width && _currentImageData.height() == _currentTexture.height)
            {
                Utils.fastTexture2DToMat(_currentTexture, _currentImageData);
                return true;
            }

            int w = _currentTexture.width;
            int h = _currentTexture.height;

            // An image must be wider than 640 and taller than 480 to be cropped; otherwise the
            // cached data is blacked out and the load reports failure.
            if (w <= _Width || h <= _Height)
            {
                _currentImageData.setTo(new Scalar(0, 0, 0));
                return false;
            }

            using (Mat originalMat = new Mat(new Size(w, h), CvType.CV_8UC3))
            {
                Utils.fastTexture2DToMat(_currentTexture, originalMat);
                // Centre the largest 4:3 crop, e.g. for 1280x720 the crop is 960 wide and starts at
                // x = 160; for 1000x1000 it is 750 high and starts at y = 125.
                int cropWidth = Mathf.Min(w, (int)(h * 4f / 3f));
                int cropHeight = Mathf.Min(h, (int)(w * 3f / 4f));
                int startx = (w - cropWidth) / 2;
                int starty = (h - cropHeight) / 2;
                using (Mat cropped = originalMat.submat(starty, starty + cropHeight, startx, startx + cropWidth))
                {
                    Imgproc.resize(cropped, _currentImageData, _Size);
                }
            }

            return true;
        }

        public bool LoadImageFromDiskIntoMat(string filePath, Mat dst)
        {
            if (LoadImageFromDisk(filePath))
            {
                return CopyImageDataToMatrix(dst);
            }

            return false;
        }

        public delegate void HandleDownloadComplete();

        public event HandleDownloadComplete OnDownloadComplete;

        public void DownloadAllImages(string[] urls)
        {
            // A second call starts another coroutine that resets the shared save index while the
            // first is still running.
            _downloadAllCoroutine = StartCoroutine(DownloadAndSaveAll(urls));
        }

        private IEnumerator DownloadAndSaveAll(string[] urls)
        {
            _saveIndex = 0;
            for (int i = 0; i < urls.Length; ++i)
            {
                string url = urls[i];
                // Files are named by position in the list (0.jpg, 0.json, 1.jpg, ...), and the
                // counter restarts at zero on each call, so a new batch overwrites earlier files.
                yield return StartCoroutine(DownloadAndSaveToDisk(url, (_saveIndex++).ToString()));
            }

            _downloadAllCoroutine = null;

            if (OnDownloadComplete != null)
            {
                OnDownloadComplete();
            }
        }

        private IEnumerator DownloadAndSaveToDisk(string jpgURL, string fileName)
        {
            using (WWW jpgWWW = new WWW(jpgURL))
            {
                yield return jpgWWW;

                // On a failed image download the metadata is skipped as well, but the index has
                // already advanced, so a gap is left in the file numbering.
                if (jpgWWW.error != null)
                {
                    yield break;
                }

                SaveJpgToDisk(jpgWWW.bytes, fileName + ".jpg");
            }

            // The metadata URL is derived by swapping the ".jpg.complete" suffix for ".json"; URLs
            // without that suffix request the same address again.
            string jsonURL = jpgURL.Replace(".jpg.complete", ".json");
            using (WWW jsonWWW = new WWW(jsonURL))
            {
                yield return jsonWWW;

                if (jsonWWW.error != null)
                {
                    yield break;
                }

                SaveTextToDisk(jsonWWW.text, fileName + ".json");
            }
        }

        private void SaveJpgToDisk(byte[] jpgData, string fileName)
        {
            // Paths are relative to Application.dataPath, and the S3Data folder must already exist
            // there for the write to succeed.
            File.WriteAllBytes(Application.dataPath + SavePath + fileName, jpgData);
        }

        private void SaveTextToDisk(string text, string fileName)
        {
            File.WriteAllText(Application.dataPath + SavePath + fileName, text);
        }
    }
}
