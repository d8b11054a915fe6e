using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VoxelEngine;

/// <summary>
/// `icons <persistent folder>`: the icon editor's scene. Reads commands from standard input (colour c r,
/// click c r, drag c r c r, up, down, left, right, undo, clear, name [text], save, load name, quit) and
/// prints the icon's filled cells after each, read back from the editor's mesh.
/// </summary>
static class IconScene
{
	// The editing surface is 520 units square with its bottom-left corner at the screen's origin,
	// so a cell is 20 units and cell (c, r) is clicked at its centre.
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
		while ((line = Console.ReadLine()) != null)
		{
			string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0) continue;
			if (w[0] == "quit") break;
			if (!Apply(editor, w, line))
			{
				Console.WriteLine("unknown command: " + line);
				continue;
			}
			EngineHost.RunFrame();
			Console.WriteLine(line.Trim() + " -> " + FilledCells());
		}
		return 0;
	}

	static T Ui<T>(string name) where T : Component
	{
		var go = new GameObject(name);
		go.AddComponent<RectTransform>();
		return go.AddComponent<T>();
	}

	static IconEditor Build(string persistentFolder)
	{
		EngineHost.Reset();
		EngineHost.SetPaths(persistentFolder, persistentFolder);

		// The palette texture has one texel per colour: the block colours in a row, so colour 0 0 is red.
		var paletteTexture = new Texture2D(ColorVisualizer.blockColorArrayRGB.Length, 1);
		paletteTexture.SetPixels(ColorVisualizer.blockColorArrayRGB);
		paletteTexture.Apply();
		var services = new GameObject("Voxel Services");
		services.SetActive(false);
		services.AddComponent<ColorPalette>().defaultTileMaterial = new Material(Shader.Find("Unlit/Texture")) { mainTexture = paletteTexture };
		services.AddComponent<VoxelGeometryManager>();
		services.AddComponent<IconChunk2DPool>().poolSize = 1;
		services.AddComponent<IconColorSelector>();
		services.SetActive(true);

		var iconCamera = new GameObject("Icon Camera").AddComponent<Camera>();
		iconCamera.gameObject.AddComponent<IconCamera2>();

		var linePrefab = new GameObject("Grid Line");
		linePrefab.SetActive(false);
		linePrefab.AddComponent<RectTransform>();
		linePrefab.AddComponent<UILineRenderer>();

		var dropdown = Ui<Dropdown>("Icon Dropdown");
		dropdown.captionText = Ui<Text>("Label");

		var go = new GameObject("Icon Editor");
		go.SetActive(false);
		var rect = go.AddComponent<RectTransform>();
		rect.sizeDelta = new Vector2(26 * Cell, 26 * Cell);
		rect.position = new Vector3(13 * Cell, 13 * Cell, 0);
		go.AddComponent<RawImage>();
		var editor = go.AddComponent<IconEditor>();
		// A small render target: the renderer is a stand-in and draws nothing into it.
		editor.renderTextureSize = 64;
		editor.gridLinePrefab = linePrefab;
		editor.gridLinesContainer = Ui<RectTransform>("Grid Lines").gameObject;
		editor.gridLineColor = new Color(0.5f, 0.5f, 0.5f, 1f);
		editor.previewImage = Ui<RawImage>("Preview");
		editor.uiDropdown = dropdown;
		editor.loadButton = Ui<Button>("Load");
		editor.fileNameField = Ui<InputField>("File Name");
		editor.exportButton = Ui<Button>("Save");
		editor.clearButton = Ui<Button>("Clear");
		editor.uiButtonUndo = Ui<Button>("Undo");
		editor.uiCamera = new GameObject("UI Camera").AddComponent<Camera>();
		editor.iconCamera = iconCamera;
		go.SetActive(true);
		EngineHost.RunFrame();
		return editor;
	}

	static PointerEventData At(int c, int r)
	{
		return new PointerEventData(EventSystem.current) { position = new Vector2((c + 0.5f) * Cell, (r + 0.5f) * Cell) };
	}

	static bool Apply(IconEditor editor, string[] w, string line)
	{
		switch (w[0])
		{
			case "colour":
				IconColorSelector.instance.currentPaletteChoice = new GridLocation(int.Parse(w[1]), int.Parse(w[2]));
				return true;
			case "click":
				editor.OnPointerClick(At(int.Parse(w[1]), int.Parse(w[2])));
				return true;
			case "drag":
				Drag(editor, int.Parse(w[1]), int.Parse(w[2]), int.Parse(w[3]), int.Parse(w[4]));
				return true;
			case "up": case "down": case "left": case "right":
				KeyCode key = w[0] == "up" ? KeyCode.UpArrow : w[0] == "down" ? KeyCode.DownArrow : w[0] == "left" ? KeyCode.LeftArrow : KeyCode.RightArrow;
				EngineHost.PressKey(key);
				EngineHost.RunFrame();
				EngineHost.ReleaseKey(key);
				return true;
			case "undo":
				editor.uiButtonUndo.onClick.Invoke();
				return true;
			case "clear":
				editor.clearButton.onClick.Invoke();
				return true;
			case "name":
				editor.fileNameField.text = line.Trim().Substring(4).Trim();
				return true;
			case "save":
				editor.exportButton.onClick.Invoke();
				Console.WriteLine("saved icons: " + string.Join(", ", editor.uiDropdown.options.ConvertAll(o => o.text)));
				return true;
			case "load":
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

	// As the engine's input module sends a drag that ends over the surface: begin, one drag event per
	// cell crossed, the click of the release, then end.
	static void Drag(IconEditor editor, int c0, int r0, int c1, int r1)
	{
		editor.OnBeginDrag(At(c0, r0));
		int steps = Math.Max(Math.Abs(c1 - c0), Math.Abs(r1 - r0));
		for (int i = 1; i <= steps; i++)
			editor.OnDrag(At(c0 + (c1 - c0) * i / steps, r0 + (r1 - r0) * i / steps));
		editor.OnPointerClick(At(c1, r1));
		editor.OnEndDrag(At(c1, r1));
	}

	/// <summary>
	/// The icon's filled cells as "c,r=palette c,r", from the quads of the editor's mesh.
	/// </summary>
	public static string FilledCells()
	{
		Mesh mesh = GameObject.Find("3D Icon").GetComponent<MeshFilter>().mesh;
		Texture palette = ColorPalette.instance.defaultTileMaterial.mainTexture;
		var cells = new List<string>();
		for (int v = 0; v < mesh.vertices.Length; v += 4)
		{
			Vector3 corner = mesh.vertices[v];
			Vector2 uv = mesh.uv[v];
			cells.Add((int)corner.x + "," + (int)corner.y + "=" + (int)(uv.x * palette.width) + "," + (int)(uv.y * palette.height));
		}
		return cells.Count == 0 ? "empty" : string.Join(" ", cells);
	}
}
