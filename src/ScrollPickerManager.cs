/*
 * Keeps one persistent instance that waits, checking once per frame, until AssetManager reports
 * its templates loaded. It then initialises the color, board and animation pickers in that order.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ScrollPickerManager : MonoBehaviour 
{
	public static ScrollPickerManager instance;

	public UIBoardPicker uiBoardPicker;
	public UIAnimationPicker uiAnimationPicker;
	public UIColorPicker uiColorPicker;

	void Awake()
	{
		if (instance == null)
		{
			instance = this;
		}
		else if (instance != this)
		{
			// A second copy destroys itself and returns before it can start another wait.
			Destroy(gameObject);
			return;
		}
		
		DontDestroyOnLoad (gameObject);

		StartCoroutine ("WaitForAssetManager");
	}
	
	// ~~~~~~~~~~~~~~~~~~~~~ WAIT FOR ASSET MANAGER TO INITIALIZE ~~~~~~~~~~~~~~~~~~~~~ //

	IEnumerator WaitForAssetManager()
	{
		while (!AssetManager.instance.templatesLoaded)
		{
			yield return new WaitForEndOfFrame();
		}
		
		uiColorPicker.Init ();
		uiBoardPicker.Init();
		uiAnimationPicker.Init();
	}
}
