/*
 * Lists the standalone boards a user can pick, hiding tagged helper boards and boards that belong
 * to other projects. Init rebuilds projectData from AssetManager's pools, and AddBoard appends a
 * single board later.
 */
using UnityEngine;
using EnhancedUI.EnhancedScroller;
using BloxelCreator;
using System.Collections.Generic;
using DG.Tweening;

public class UIBoardPicker : UIProjectPicker 
{
	public UIBoardPicker()
	{
	}

	/// <summary>
	/// Skips boards tagged PixelTutz or PPHide and boards already listed. It does not check
	/// animation, level or game membership the way Init does.
	/// </summary>
	public void AddBoard(BloxelBoard b)
	{
		string pixelTutz = "PixelTutz";
		string ppHide = "PPHide";

		if (!b.tags.Contains (pixelTutz) && !b.tags.Contains (ppHide) && !projectData.Contains (b))
		{
			projectData.Add (b);
		}
	}

	public override void Init()
	{
		enhancedScroller.Delegate = this;
		
		projectData.Clear();

		string pixelTutz = "PixelTutz";
		string ppHide = "PPHide";

		HashSet<string> auxiliaryBoardIDs = new HashSet<string>();

		foreach (BloxelBoard b in AssetManager.instance.boardPool.Values)
		{
			if (b.tags.Contains (pixelTutz) || b.tags.Contains (ppHide))
			{
				auxiliaryBoardIDs.Add (b.ID());
			}
		}

		// A tagged mega board hides all its boards, while an untagged one hides only the boards
		// that carry a tag themselves.
		foreach (BloxelMegaBoard mb in AssetManager.instance.megaBoardPool.Values)
		{
			if (mb.tags.Contains (pixelTutz) || mb.tags.Contains (ppHide))
			{
				foreach (KeyValuePair<GridLocation, BloxelBoard> kvp in mb.boards)
				{
					BloxelBoard b = kvp.Value;
					auxiliaryBoardIDs.Add(b.ID());
				}
			}

			else
			{
				foreach (KeyValuePair<GridLocation, BloxelBoard> kvp in mb.boards)
				{
					BloxelBoard b = kvp.Value;
					if (b.tags.Contains (pixelTutz) || b.tags.Contains (ppHide))
					{
						auxiliaryBoardIDs.Add(b.ID());
					}
				}
			}
		}
		
		// Boards used as animation frames, and the cover boards of levels and games, are hidden
		// whatever their tags.
		foreach(BloxelAnimation bloxelAnimation in AssetManager.instance.animationPool.Values)
		{
			foreach(BloxelBoard b in bloxelAnimation.boards)
			{
				auxiliaryBoardIDs.Add(b.ID());
			}
		}
		
		// add all saved game and saved level cover boards
		
		foreach(BloxelLevel bloxelLevel in AssetManager.instance.levelPool.Values)
		{
			auxiliaryBoardIDs.Add(bloxelLevel.coverBoard.ID());
		}
		
		foreach(BloxelGame bloxelGame in AssetManager.instance.gamePool.Values)
		{
			auxiliaryBoardIDs.Add(bloxelGame.coverBoard.ID());
		}
		
		foreach(BloxelBoard bloxelBoard in AssetManager.instance.boardPool.Values)
		{	
			if(!auxiliaryBoardIDs.Contains(bloxelBoard.ID()))
			{
				projectData.Add(bloxelBoard);
			}
		}
	}
}
