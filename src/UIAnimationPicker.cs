/*
 * Fills the picker with every pooled animation except those tagged PixelTutz, those belonging to
 * any character, and the default character animations.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using BloxelCreator;
using EnhancedUI.EnhancedScroller;

public class UIAnimationPicker : UIProjectPicker 
{
	public UIAnimationPicker()
	{
	}

	public override void Init()
	{
		enhancedScroller.Delegate = this;

		projectData.Clear();

		// Holds the IDs to hide; a pooled animation whose ID is here never reaches projectData.
		// For example, with a pool of A (tagged PixelTutz), B (used by a character) and C, only C
		// is listed.
		List<string> auxiliaryAnimationIDs = new List<string>();

		// add all pixeltutz animations
		
		foreach(BloxelAnimation bloxelAnimation in AssetManager.instance.animationPool.Values)
		{
			if(bloxelAnimation.tags.Contains("PixelTutz") && !auxiliaryAnimationIDs.Contains(bloxelAnimation.ID()))
			{
				auxiliaryAnimationIDs.Add(bloxelAnimation.ID());
			}
		}
		
		// add all default character animations (for characters in game)

		foreach(BloxelCharacter bloxelCharacter in AssetManager.instance.characterPool.Values)
		{
			foreach(BloxelAnimation bloxelAnimation in bloxelCharacter.animations.Values)
			{
				if(!auxiliaryAnimationIDs.Contains(bloxelAnimation.ID()))
				{
					auxiliaryAnimationIDs.Add(bloxelAnimation.ID());
				}
			}
		}

		foreach (BloxelAnimation defaultAnim in AssetManager.instance.defaultCharacterAnimations.Values)
		{
			if (!auxiliaryAnimationIDs.Contains (defaultAnim.ID ()))
			{
				auxiliaryAnimationIDs.Add (defaultAnim.ID ());
			}
		}
		
		foreach(BloxelAnimation bloxelAnimation in AssetManager.instance.animationPool.Values)
		{	
			if(!auxiliaryAnimationIDs.Contains(bloxelAnimation.ID()))
			{
				projectData.Add(bloxelAnimation);
			}
		}
	}
}
