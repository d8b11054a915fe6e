/*
 * Keeps one captured frame's metadata as JSON: the device name, the image name, eight corner
 * values and a flattened 13x13 grid of expected block colors. The JSON can be saved to or read
 * from local disk, or sent and fetched through the S3 helper, with the metadata URL built from the
 * image URL. SetBlockColors fills the flat grid and CompareBlockColors scores a classified grid
 * against it, and both walk it in the same column-major order. Corner noise comes from one static
 * array shared by every instance. Once noise is added, that instance stops saving.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using DiscoCapture;

[System.Serializable]
public class CapturedFrameMetaData 
{
	public string deviceName = "None";
    public string imageName = string.Empty;
    /// <summary>
    /// Eight values laid out as repeating 320, 240 pairs. Clear restores this same default.
    /// </summary>
    public float[] cornerData = new float[] { 320, 240, 320, 240, 320, 240, 320, 240 };
	/// <summary>
	/// 169 is 13 * 13, the grid size that SetBlockColors writes and CompareBlockColors requires.
	/// </summary>
	public BlockColor[] blockColors = new BlockColor[169];
	public bool hasBlockColorData = false;

	/// <summary>
	/// Private, so JsonUtility leaves it out of the JSON. Only AddNoiseToCornerData changes it, and
	/// Clear does not set it back.
	/// </summary>
	private bool _shouldSave = true;

	/// <summary>
	/// Null until InitRandomCornerNoise runs. While it is null, AddNoiseToCornerData does nothing.
	/// </summary>
	private static int[] _RandomCornerNoise;
	
	/// <summary>
	/// SaveToDisk returns without writing while this is empty.
	/// </summary>
	private static string _Path = string.Empty;
	
	public void Clear()
	{
		deviceName = "None";
    	imageName = string.Empty;
		cornerData = new float[] { 320, 240, 320, 240, 320, 240, 320, 240 };
		// Sets every entry to the enum's zero value and keeps the array length at 169.
		System.Array.Clear(blockColors, 0, blockColors.Length);
		hasBlockColorData = false;
	}
	
	/// <summary>
	/// The out value is created before any early return, so callers always get an object. False
	/// means there is no stored grid or the sizes differ, and then the counters stay zero.
	/// </summary>
	public bool CompareBlockColors(BlockColor [,] capturedColors, out DiscoData.CaptureData captureData)
	{
		captureData = new DiscoData.CaptureData();
		
		int numMisclassified = 0;
		
		if (!hasBlockColorData) {
			return false;
		}
		
		int numCols = capturedColors.GetLength(0);
		int numRows = capturedColors.GetLength(1);
		int gridSize = numCols * numRows;
		if (gridSize != blockColors.Length) {
			return false;
		}
		
		int col = 0;
		int index = 0;
		for (; col < numCols; col++) {
			// The index advances fastest by row, so index = col * numRows + row. For example, col
			// 1, row 2 with 13 rows gives index 15, the same slot SetBlockColors filled.
			for (int row = 0; row < numRows; row++, index++) {
				BlockColor classified = capturedColors[row, col];
				BlockColor expected   = blockColors[index];
				
				if (expected == classified) {
					continue;
				}
				
				numMisclassified++;

				// Only the first matching branch counts. For example, an expected Blank classified
				// as White counts only in numBlankAsBlocks, not in numColorAsWhite.
				if (expected == BlockColor.Blank && classified != BlockColor.Blank) {
					captureData.numBlankAsBlocks++;
				}
				else if (expected != BlockColor.Blank && classified == BlockColor.Blank) {
					captureData.numBlocksAsBlank++;
				}
				else if (expected == BlockColor.White && classified != BlockColor.White) {
					captureData.numWhiteAsColor++;
				}
				else if (expected != BlockColor.White && classified == BlockColor.White) {
					captureData.numColorAsWhite++;
				}
				else {
					captureData.numColorsMisclassified++;
				}
			}
		}
		
		// The double cast avoids integer division. For example, 13 misses out of 169 cells give
		// about 7.69.
		captureData.percentError = (numMisclassified / (double)gridSize) * 100.0;
		
		return true;	
	}

	public void SetBlockColors(BlockColor[,] blockColors2D)
	{
		int numRows = 13;
		int numCols = 13;
		int index = 0;
		for (int col = 0; col < numCols; col++) {
			for (int row = 0; row < numRows; row++, index++) {
				blockColors[index] = blockColors2D[row, col];		
			}
		}

		hasBlockColorData = true;
	}
	
	public void SaveToS3(string imageURL)
	{
		if (!_shouldSave) {
		    return;
		}

		// string.Replace changes every ".jpg" in the URL, not only the extension.
		string metadataURL = imageURL.Replace(".jpg", ".json");
		string   outputData = JsonUtility.ToJson(this);
		S3Interface.instance.UploadCaptureFrameMetaDataStub(outputData, metadataURL);
	}
	
	/// <summary>
	/// This is a coroutine, so it has to be run through StartCoroutine. A response without the text
	/// "imageName" resets the instance through Clear. FromJsonOverwrite changes only the fields
	/// that appear in the JSON.
	/// </summary>
	public IEnumerator LoadFromS3(string imageURL)
	{
		string metadataURL = imageURL.Replace(".jpg", ".json");
		
		using (WWW www = new WWW(metadataURL)) {
			yield return www;
			
			if (!string.IsNullOrEmpty(www.text) && www.text.Contains("imageName")) {
				string jsonString = www.text;
			    JsonUtility.FromJsonOverwrite(jsonString, this);
			}
			else {
	            Clear();
			}
		}
	}
	
	public void SaveToDisk()
	{
	    if (!_shouldSave) {
	        return;
	    }

		if (string.IsNullOrEmpty(_Path)) {
			return;
		}

		if (string.IsNullOrEmpty(imageName)) {
			return;
		}

		if (!Directory.Exists(_Path)) {
			Directory.CreateDirectory(_Path);
		}
		
		string metaData = JsonUtility.ToJson(this);

		// The file name is imageName exactly as stored, with no extension added.
		string filePath = _Path + "/" + imageName;
		
		File.WriteAllText(filePath, metaData);
	}
	
	public void LoadFromDisk(string filePath)
	{
		if (!File.Exists(filePath)) {
			return;
		}
		
		string metaDataString = File.ReadAllText(filePath);
		
		JsonUtility.FromJsonOverwrite(metaDataString, this);
	}

	public static void InitRandomCornerNoise(int seed)
	{
		_RandomCornerNoise = new int[8];
		System.Random rng = new System.Random(seed);
		for (int index = 0; index < _RandomCornerNoise.Length; index++) {
			// Next() gives non-negative ints, and the same seed gives the same eight values.
			_RandomCornerNoise[index] = rng.Next();
		}
	}

	public void AddNoiseToCornerData()
	{
		if (_RandomCornerNoise == null) {
			return;
		}

		// cornerData must have no more than eight entries, or the index runs past the noise array.
		for (int index = 0; index < cornerData.Length; index++) {
			cornerData[index] += _RandomCornerNoise[index];
		}

		// From here on, SaveToS3 and SaveToDisk return early for this instance, so the shifted
		// corners are not written.
		_shouldSave = false;
	}
}
