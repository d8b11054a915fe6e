/*
 * Builds the scroll-picker scene by hand and checks which saved projects each picker lists, how
 * cells are reused and clicked, colour cell press scaling and scrolling, the capture template
 * picker and UIColorBlock. Tests save their projects to the temp persistent folder before calling
 * Build. Build activates the manager, waits until AssetManager reports templates loaded, then runs
 * two more frames, by which time the pickers are filled. Saved<T> creates empty projects through
 * each type's reader constructor, so tags and child boards can be added before saving. Cells<T>
 * reads only the scroller's active cell views.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BloxelCreator;
using DiscoCapture;
using EnhancedUI.EnhancedScroller;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// In the shared engine collection so EngineHost's static state is never used by two test classes
/// at once.
/// </summary>
[Collection("Engine")]
public class PickersTests : EngineTest
{
	ScrollPickerManager manager;
	/// <summary>
	/// Kept hidden by Build; its test shows it to check the capture pause.
	/// </summary>
	UICaptureTemplatePicker templatePicker;

	static T Picker<T>(GameObject parent) where T : Component
	{
		GameObject go = new GameObject(typeof(T).Name);
		go.transform.SetParent(parent.transform, false);
		// The scroller is added before the picker so it exists when the picker wakes.
		go.AddComponent<EnhancedScroller>();
		return go.AddComponent<T>();
	}

	// The pickers' scene: the asset manager, the capture controller, the manager with its three
	// pickers, the capture template picker (hidden) and the cell prefabs. Runs until the pickers are filled.
	void Build()
	{
		new GameObject("AssetManager").AddComponent<AssetManager>();
		new GameObject("CaptureController").AddComponent<CaptureController>();
		UIProjectScrollElement projectCell = UiScene.Prefab("ProjectCell").AddComponent<UIProjectScrollElement>();
		projectCell.uiInteractable = projectCell.GetComponent<UIInteractable>();
		projectCell.uiProjectCover = UiScene.Child<UIProjectCover>(projectCell.gameObject, "Cover");
		projectCell.uiProjectCover.uiRawImage = projectCell.uiProjectCover.gameObject.AddComponent<RawImage>();
		UIColorScrollElement colorCell = UiScene.Prefab("ColorCell").AddComponent<UIColorScrollElement>();
		colorCell.uiInteractable = colorCell.GetComponent<UIInteractable>();
		colorCell.uiImageLogo = UiScene.Child<Image>(colorCell.gameObject, "Logo");

		GameObject go = new GameObject("ScrollPickerManager");
		// The manager object stays inactive while its pickers and prefabs are wired, so none of
		// them wakes half set up.
		go.SetActive(false);
		manager = go.AddComponent<ScrollPickerManager>();
		manager.uiBoardPicker = Picker<UIBoardPicker>(go);
		manager.uiBoardPicker.scrollElementPrefab = projectCell;
		manager.uiAnimationPicker = Picker<UIAnimationPicker>(go);
		manager.uiAnimationPicker.scrollElementPrefab = projectCell;
		manager.uiColorPicker = Picker<UIColorPicker>(go);
		manager.uiColorPicker.scrollElementPrefab = colorCell;
		templatePicker = Picker<UICaptureTemplatePicker>(go);
		templatePicker.scrollElementPrefab = projectCell;
		templatePicker.gameObject.SetActive(false);
		go.SetActive(true);

		// Failing here means the asset manager never finished loading templates within the default
		// 10 seconds.
		Assert.True(Wait(() => AssetManager.instance.templatesLoaded));
		EngineHost.RunFrames(2);
		Assert.Empty(EngineHost.Errors);
	}

	static List<T> Cells<T>(UIScrollTipController picker)
	{
		return picker.enhancedScroller.ActiveCellViews.OfType<T>().ToList();
	}

	static T Saved<T>(string tag = null) where T : BloxelProject
	{
		// An empty JSON object through the (JsonTextReader, bool) constructor gives a project with
		// default fields.
		T project = (T)Activator.CreateInstance(typeof(T), new JsonTextReader(new StringReader("{}")), true);
		if (tag != null) project.tags.Add(tag);
		return project;
	}

	static BloxelBoard Board(string tag = null)
	{
		BloxelBoard board = new BloxelBoard(true);
		if (tag != null) board.tags.Add(tag);
		return board;
	}

	static BloxelAnimation Animation(string tag = null)
	{
		BloxelAnimation animation = Saved<BloxelAnimation>(tag);
		// A single board gives the animation one frame.
		animation.boards.Add(Board());
		return animation;
	}

	[Fact]
	public void PickersListOnlyWhatTheirRulesAllow()
	{
		BloxelBoard plain = Board();
		plain.Save(false, true);
		Board("PixelTutz").Save(false, true);
		Board("PPHide").Save(false, true);
		// An untagged mega board hides only the boards tagged in it; a tagged one hides all of them.
		BloxelBoard megaPart = Board();
		megaPart.Save(false, true);
		BloxelBoard taggedInMega = Board();
		taggedInMega.Save(false, true);
		BloxelMegaBoard mega = Saved<BloxelMegaBoard>();
		mega.boards[new GridLocation(0, 0)] = megaPart;
		// The copy shares taggedInMega's id but carries PPHide inside the untagged mega, so the
		// stand-alone taggedInMega is hidden from the board picker.
		mega.boards[new GridLocation(1, 0)] = new BloxelBoard(taggedInMega.blockColors, false) { id = taggedInMega.id, tags = { "PPHide" } };
		mega.Save(false, true);
		BloxelMegaBoard taggedMega = Saved<BloxelMegaBoard>("PixelTutz");
		taggedMega.boards[new GridLocation(0, 0)] = Board();
		// The tagged mega hides its boards without any of them carrying a tag.
		taggedMega.Save(true, true);
		// Frames and level or game covers are saved boards too.
		BloxelAnimation animation = Animation();
		animation.Save(true, true);
		new BloxelLevel(Board(), true).Save(true, true);
		BloxelGame game = Saved<BloxelGame>();
		game.coverBoard = Board();
		game.Save(true, true);
		// Tutorial, character and default character animations stay out of the animation picker.
		Animation("PixelTutz").Save(true, true);
		BloxelCharacter character = Saved<BloxelCharacter>();
		character.animations["walk"] = Animation();
		character.Save(true, true);
		new BloxelAnimation(File.ReadAllText(AssetsPath + "/Resources/DefaultCharacter/idle.json"), DataSource.JSONString).Save(false, true);

		Build();
		// Only the plain board and the untagged board inside the untagged mega remain; the tagged
		// boards, both mega members hidden by tags, animation frames and the level and game covers
		// are all left out.
		Assert.Equal(new[] { megaPart.ID(), plain.ID() }.OrderBy(id => id), Cells<UIProjectScrollElement>(manager.uiBoardPicker).Select(c => c.bloxelProject.ID()).OrderBy(id => id));
		// The tutorial animation, the character's walk animation and the default idle animation
		// are all excluded, which leaves one animation.
		Assert.Equal(new[] { animation.ID() }, Cells<UIProjectScrollElement>(manager.uiAnimationPicker).Select(c => c.bloxelProject.ID()));
		List<UIColorScrollElement> colors = Cells<UIColorScrollElement>(manager.uiColorPicker);
		// One colour cell per PaletteColor value, in enum order.
		Assert.Equal(Enum.GetValues(typeof(PaletteColor)).Cast<PaletteColor>(), colors.Select(c => c.paletteColor));
		Assert.Equal(AssetManager.instance.orderedPalette[3], colors[3].GetComponent<Image>().color);
		// Every colour cell's logo is scaled to 0.2.
		Assert.All(colors, c => Assert.Equal(0.2f, c.uiImageLogo.transform.localScale.x));
	}

	[Fact]
	public void AManagerFromTheSceneLoadedAgainLeavesTheFirstAlone()
	{
		Build();
		ScrollPickerManager second = Add<ScrollPickerManager>("ScrollPickerManager");
		EngineHost.RunFrame();
		// The second manager is destroyed within a frame, and the first stays as instance.
		Assert.True(second == null);
		Assert.Same(manager, ScrollPickerManager.instance);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void AddBoardAddsAnUntaggedBoardOnce()
	{
		Build();
		UIBoardPicker picker = manager.uiBoardPicker;
		BloxelBoard board = Board();
		picker.AddBoard(board);
		picker.AddBoard(board);
		picker.AddBoard(Board("PixelTutz"));
		picker.AddBoard(Board("PPHide"));
		// Adding the same board twice, or any board tagged PixelTutz or PPHide, leaves the list
		// unchanged.
		Assert.Equal(new BloxelProject[] { board }, picker.projectData);
	}

	[Fact]
	public void ClickingARecycledCellRaisesItsItemOnce()
	{
		BloxelBoard board = Board();
		board.Save(false, true);
		Build();
		List<BloxelProject> projects = new List<BloxelProject>();
		List<PaletteColor> colors = new List<PaletteColor>();
		manager.uiBoardPicker.OnProjectSelect += projects.Add;
		manager.uiColorPicker.OnColorSelect += e => colors.Add(e.paletteColor);
		UIProjectScrollElement boardCell = Cells<UIProjectScrollElement>(manager.uiBoardPicker)[0];
		UIColorScrollElement colorCell = Cells<UIColorScrollElement>(manager.uiColorPicker)[2];

		// Init is run again on already-filled pickers.
		manager.uiBoardPicker.Init();
		manager.uiColorPicker.Init();
		EngineHost.RunFrame();
		Assert.Same(boardCell, Cells<UIProjectScrollElement>(manager.uiBoardPicker)[0]);
		// Re-initialising reuses the same cell objects instead of creating new ones.
		Assert.Same(colorCell, Cells<UIColorScrollElement>(manager.uiColorPicker)[2]);
		UiScene.Click(boardCell.uiInteractable);
		UiScene.Click(colorCell.uiInteractable);
		Assert.Equal(new[] { board.ID() }, projects.Select(p => p.ID()));
		// Each click raises its picker's event exactly once, with that cell's item.
		Assert.Equal(new[] { (PaletteColor)2 }, colors);
		Assert.Same(boardCell.uiProjectCover.texture, boardCell.uiProjectCover.uiRawImage.texture);
	}

	[Fact]
	public void PressedColorCellShrinksAndGrowsBack()
	{
		Build();
		UIColorScrollElement cell = Cells<UIColorScrollElement>(manager.uiColorPicker)[0];
		cell.uiInteractable.OnPointerDown(new PointerEventData());
		EngineHost.RunFrames(15);
		// After 15 frames held down, the cell has shrunk to 0.9.
		Assert.Equal(0.9f, cell.transform.localScale.x, 4);
		cell.uiInteractable.OnPointerUp(new PointerEventData());
		EngineHost.RunFrames(15);
		// After release, 15 frames bring the cell back to full scale.
		Assert.Equal(1f, cell.transform.localScale.x, 4);
	}

	[Fact]
	public void ScrollToPaletteColorScrollsToItsCell()
	{
		Build();
		manager.uiColorPicker.ScrollToPaletteColor((PaletteColor)4);
		// The scroll position reached is index 4 times 148 units.
		Assert.Equal(4 * 148f, manager.uiColorPicker.enhancedScroller.ScrollPosition);
	}

	[Fact]
	public void TemplatePickerListsEachTemplateAsItsOwnBoardAndPausesCaptureWhileShown()
	{
		Build();
		templatePicker.gameObject.SetActive(true);
		templatePicker.Init();
		EngineHost.RunFrame();
		// Showing the template picker turns off capture processing.
		Assert.False(CaptureController.Instance.shouldProcess);
		// Blank, Frame (the outer ring white) and Stripes (rows in the seven hues), in file name order.
		List<BloxelBoard> boards = Cells<UIProjectScrollElement>(templatePicker).Select(c => (BloxelBoard)c.bloxelProject).ToList();
		// A 13 by 13 board has 169 blocks; the frame's outer ring has 169 − 11 × 11 = 48.
		Assert.Equal(new[] { 0, 48, 169 }, boards.Select(b => b.blockColors.Cast<BlockColor>().Count(c => c != BlockColor.Blank)));
		// Column 12 is the board's outer edge, so it lies in the white ring.
		Assert.Equal(BlockColor.White, boards[1].blockColors[12, 5]);
		Assert.Equal(BlockColor.Green, boards[2].blockColors[0, 3]);

		templatePicker.gameObject.SetActive(false);
		// Hiding the picker turns capture processing back on.
		Assert.True(CaptureController.Instance.shouldProcess);
	}

	[Fact]
	public void ColorBlockShowsItsColourAndLabelAndRaisesOnPress()
	{
		GameObject go = new GameObject("UIColorBlock");
		// Inactive while the image, logo and label are wired, so the block wakes with them in
		// place.
		go.SetActive(false);
		UIColorBlock block = go.AddComponent<UIColorBlock>();
		block.image = UiScene.Child<Image>(go, "Image");
		block.logo = UiScene.Child<Image>(go, "Logo");
		block.text = UiScene.Child<Text>(go, "Label");
		go.SetActive(true);
		List<UIColorBlock> pressed = new List<UIColorBlock>();
		block.OnPress += pressed.Add;
		EngineHost.RunFrame();

		block.Init(PaletteColor.Orange_249_137_58);
		// The label holds the colour's RGB values, separated by commas.
		Assert.Equal("249,137,58", block.text.text);
		Assert.Equal((Color32)ColorVisualizer.blockColorArrayRGB[1], (Color32)block.image.color);
		Assert.False(block.logo.enabled);
		UiScene.Click(block);
		// A click raises OnPress once, passing the block itself.
		Assert.Equal(new[] { block }, pressed);
	}
}
