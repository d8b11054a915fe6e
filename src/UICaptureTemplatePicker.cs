using BloxelCreator;
using System;
using UnityEngine;
using EnhancedUI.EnhancedScroller;

/// <summary>
/// This class extends the UIProjectPicker class and serves as the picker/gallery for capture templates
/// </summary>
public class UICaptureTemplatePicker : UIProjectPicker
{
    private const string CaptureTemplatePath = "CaptureTemplates";

    /// <summary>
    /// Default constructor (does nothing)
    /// </summary>
	public UICaptureTemplatePicker()
	{
	}

    /// <summary>
    /// The required method of the UIProjectPicker class. This method loads
    /// the capture templates and adds a new BloxelBoard to the project data
    /// for each capture template
    /// </summary>
	public override void Init()
	{
		enhancedScroller.Delegate = this;
		
		projectData.Clear();

        // Loads every BlockColorArray under Resources/CaptureTemplates. If none are found, the
        // picker is empty.
        BlockColorArray[] blockColorArrays = Resources.LoadAll<BlockColorArray>(CaptureTemplatePath);

        for (int i = 0; i < blockColorArrays.Length; i++)
        {
            // Each template gets its own 13x13 grid, so no two boards share an array.
            BlockColor[,] blockColors = new BlockColor[13, 13];

            blockColorArrays[i].CopyBlockColorsFromCurrentData(blockColors);

            projectData.Add(new BloxelBoard(blockColors, false));
        }
	}

    /// <summary>
    /// Pauses CaptureController processing while this UI is active
    /// </summary>
	public void OnEnable()
	{
        // Capture processing is paused while the template gallery is visible.
        DiscoCapture.CaptureController.Instance.shouldProcess = false;
	}

    /// <summary>
    /// Resumes CaptureController processing when this UI is no longer active
    /// </summary>
    public void OnDisable()
    {
        DiscoCapture.CaptureController.Instance.shouldProcess = true;
    }

}
