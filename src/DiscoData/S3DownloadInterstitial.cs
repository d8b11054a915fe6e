/*
 * Runs the download panel that DataAnalyzer shows. Init must be called before a download starts,
 * since it supplies the analyzer and loader and subscribes to the loader's completion event.
 * OnDestroy later removes that subscription. Download All passes the analyzer's filtered URLs to
 * the loader and sets a status message. On completion the status is updated and the panel hides
 * itself.
 */
namespace DiscoData
{
	using DiscoCapture;
	using UnityEngine;
	using UnityEngine.UI;

	public class S3DownloadInterstitial : MonoBehaviour {

		private DataAnalyzer dataAnalyzer;
        private CaptureImageLoader imageLoader;

		public Button uiButtonDownloadAll;
        public Button uiButtonCancel;

		public void Start () {
			uiButtonDownloadAll.onClick.AddListener (DownloadAll);
			uiButtonCancel.onClick.AddListener (Cancel);
		}

		public void Init(DataAnalyzer dataAnalyzer, CaptureImageLoader imageLoader) {
			this.dataAnalyzer = dataAnalyzer;
			this.imageLoader = imageLoader;
			this.imageLoader.OnDownloadComplete += HandleDownloadsCompleted;
		}
		 
		void OnDestroy () {
			if (imageLoader != null) {
				imageLoader.OnDownloadComplete -= HandleDownloadsCompleted;
			}
		}

		private void DownloadAll() {
			dataAnalyzer.SetStatusText("Downloading and Saving All...");
			imageLoader.DownloadAllImages (dataAnalyzer.URLs);
		}

		/// <summary>
		/// This only hides the panel and never touches the loader. Downloads already started keep
		/// going, and their completion still updates the status.
		/// </summary>
		private void Cancel() {
			gameObject.SetActive (false);
		}

		private void HandleDownloadsCompleted() {
			dataAnalyzer.SetStatusText("Download and Save Complete.");
			gameObject.SetActive (false);
		}
	}
}
