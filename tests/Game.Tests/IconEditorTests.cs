/*
 * Drives the icon editor through its pointer handlers and buttons, then reads the result back from
 * the "3D Icon" mesh. Each test calls Build for a fresh scene and paints by clicking cell centres
 * with a chosen palette column. It then checks the Cells string after saving, clearing, loading,
 * arrow-key shifts, drags or undo. Undo depth is read from iconStack, which the tests expect to
 * grow by one per paint click or whole drag. Icons are written under the temp persistent folder's
 * Icons subfolder, which the binary and dropdown tests also write into directly.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VoxelEngine;
using Xunit;

/// <summary>
/// Every engine test class shares this xUnit collection, so none runs in parallel with another
/// while EngineHost's static state is reset and reused.
/// </summary>
[Collection("Engine")]
public class IconEditorTests : EngineTest
{
	/// <summary>
	/// Set by Build; null in any test that has not called it.
	/// </summary>
	IconEditor editor;

	// The editor's scene as the engine loads it: a 520-unit surface with its corner at the screen's
	// origin (20 units a cell), a 4x1 palette texture.
	void Build()
	{
		var services = new GameObject("Voxel Services");
		// Components added to an inactive object don't wake until it is activated, so all four
		// services exist and the palette material is set before any of their Awake methods run.
		services.SetActive(false);
		// A 4-pixel-wide palette texture puts palette column n at uv.x n/4, which Cells turns back
		// into n; for example column 3 gives 0.75, and 0.75 × 4 gives 3.
		services.AddComponent<ColorPalette>().defaultTileMaterial = new Material(null) { mainTexture = new Texture2D(4, 1) };
		services.AddComponent<VoxelGeometryManager>();
		services.AddComponent<IconChunk2DPool>();
		services.AddComponent<IconColorSelector>();
		services.SetActive(true);

		var linePrefab = new GameObject("Grid Line");
		linePrefab.SetActive(false);
		linePrefab.AddComponent<UILineRenderer>();
		var iconCamera = Add<Camera>("Icon Camera");
		iconCamera.gameObject.AddComponent<IconCamera2>();

		var go = new GameObject("Icon Editor");
		go.SetActive(false);
		var rect = go.AddComponent<RectTransform>();
		// 520 units over 20 units a cell gives a 26 by 26 grid, the same size the binary icon test
		// writes.
		rect.sizeDelta = new Vector2(520, 520);
		// Centring the 520-unit rect at (260, 260) puts its lower-left corner at the screen
		// origin, so cell (c, r) covers x from 20c to 20c+19.
		rect.position = new Vector3(260, 260, 0);
		go.AddComponent<RawImage>();
		editor = go.AddComponent<IconEditor>();
		editor.renderTextureSize = 16;
		editor.gridLinePrefab = linePrefab;
		editor.gridLinesContainer = new GameObject("Grid Lines");
		editor.previewImage = Add<RawImage>("Preview");
		editor.uiDropdown = Add<Dropdown>("Dropdown");
		editor.uiDropdown.captionText = Add<Text>("Caption");
		editor.loadButton = Add<Button>("Load");
		editor.fileNameField = Add<InputField>("Name");
		editor.exportButton = Add<Button>("Save");
		editor.clearButton = Add<Button>("Clear");
		editor.uiButtonUndo = Add<Button>("Undo");
		editor.uiCamera = Add<Camera>("UI Camera");
		editor.iconCamera = iconCamera;
		go.SetActive(true);
		// One frame lets the editor's start-up run before a test clicks.
		EngineHost.RunFrame();
	}

	static PointerEventData At(float x, float y)
	{
		return new PointerEventData { position = new Vector2(x, y) };
	}

	void Paint(int paletteColumn, params (int c, int r)[] cells)
	{
		// Only the column changes; row 0 is the palette texture's single row.
		IconColorSelector.instance.currentPaletteChoice = new GridLocation(paletteColumn, 0);
		foreach (var cell in cells)
			editor.OnPointerClick(At(cell.c * 20 + 10, cell.r * 20 + 10));
	}

	// The filled cells as the mesh shows them: "c,r:palette column", bottom row first.
	string Cells()
	{
		// Each filled cell is a 4-vertex quad; its first vertex gives the cell's column and row,
		// and its first uv gives the palette column.
		Mesh mesh = GameObject.Find("3D Icon").GetComponent<MeshFilter>().mesh;
		return string.Join(" ", Enumerable.Range(0, mesh.vertices.Length / 4).Select(q =>
			(int)mesh.vertices[q * 4].x + "," + (int)mesh.vertices[q * 4].y + ":" + (int)(mesh.uv[q * 4].x * 4)));
	}

	void Press(KeyCode key)
	{
		// The key is held for exactly one frame and then released, so the next Press starts from a
		// released key.
		EngineHost.PressKey(key);
		EngineHost.RunFrame();
		EngineHost.ReleaseKey(key);
	}

	[Fact]
	public void PaintedIconIsSavedClearedAndLoadedBack()
	{
		Build();
		Paint(1, (0, 0), (25, 25));
		Paint(3, (12, 7));
		// Cells are listed by row from the bottom, so row 0, then row 7, then row 25.
		Assert.Equal("0,0:1 12,7:3 25,25:1", Cells());

		editor.fileNameField.text = "smile";
		editor.exportButton.onClick.Invoke();
		// The frame after export lets the save finish before Clear.
		EngineHost.RunFrame();
		editor.clearButton.onClick.Invoke();
		Assert.Equal("", Cells());
		// Clear empties both the mesh and the name field, so the load below must restore both.
		Assert.Equal("", editor.fileNameField.text);

		editor.loadButton.onClick.Invoke();
		Assert.Equal("0,0:1 12,7:3 25,25:1", Cells());
		Assert.Equal("smile", editor.fileNameField.text);
		Assert.True(File.Exists(Path.Combine(folder, "Icons", "smile.png")));
		Assert.Empty(EngineHost.Errors);
	}

	[Theory]
	[InlineData(KeyCode.UpArrow, "1,1:1 0,2:2")]
	[InlineData(KeyCode.DownArrow, "0,0:2 25,24:3")]
	[InlineData(KeyCode.LeftArrow, "0,0:1 24,25:3")]
	[InlineData(KeyCode.RightArrow, "2,0:1 1,1:2")]
	public void ShiftMovesEveryCellAndDropsTheEdgeItLeaves(KeyCode key, string expected)
	{
		Build();
		Paint(1, (1, 0));
		Paint(2, (0, 1));
		Paint(3, (25, 25));
		// Tracing Up: (1,0) goes to (1,1), (0,1) goes to (0,2), and (25,25) would reach row 26,
		// off the 26-row grid, so it is dropped; the other keys drop the cell at the edge they
		// push toward.
		Press(key);
		Assert.Equal(expected, Cells());
		editor.uiButtonUndo.onClick.Invoke();
		// One undo brings back every cell, including the one the shift dropped.
		Assert.Equal("1,0:1 0,1:2 25,25:3", Cells());
	}

	[Fact]
	public void UndoRestoresInReverseOrderAndDoesNothingOnAnEmptyStack()
	{
		Build();
		Paint(1, (3, 3));
		Paint(2, (4, 4));
		editor.clearButton.onClick.Invoke();
		// The undo after Clear restores both cells at once.
		editor.uiButtonUndo.onClick.Invoke();
		Assert.Equal("3,3:1 4,4:2", Cells());
		editor.uiButtonUndo.onClick.Invoke();
		Assert.Equal("3,3:1", Cells());
		editor.uiButtonUndo.onClick.Invoke();
		// The fourth undo meets an empty stack and changes nothing.
		editor.uiButtonUndo.onClick.Invoke();
		Assert.Equal("", Cells());
		Assert.Empty(editor.iconStack);
	}

	[Fact]
	public void DragIsOneUndoStepAndPointsOffTheGridAreIgnored()
	{
		Build();
		Paint(1, (0, 0));
		IconColorSelector.instance.currentPaletteChoice = new GridLocation(2, 0);
		// As the engine sends a drag released over the surface: begin, drags, the click, end.
		editor.OnBeginDrag(At(30, 10));
		// (50, 10) is cell (2,0); (530, 10) lies past the 520-unit right edge and (70, -5) lies
		// below the grid, so both are skipped.
		editor.OnDrag(At(50, 10));
		editor.OnDrag(At(530, 10));
		editor.OnDrag(At(70, -5));
		editor.OnPointerClick(At(70, 10));
		editor.OnEndDrag(At(70, 10));
		Assert.Equal("0,0:1 1,0:2 2,0:2 3,0:2", Cells());
		// One entry for the first paint and one for the whole drag.
		Assert.Equal(2, editor.iconStack.Count);

		editor.OnPointerClick(At(-1, 100));
		// x -1 is left of the grid, and y 520 is just past the last row, which ends at 519.
		editor.OnPointerClick(At(100, 520));
		Assert.Equal(2, editor.iconStack.Count);

		editor.uiButtonUndo.onClick.Invoke();
		// A single undo removes every cell the drag painted.
		Assert.Equal("0,0:1", Cells());
	}

	[Fact]
	public void EmptyNameSavesNothing()
	{
		Build();
		Paint(1, (5, 5));
		editor.exportButton.onClick.Invoke();
		EngineHost.RunFrame();
		// The failed export shows by the name field being scaled above 1.5.
		Assert.True(editor.fileNameField.transform.localScale.x > 1.5f);
		Assert.Empty(Directory.GetFiles(Path.Combine(folder, "Icons")));
		Assert.Empty(editor.uiDropdown.options);
	}

	[Fact]
	public void BinaryIconLoadsAndMissingIconsChangeNothing()
	{
		Build();
		string icons = Path.Combine(folder, "Icons");
		// Build has already created the Icons folder; File.Create would fail without it.
		using (var writer = new BinaryWriter(File.Create(Path.Combine(icons, "tiny.bytes"))))
		{
			writer.Write(26);
			writer.Write(26);
			for (int i = 0; i < 26 * 26; i++)
			{
				// With a width of 26, index 27 is column 1, row 1, the only cell not given the -1
				// pair; its first value, 3, is the palette column that Cells shows.
				writer.Write(i == 27 ? 3 : -1);
				writer.Write(i == 27 ? 0 : -1);
			}
		}
		editor.LoadIconFromBinary("tiny");
		Assert.Equal("1,1:3", Cells());
		editor.LoadIconFromBinary("none");
		editor.LoadIconFromJSON("none");
		// Loading a missing name, binary or JSON, leaves the current icon in place.
		Assert.Equal("1,1:3", Cells());
	}

	[Fact]
	public void DropdownListsTheSavedJsonNamesUpToTheFirstDot()
	{
		string icons = Path.Combine(folder, "Icons");
		Directory.CreateDirectory(icons);
		// The files are written before Build because the dropdown is filled when the editor
		// starts.
		File.WriteAllText(Path.Combine(icons, "star.json"), "{}");
		File.WriteAllText(Path.Combine(icons, "my.cat.json"), "{}");
		File.WriteAllText(Path.Combine(icons, "notes.txt"), "");
		Build();
		// "my.cat.json" is listed as "my", and notes.txt is left out because it is not a .json
		// file.
		Assert.Equal(new[] { "my", "star" }, editor.uiDropdown.options.Select(o => o.text).OrderBy(t => t));
	}
}
