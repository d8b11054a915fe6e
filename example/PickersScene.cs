/*
 * Builds the scroll pickers by hand over a given persistent folder and waits for AssetManager to
 * load the saved projects. It prints every shown cell of the board, animation and colour pickers,
 * then reads commands from standard input one line at a time. The commands open and hide the
 * capture template picker, scroll the colour picker, or replay a full press on a shown cell, while
 * the pickers' selection events print as they fire. The exit code is 0 only if the engine recorded
 * no errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BloxelCreator;
using DiscoCapture;
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;

// `pickers <persistent folder>`: the pickers' scene on the projects saved there; prints each picker's
// cells, then runs the commands read from standard input (Program's usage).
public static class PickersScene
{
	public static int Run(string[] args)
	{
		// Only the folder is required; any further arguments are ignored.
		if (args.Length < 1) { Console.WriteLine("usage: pickers <persistent folder>"); return 1; }
		EngineHost.Reset();
		// The folder is made absolute so a later change of current directory can't affect it;
		// assets come from the repository's Assets folder.
		EngineHost.SetPaths(Path.GetFullPath(args[0]), Scene.AssetsPath);

		// AssetManager is created on an active object, so its Awake runs at once and sets the
		// static instance that the wait below polls.
		new GameObject("AssetManager").AddComponent<AssetManager>();
		new GameObject("CaptureController").AddComponent<CaptureController>();
		UIProjectScrollElement projectCell = ProjectCellPrefab();
		UIColorScrollElement colorCell = ColorCellPrefab();

		GameObject managerObject = new GameObject("ScrollPickerManager");
		// The manager object stays inactive while the pickers are attached and wired, so no
		// picker's Awake or OnEnable runs before its cell prefab and the manager's references are
		// set. Activating it at the end wakes them together.
		managerObject.SetActive(false);
		ScrollPickerManager manager = managerObject.AddComponent<ScrollPickerManager>();
		manager.uiBoardPicker = Picker<UIBoardPicker>(managerObject, "UIBoardPicker");
		manager.uiBoardPicker.scrollElementPrefab = projectCell;
		manager.uiAnimationPicker = Picker<UIAnimationPicker>(managerObject, "UIAnimationPicker");
		manager.uiAnimationPicker.scrollElementPrefab = projectCell;
		manager.uiColorPicker = Picker<UIColorPicker>(managerObject, "UIColorPicker");
		manager.uiColorPicker.scrollElementPrefab = colorCell;
		UICaptureTemplatePicker templatePicker = Picker<UICaptureTemplatePicker>(managerObject, "UICaptureTemplatePicker");
		templatePicker.scrollElementPrefab = projectCell;
		// Switched off before the parent is activated, so the template picker stays asleep until
		// the templates command turns it on.
		templatePicker.gameObject.SetActive(false);
		managerObject.SetActive(true);

		Dictionary<string, UIScrollTipController> pickers = new Dictionary<string, UIScrollTipController>
		{
			{ "board", manager.uiBoardPicker }, { "animation", manager.uiAnimationPicker }, { "color", manager.uiColorPicker }, { "template", templatePicker },
		};
		// Only the three project pickers are cast to UIProjectPicker; the colour picker reports
		// through OnColorSelect instead. Each loop pass captures its own name, so each handler
		// prints its own picker.
		foreach (string name in new[] { "board", "animation", "template" })
			((UIProjectPicker)pickers[name]).OnProjectSelect += p => Console.WriteLine(name + " picker OnProjectSelect: " + Describe(p));
		manager.uiColorPicker.OnColorSelect += e => Console.WriteLine("color picker OnColorSelect: " + e.paletteColor);

		if (!Scene.Wait(() => AssetManager.instance.templatesLoaded)) return 1;
		// Two more frames run after loading finishes, before the cells are printed.
		EngineHost.RunFrames(2);
		foreach (string name in new[] { "board", "animation", "color" }) Print(name, pickers[name].enhancedScroller);

		string line;
		while ((line = Console.ReadLine()) != null)
		{
			// Runs of spaces collapse, so "click  board 2" still gives three words; a blank line
			// gives none and is skipped.
			string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) continue;
			switch (words[0])
			{
				case "quit":
					// The exit code is 0 only when the engine recorded no errors during the run.
					return EngineHost.Errors.Count == 0 ? 0 : 1;
				case "templates":
					// The picker is activated before Init so it has woken; one frame later its
					// cells are printed next to the capture controller's flag.
					templatePicker.gameObject.SetActive(true);
					templatePicker.Init();
					EngineHost.RunFrame();
					Print("template", templatePicker.enhancedScroller);
					Console.WriteLine("capture shouldProcess: " + CaptureController.Instance.shouldProcess);
					break;
				case "hide":
					templatePicker.gameObject.SetActive(false);
					Console.WriteLine("template picker hidden; capture shouldProcess: " + CaptureController.Instance.shouldProcess);
					break;
				case "scrollto":
					PaletteColor color;
					// Enum.TryParse matches the name as typed. A missing or unknown colour prints
					// every valid name instead of scrolling.
					if (words.Length < 2 || !Enum.TryParse(words[1], out color)) { Console.WriteLine("colours: " + string.Join(" ", Enum.GetNames(typeof(PaletteColor)))); break; }
					manager.uiColorPicker.ScrollToPaletteColor(color);
					Console.WriteLine("color scroller at " + manager.uiColorPicker.enhancedScroller.ScrollPosition);
					break;
				case "click":
					UIScrollTipController picker;
					int index;
					// The index counts the cells currently shown, not their dataIndex. With five
					// shown cells, 0 to 4 pass and 5 prints the usage line.
					if (words.Length < 3 || !pickers.TryGetValue(words[1], out picker) || !int.TryParse(words[2], out index) || index < 0 || index >= picker.enhancedScroller.ActiveCellViews.Count)
						Console.WriteLine("click <board|animation|color|template> <shown cell index>");
					else
						Click(picker.enhancedScroller.ActiveCellViews[index]);
					break;
				default:
					Console.WriteLine("commands: click <picker> <index>, templates, hide, scrollto <palette colour>, quit");
					break;
			}
		}
		// End of input ends the run by the same rule as quit.
		return EngineHost.Errors.Count == 0 ? 0 : 1;
	}

	// A press as the event system plays it: down, held a quarter second, up and click, released.
	static void Click(EnhancedScrollerCellView cell)
	{
		UIInteractable interactable = cell.GetComponent<UIInteractable>();
		interactable.OnPointerDown(null);
		// The handlers get null event data. The scale is read while the cell is still held, after
		// 15 frames, and again 15 frames after release.
		EngineHost.RunFrames(15);
		// "0.##" keeps up to two decimals, so a scale of 0.9 prints as 0.9 and 1 prints as 1.
		string pressed = cell.transform.localScale.x.ToString("0.##");
		interactable.OnPointerUp(null);
		interactable.OnPointerClick(null);
		EngineHost.RunFrames(15);
		Console.WriteLine("cell scale pressed " + pressed + ", released " + cell.transform.localScale.x.ToString("0.##"));
	}

	static void Print(string picker, EnhancedScroller scroller)
	{
		Console.WriteLine(picker + " picker: " + scroller.ActiveCellViews.Count + " cells");
		foreach (EnhancedScrollerCellView cell in scroller.ActiveCellViews)
		{
			UIProjectScrollElement project = cell as UIProjectScrollElement;
			UIColorScrollElement color = cell as UIColorScrollElement;
			// A project cell is described by its project. A colour cell shows its palette colour,
			// with a note when its logo's x scale is above zero.
			Console.WriteLine("  " + cell.dataIndex + ": " + (project != null ? Describe(project.bloxelProject) : color.paletteColor + (color.uiImageLogo.transform.localScale.x > 0 ? " (core colour, logo shown)" : "")));
		}
	}

	static string Describe(BloxelProject project)
	{
		// A null ID prints as "(no id)"; any tags follow, separated by commas.
		string text = project.GetType().Name + " " + (project.ID() ?? "(no id)");
		if (project.tags.Count > 0) text += " tags " + string.Join(",", project.tags);
		BloxelBoard board = project as BloxelBoard;
		// Cast walks every cell of the multi-dimensional colour array. A board whose only
		// non-blank blocks are 13 on its diagonal reports "13 coloured blocks".
		return board == null ? text : text + ", " + board.blockColors.Cast<BlockColor>().Count(c => c != BlockColor.Blank) + " coloured blocks";
	}

	static T Picker<T>(GameObject parent, string name) where T : Component
	{
		// Each picker gets its own child object, with the EnhancedScroller added before the picker
		// component. SetParent with false keeps the new object's local transform unchanged.
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		go.AddComponent<EnhancedScroller>();
		return go.AddComponent<T>();
	}

	static UIProjectScrollElement ProjectCellPrefab()
	{
		// The cell prefab sits under an inactive holder. References the scene would normally
		// serialize are filled in by hand: the interactable, and a cover child with a RawImage to
		// draw on.
		UIProjectScrollElement cell = PopupScenes.Prefab("UIProjectScrollElement").AddComponent<UIProjectScrollElement>();
		cell.uiInteractable = cell.GetComponent<UIInteractable>();
		cell.uiProjectCover = PopupScenes.Child<UIProjectCover>(cell.gameObject, "Cover");
		cell.uiProjectCover.uiRawImage = cell.uiProjectCover.gameObject.AddComponent<RawImage>();
		return cell;
	}

	static UIColorScrollElement ColorCellPrefab()
	{
		UIColorScrollElement cell = PopupScenes.Prefab("UIColorScrollElement").AddComponent<UIColorScrollElement>();
		cell.uiInteractable = cell.GetComponent<UIInteractable>();
		// Print inspects this logo image to mark the core colours.
		cell.uiImageLogo = PopupScenes.Child<Image>(cell.gameObject, "Logo");
		return cell;
	}
}
