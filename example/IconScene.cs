/*
 * Drives an icon editor from standard input over a given persistent folder. Build puts together
 * the voxel services and the editor's UI on inactive objects, activates them and runs one frame.
 * Run reads lines until end of input or quit, and Apply turns each one into editor calls,
 * simulated pointer events or a key held for one frame. After each recognised command a frame
 * runs, and FilledCells reads the mesh of the object named "3D Icon" back into cell positions and
 * palette texel positions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VoxelEngine;

/// <summary>
/// `icons <persistent folder>`: the icon editor, driven by commands on standard input; after each it
/// prints the icon's filled cells as "c,r=palette c,r", read from the editor's mesh.
/// </summary>
static class IconScene
{
	// The 520-unit editing surface has its bottom-left corner at the screen's origin: 20 units a cell.
	const float Cell = 20;

	public static int Run(string[] args)
	{
		if (args.Length != 1)
		{
			Console.WriteLine("usage: icons <persistent folder>");
			return 1;
		}
		IconEditor editor = Build(args[0]);
		string line;
		// Input ends on end of stream or on a line that trims to quit; blank lines are skipped.
		while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
		{
			string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0) continue;
			// An unrecognised command runs no frame and prints no cells.
			if (!Apply(editor, w, line.Trim()))
				Console.WriteLine("unknown command: " + line);
			else
			{
				// A frame runs before the mesh is read, so any per-frame work the command started
				// has had a chance to happen.
				EngineHost.RunFrame();
				Console.WriteLine(line.Trim() + " -> " + FilledCells());
			}
		}
		return 0;
	}

	static IconEditor Build(string persistentFolder)
	{
		EngineHost.Reset();
		EngineHost.SetPaths(persistentFolder, persistentFolder);
		// The palette texture: one texel per block colour, in a row (colour 0 0 is red).
		var palette = new Texture2D(ColorVisualizer.blockColorArrayRGB.Length, 1);
		palette.SetPixels(ColorVisualizer.blockColorArrayRGB);
		var services = new GameObject("Voxel Services");
		// The services object stays inactive until all four components are set up, so none of them
		// wakes with its fields unset.
		services.SetActive(false);
		services.AddComponent<ColorPalette>().defaultTileMaterial = new Material(Shader.Find("Unlit/Texture")) { mainTexture = palette };
		services.AddComponent<VoxelGeometryManager>();
		services.AddComponent<IconChunk2DPool>().poolSize = 1;
		services.AddComponent<IconColorSelector>();
		services.SetActive(true);
		var linePrefab = new GameObject("Grid Line");
		linePrefab.SetActive(false);
		linePrefab.AddComponent<UILineRenderer>();

		var go = new GameObject("Icon Editor");
		go.SetActive(false);
		var rect = go.AddComponent<RectTransform>();
		rect.sizeDelta = new Vector2(26 * Cell, 26 * Cell);
		// With the default centre pivot, a 520-unit square centred at (260, 260) spans 0 to 520 on
		// both axes.
		rect.position = new Vector3(13 * Cell, 13 * Cell, 0);
		go.AddComponent<RawImage>();
		var editor = go.AddComponent<IconEditor>();
		editor.renderTextureSize = 64; // the render stand-in draws nothing: keep its target small
		editor.gridLinePrefab = linePrefab;
		editor.gridLinesContainer = Scene.Add<RectTransform>("Grid Lines").gameObject;
		editor.gridLineColor = new Color(0.5f, 0.5f, 0.5f, 1f);
		editor.previewImage = Scene.Add<RawImage>("Preview");
		editor.uiDropdown = Scene.Add<Dropdown>("Icon Dropdown");
		editor.uiDropdown.captionText = Scene.Add<Text>("Label");
		editor.loadButton = Scene.Add<Button>("Load");
		editor.fileNameField = Scene.Add<InputField>("File Name");
		editor.exportButton = Scene.Add<Button>("Save");
		editor.clearButton = Scene.Add<Button>("Clear");
		editor.uiButtonUndo = Scene.Add<Button>("Undo");
		editor.uiCamera = Scene.Add<Camera>("UI Camera");
		editor.iconCamera = Scene.Add<Camera>("Icon Camera");
		editor.iconCamera.gameObject.AddComponent<IconCamera2>();
		go.SetActive(true);
		// One frame lets start logic run before the first command arrives.
		EngineHost.RunFrame();
		return editor;
	}

	static PointerEventData At(string c, string r)
	{
		// Aims at a cell's centre: "3", "4" gives (3.5 × 20, 4.5 × 20) = (70, 90).
		return new PointerEventData { position = new Vector2((int.Parse(c) + 0.5f) * Cell, (int.Parse(r) + 0.5f) * Cell) };
	}

	static bool Apply(IconEditor editor, string[] w, string line)
	{
		switch (w[0])
		{
			case "colour": IconColorSelector.instance.currentPaletteChoice = new GridLocation(int.Parse(w[1]), int.Parse(w[2])); return true;
			case "click": editor.OnPointerClick(At(w[1], w[2])); return true;
			case "undo": editor.uiButtonUndo.onClick.Invoke(); return true;
			case "clear": editor.clearButton.onClick.Invoke(); return true;
			// Apply receives the trimmed line, so everything after the word "name" becomes the
			// file name, spaces and all: "name my icon" gives "my icon".
			case "name": editor.fileNameField.text = line.Substring(4).Trim(); return true;
			case "drag":
				// As the engine sends a drag released over the surface: begin, a drag per cell crossed,
				// the release's click, end.
				int c0 = int.Parse(w[1]), r0 = int.Parse(w[2]), c1 = int.Parse(w[3]), r1 = int.Parse(w[4]);
				// The number of steps is the larger of the column and row distances, and each
				// in-between cell is found by integer division: from 0,0 to 3,1 the drags land on
				// 1,0, then 2,0, then 3,1. If the start and end are the same, steps is 0 and no
				// drag event is sent.
				int steps = Math.Max(Math.Abs(c1 - c0), Math.Abs(r1 - r0));
				editor.OnBeginDrag(At(w[1], w[2]));
				for (int i = 1; i <= steps; i++)
					editor.OnDrag(At((c0 + (c1 - c0) * i / steps).ToString(), (r0 + (r1 - r0) * i / steps).ToString()));
				editor.OnPointerClick(At(w[3], w[4]));
				editor.OnEndDrag(At(w[3], w[4]));
				return true;
			case "up": case "down": case "left": case "right":
				KeyCode key = w[0] == "up" ? KeyCode.UpArrow : w[0] == "down" ? KeyCode.DownArrow : w[0] == "left" ? KeyCode.LeftArrow : KeyCode.RightArrow;
				// The key is held for exactly one frame.
				EngineHost.PressKey(key);
				EngineHost.RunFrame();
				EngineHost.ReleaseKey(key);
				return true;
			case "save":
				editor.exportButton.onClick.Invoke();
				Console.WriteLine("dropdown: " + string.Join(", ", editor.uiDropdown.options.ConvertAll(o => o.text)));
				return true;
			case "load":
				// Icons are matched by their exact option text. An unknown name still counts as
				// handled, so a frame runs and the cells are printed.
				int index = editor.uiDropdown.options.FindIndex(o => o.text == w[1]);
				if (index < 0)
					Console.WriteLine("not in the dropdown: " + w[1]);
				else
				{
					editor.uiDropdown.value = index;
					editor.loadButton.onClick.Invoke();
				}
				return true;
		}
		return false;
	}

	static string FilledCells()
	{
		Mesh mesh = GameObject.Find("3D Icon").GetComponent<MeshFilter>().mesh;
		Texture palette = ColorPalette.instance.defaultTileMaterial.mainTexture;
		var cells = new List<string>();
		// Each filled cell is a quad of four vertices. The first vertex gives the cell's position,
		// and its UV scaled by the palette texture's size gives the texel: on a palette 8 texels
		// wide, a u of 0.25 gives 2.
		for (int v = 0; v < mesh.vertices.Length; v += 4)
			cells.Add((int)mesh.vertices[v].x + "," + (int)mesh.vertices[v].y + "=" + (int)(mesh.uv[v].x * palette.width) + "," + (int)(mesh.uv[v].y * palette.height));
		return cells.Count == 0 ? "empty" : string.Join(" ", cells);
	}
}
