/*
 * A Unity singleton component that talks to an HTTP utility service standing in front of S3
 * storage. On Awake it downloads a device-specific capture-data archive, extracts it into
 * persistent data and stamps a capture version with the current Unix time. Coroutines post capture
 * JPEGs and their JSON metadata, list stored capture images, rename or remove captures by key, and
 * upload or remove per-user project files. Most request methods join S3UtilityEndpoint with a
 * route, send either a multipart part or a raw JSON body of the form {"key": ...}, and yield until
 * the request finishes, so callers run them through StartCoroutine. Start fills the bucket name
 * map and sets an environment badge on BloxelServerInterface by comparing the endpoint string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using System.Text;
using BestHTTP;
using ICSharpCode.SharpZipLib.Zip;
using DiscoData;

/// <summary>
/// Logical storage buckets; Start maps each value to its bucket name string.
/// </summary>
public enum Bucket {
	AccountCloud,
	GameScreenshots,
    CaptureResults,
    News,
    ProjectCovers,
    ProjectCoversOld
}

public class S3Interface : MonoBehaviour {

	/// <summary>
	/// Set only by the first Awake; later instances leave it pointing at the first one.
	/// </summary>
	public static S3Interface instance;
    /// <summary>
    /// Incremented on each UploadCaptureScreen call; this class never reads it.
    /// </summary>
    public static int Captures = 0;
	public Bucket bucket;

	/// <summary>
	/// Base of every service URL; Start matches it against exact strings to pick the environment
	/// badge, so the trailing slash matters.
	/// </summary>
	public static string S3UtilityEndpoint = "http://s3-sync.example/";

	/// <summary>
	/// Created in Start, so it is null for any code that runs before Start.
	/// </summary>
	public Dictionary<Bucket, string> bucketMap;

  /// <summary>
  /// Joined with a bucket name and an object key to form public URLs in GetAllCaptureImages.
  /// </summary>
  public static string bucketRoot = "https://s3-us-west-2.amazonaws.com/";
  /// <summary>
  /// Used as endpoint + this + device + "/" + suffix, so a model "Model X" requests
  /// "captureData/Model_X/production".
  /// </summary>
  public static readonly string S3ColorDataLatest = "captureData/";
  public static readonly string S3ColorDataSuffix = "production";
  public static readonly int MaxCaptures = 20;

	private void Awake() {
        if (instance == null) instance = this;
        // Starts the download immediately; the callback touches PrefsManager.instance, which must
        // exist when the response arrives, and a failed download leaves captureVersion unchanged.
        StartCoroutine(GetCurrentCaptureData((stream) =>
        {
            string saveToPath = Application.persistentDataPath;
            if (stream != null) {
                Zipper.ExtractFromStream(stream, saveToPath, false);
                // set new captureVersion to time now
                int now = (int)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
                // Seconds since 1970-01-01 UTC, truncated to int and stored as text.
                PrefsManager.instance.captureVersion = now.ToString(); 
            }
                
        }));
    }

    public IEnumerator GetCurrentCaptureData(Action<byte[]> callback)
    {
        // Spaces become underscores here, while UploadCaptureScreen turns them into plus signs.
        string device = SystemInfo.deviceModel.Replace(' ', '_');
        WWW www = new WWW(S3UtilityEndpoint + S3ColorDataLatest + device + "/" + S3ColorDataSuffix);
        yield return www;
        // Passes the raw bytes on success and null on any request error, so callbacks must check
        // for null.
        if (www.error == null)
            callback(www.bytes);
        else callback(null);
    }

    /// <summary>
    /// Reads a JSON array and skips entries without a Key field; the callback gets null on request
    /// error and an empty list when nothing matches.
    /// </summary>
    public IEnumerator GetAllCaptureImages(Action<List<string>> callback) {
        string url = S3UtilityEndpoint+"capture";
        WWW www = new WWW(url);
        yield return www;
        if (www.error == null) {
            string response = Encoding.UTF8.GetString(www.bytes);
            List<string> s3URLs = new List<string>();
            JSONObject jObj = new JSONObject(response);
            for (int i = 0; i < jObj.list.Count; i++) {
                if (jObj.list[i].HasField("Key")) {
                    // URL is bucketRoot + "bloxels-capture-results/" + key, the same prefix
                    // MarkCaptureScreenComplete and DeleteCaptureData later strip.
                    s3URLs.Add(bucketRoot + "bloxels-capture-results/" + jObj.list[i].GetField("Key").str);
                }
            }
            callback(s3URLs);
        } else callback(null);
        yield return null;
    }

    public IEnumerator UploadCaptureScreen(int unixTimestamp, byte[] jpegBuffer, CapturedFrameMetaData metaData) {
        string key = string.Empty;
        key += "Android/";
        Captures++;
        string deviceString = SystemInfo.deviceModel.Replace(' ', '+');
        // With timestamp 1234567890 and model "Model X" the key is
        // "Android/Model+X/1234567890.jpg".
        key += deviceString + "/" + unixTimestamp.ToString() + ".jpg";
        string url = S3UtilityEndpoint + "capture/postImage";
        HTTPRequest request = new HTTPRequest(
        new System.Uri(url), HTTPMethods.Post,
           (HTTPRequest req, HTTPResponse resp) => {
               // The handler hides the saving overlay whatever the outcome.
               bool success = resp != null && (resp.StatusCode == 201 || resp.StatusCode == 200);
               if (ChoosyCornerController.Instance != null) {
                   ChoosyCornerController.Instance.savingOverlay.SetActive(false);
               }
           });

        // The key serves as both the form field name and the file name.
        request.AddBinaryData(key, jpegBuffer, key, "image/jpeg");
        request.Send();
        // Waits for the request to finish, so the metadata is saved only afterwards and under the
        // same key as the image.
        yield return StartCoroutine(request);
        if (metaData != null) {
            metaData.SaveToS3(key);
        }
    }

    /// <summary>
    /// Starts the metadata upload on this component for callers that cannot run a coroutine
    /// themselves.
    /// </summary>
    public void UploadCaptureFrameMetaDataStub(string jsonString, string key) {
        StartCoroutine(UploadCaptureFrameMetaData(jsonString, key));
    }

    public IEnumerator UploadCaptureFrameMetaData(string jsonString, string key) {
        string reqURL = S3UtilityEndpoint + "capture/postMeta";
        HTTPRequest request = new HTTPRequest(
        new System.Uri(reqURL), HTTPMethods.Post,
           (HTTPRequest req, HTTPResponse resp) => {
               bool success = resp != null && (resp.StatusCode == 201 || resp.StatusCode == 200);
               if (ChoosyCornerController.Instance != null) {
                   ChoosyCornerController.Instance.savingOverlay.SetActive(false);
               }
           });

        UTF8Encoding enc = new UTF8Encoding();
        // The JSON goes as a multipart file part, unlike the remove and rename routes, which send
        // it as the raw body.
        request.AddBinaryData(key, enc.GetBytes(jsonString), key, "application/json");
        request.Send();
        yield return StartCoroutine(request);
    }


    public IEnumerator MarkCaptureScreenComplete(string jpgURL) {
        string bucketPrefix = "bloxels-capture-results/";
        // The key is everything after the bucket prefix, e.g.
        // ".../bloxels-capture-results/Android/Model+X/1.jpg" gives "Android/Model+X/1.jpg".
        int startIndex = jpgURL.IndexOf(bucketPrefix) + bucketPrefix.Length;
        string key = jpgURL.Substring(startIndex);
        string url = S3UtilityEndpoint+"capture/renameImage";

        HTTPRequest request = new HTTPRequest(
        new System.Uri(url), HTTPMethods.Put,
           (HTTPRequest req, HTTPResponse resp) => {
               // Any result other than 200 only hides the overlay; a 200 also tells the controller
               // the image is gone.
               if (resp == null || resp.StatusCode != 200) {
                   if (ChoosyCornerController.Instance != null) {
                       ChoosyCornerController.Instance.savingOverlay.SetActive(false);
                   }
               } else {
                   if (ChoosyCornerController.Instance != null) {
                       if (ChoosyCornerController.Instance.savingOverlay.activeSelf) {
                           ChoosyCornerController.Instance.savingOverlay.SetActive(false);
                       }
                       ChoosyCornerController.Instance.HandleImageDeleted();
                   }
               }
           });

        request.SetHeader("Content-Type", "application/json; charset=UTF-8");
        JSONObject jObj = new JSONObject();
        jObj.AddField("key", key);
        UTF8Encoding enc = new UTF8Encoding();
        request.RawData = enc.GetBytes(jObj.ToString());
        request.Send();
        yield return StartCoroutine(request);
    }

    /// <summary>
    /// Removes the image, waits for that request, then removes the metadata file; responses are
    /// ignored, so the second removal runs even if the first failed.
    /// </summary>
    public IEnumerator DeleteCaptureData(string jpgURL, string jsonURL) {
        string bucketPrefix = "bloxels-capture-results/";
        int startIndex = jpgURL.IndexOf(bucketPrefix) + bucketPrefix.Length;
        string jpgKey = jpgURL.Substring(startIndex);
        string url = S3UtilityEndpoint+"capture/remove";

        HTTPRequest request = new HTTPRequest(
        new System.Uri(url), HTTPMethods.Put,
           (HTTPRequest req, HTTPResponse resp) => {
           });

        request.SetHeader("Content-Type", "application/json; charset=UTF-8");
        JSONObject jObj = new JSONObject();
        jObj.AddField("key", jpgKey);
        UTF8Encoding enc = new UTF8Encoding();
        request.RawData = enc.GetBytes(jObj.ToString());
        request.Send();
        yield return StartCoroutine(request);

        // The metadata key is taken from jsonURL with the same prefix rule as the image key.
        startIndex = jsonURL.IndexOf(bucketPrefix) + bucketPrefix.Length;
        string jsonKey = jsonURL.Substring(startIndex);
        yield return StartCoroutine(DeleteMetaFile(jsonKey));
    }

    /// <summary>
    /// Takes a key that already has the bucket prefix removed.
    /// </summary>
    public IEnumerator DeleteMetaFile(string key) {
        string url = S3UtilityEndpoint+"capture/remove";

        HTTPRequest request = new HTTPRequest(
        new System.Uri(url), HTTPMethods.Put,
           (HTTPRequest req, HTTPResponse resp) => {
           });

        request.SetHeader("Content-Type", "application/json; charset=UTF-8");
        JSONObject jObj = new JSONObject();
        jObj.AddField("key", key);
        UTF8Encoding enc = new UTF8Encoding();
        request.RawData = enc.GetBytes(jObj.ToString());
        request.Send();
        yield return StartCoroutine(request);
    }

    // Use this for initialization
    void Start () {
		// Dictionary.Add throws on a duplicate key, so each enum value is added exactly once.
		bucketMap = new Dictionary<Bucket, string>();

		bucketMap.Add(Bucket.AccountCloud, "bloxels-account-cloud");
		bucketMap.Add(Bucket.GameScreenshots, "bloxels-game-screenshots");
        bucketMap.Add(Bucket.CaptureResults, "bloxels-capture-results");
        bucketMap.Add(Bucket.News, "bloxels-news");
        bucketMap.Add(Bucket.ProjectCovers, "bloxels-project-covers");
        bucketMap.Add(Bucket.ProjectCoversOld, "pp-bloxels-canvas-canvas-dev");

        // LocalDev
        if (S3UtilityEndpoint == "http://localhost:8080/") {
            BloxelServerInterface.instance.env.transform.localScale = Vector3.one;
            BloxelServerInterface.instance.envText.SetText("L");
        // LambdaDev
        } else if (S3UtilityEndpoint == "http://zip-dev.example/") {
            BloxelServerInterface.instance.envText.SetText("S");
            BloxelServerInterface.instance.env.transform.localScale = Vector3.one;
        // Production
        } else if (S3UtilityEndpoint == "http://s3-sync.example/") {
            // Production hides the badge by scaling it to zero rather than disabling it.
            BloxelServerInterface.instance.env.transform.localScale = Vector3.zero;
        }
    }

    public bool CanUploadCapture() {
        // False when there is no user or account; otherwise the account role must be 5 or higher.
        return CurrentUser.instance != null && CurrentUser.instance.account != null && CurrentUser.instance.account.role >= 5;
    }

	public IEnumerator Upload(ProjectSyncInfo syncInfo, Action<bool, ProjectSyncInfo> callback) {
        // Reports failure and returns before any request is built when the user is inactive.
        if (!CurrentUser.instance.active) {
            callback(false, syncInfo);
            yield break;
        }

        string url = S3UtilityEndpoint + "users/" + CurrentUser.instance.account.serverID;
		HTTPRequest request = new HTTPRequest(
		new System.Uri(url), HTTPMethods.Post,
		(HTTPRequest req, HTTPResponse resp) => {
			// The callback runs from the response handler; only status 200 or 201 counts as
			// success.
			bool success = resp != null && (resp.StatusCode == 201 || resp.StatusCode == 200);
			callback(success, syncInfo);

		});

		if (File.Exists(syncInfo.disk)) {
			byte[] bytes = File.ReadAllBytes(syncInfo.disk);
			// The file content is posted as a multipart part named by its storage key.
			request.AddBinaryData(syncInfo.s3, bytes, syncInfo.s3, "application/json");
		} else {
			// A missing local file reports failure without sending anything.
			callback(false, syncInfo);
			yield break;
		}

		request.Send();
        yield return StartCoroutine(request);
	}

	/// <summary>
	/// Posts {"key": syncInfo.s3} to the users remove route; the response is ignored and no result
	/// is reported.
	/// </summary>
	public IEnumerator DeleteFileFromBucket(ProjectSyncInfo syncInfo) {

		string url = S3UtilityEndpoint + "users/remove";
		HTTPRequest request = new HTTPRequest(
        new System.Uri(url), HTTPMethods.Put,
        (HTTPRequest req, HTTPResponse resp) => {

        });

		request.SetHeader("Content-Type", "application/json; charset=UTF-8");
		JSONObject jObj = new JSONObject();
		jObj.AddField("key", syncInfo.s3);
		UTF8Encoding enc = new UTF8Encoding();
		request.RawData = enc.GetBytes(jObj.ToString());
		request.Send();
		yield return StartCoroutine(request);

	}
}
