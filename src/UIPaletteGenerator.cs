/*
 * An empty component with no fields, and its constructor does nothing.
 */
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using BloxelCreator;

public class UIPaletteGenerator : MonoBehaviour
{
	public UIPaletteGenerator()
	{
	}
}
