/*
 * Drives popup and menu components through the engine host frame by frame. It checks their fade
 * and scale tweens, the order of their OnInit and OnDismiss events, and whether they end up
 * destroyed or kept. Components sit on bare GameObjects built with the UiScene helpers, and their
 * fields are wired by hand or, for private ones, by reflection in Set. The constructor resets the
 * low-end device flag and adds a SoundManager with a popup clip. Several scenes are built inactive
 * and switched on only once their fields are set, and EngineHost.Errors is checked to be empty
 * after a run.
 */
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

// Scene building shared by the ui tests (popups and pickers).
static class UiScene
{
	// Prefabs sit under an inactive holder, out of the running scene; their copies are active.
	public static GameObject Prefab(string name)
	{
		// Each call makes a new holder, so every prefab gets its own inactive parent.
		GameObject holder = new GameObject("Prefabs");
		holder.SetActive(false);
		GameObject go = new GameObject(name);
		// With worldPositionStays false the child keeps an identity local transform, so
		// scale-based assertions start from the defaults.
		go.transform.SetParent(holder.transform, false);
		return go;
	}

	/// <summary>
	/// Adds a named child under parent and returns the new T on it; the child is active only when
	/// the parent is active in the hierarchy.
	/// </summary>
	public static T Child<T>(GameObject parent, string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		return go.AddComponent<T>();
	}

	/// <summary>
	/// Calls the handler directly with a default event, so no event system or raycast takes part in
	/// the click.
	/// </summary>
	public static void Click(IPointerClickHandler target)
	{
		target.OnPointerClick(new PointerEventData());
	}
}

/// <summary>
/// Tests in the same xUnit collection run one at a time, so the shared engine state is never
/// touched by two tests at once.
/// </summary>
[Collection("Engine")]
public class PopupTests : EngineTest
{
	/// <summary>
	/// Records callbacks as strings in the order they fire; xUnit builds a new instance per test,
	/// so each test starts with an empty list.
	/// </summary>
	readonly List<string> events = new List<string>();

	public PopupTests()
	{
		// Each test starts on the normal device path; the backdrop theory sets the flag itself.
		DeviceManager.isPoopDevice = false;
		// The first test expects exactly this clip in SoundManager.instance.played once the
		// fade-in ends.
		new GameObject("SoundManager").AddComponent<SoundManager>().menuPopup = new AudioClip();
	}

	// The board activation popup prefab: a backdrop with an index panel (background, dismiss button, title).
	static GameObject BoardActivationPrefab()
	{
		GameObject root = UiScene.Prefab("UIPopupBoardActivation");
		root.AddComponent<RawImage>();
		root.AddComponent<UIPopupMenu>();
		UIMenuPanel panel = UiScene.Child<UIMenuPanel>(root, "IndexPanel");
		// Marks this panel as the index panel that the scene tests read from the opened popup's
		// first child.
		panel.isIndex = true;
		panel.bgTransform = UiScene.Child<Image>(panel.gameObject, "Background").transform;
		panel.uiButtonDismiss = UiScene.Child<UIButton>(panel.gameObject, "DismissButton");
		panel.uiMenuTitle = UiScene.Child<UIMenuTitle>(panel.gameObject, "Title");
		panel.uiMenuTitle.uiTextPrimary = UiScene.Child<TextMeshProUGUI>(panel.uiMenuTitle.gameObject, "Primary");
		// The scene test expects the background at scale 0 when the popup's OnInit fires, so the
		// panel starts collapsed.
		panel.ResetUI();
		return root;
	}

	// UISceneController's scene: its button opens the registered prefab on the overlay canvas.
	UIPopupMenu OpenFromScene()
	{
		// The canvas must exist before the click, because the opened popup is looked for as its
		// first child.
		UIOverlayCanvas canvas = new GameObject("UIOverlayCanvas").AddComponent<UIOverlayCanvas>();
		// Registered under the resource path that the scene's button is expected to open.
		EngineHost.RegisterResource("Prefabs/UIPopupBoardActivation", BoardActivationPrefab());
		GameObject go = new GameObject("UIScene");
		// Kept inactive until uiButton is set, so the controller's startup code sees the button.
		go.SetActive(false);
		UISceneController scene = go.AddComponent<UISceneController>();
		scene.uiButton = UiScene.Child<Button>(go, "Button");
		go.SetActive(true);
		// One frame runs the controller's startup before the button is invoked.
		EngineHost.RunFrame();
		scene.uiButton.onClick.Invoke();
		// Takes child 0, so the canvas must have no other children when the popup is added.
		return canvas.transform.GetChild(0).GetComponent<UIPopupMenu>();
	}

	UIPopupMenu Backdrop()
	{
		GameObject go = new GameObject("Popup");
		go.AddComponent<RawImage>();
		UIPopupMenu popup = go.AddComponent<UIPopupMenu>();
		// Captures isAnimating at the moment OnInit fires; the expected "init True" means OnInit
		// is raised before the flag clears.
		popup.OnInit += () => events.Add("init " + popup.isAnimating);
		// Unity's overloaded != is used here, so "alive True" shows that OnDismiss fires before
		// the object is destroyed.
		popup.OnDismiss += () => events.Add("dismiss, alive " + (popup != null));
		return popup;
	}

	[Fact]
	public void PopupFadesInRaisesOnInitAfterTheTweenAndIsDestroyedAfterOnDismiss()
	{
		UIPopupMenu popup = Backdrop();
		// Six frames is mid-fade: still animating, with no OnInit and no sound yet.
		EngineHost.RunFrames(6);
		Assert.True(popup.isAnimating);
		Assert.Empty(events);
		Assert.Empty(SoundManager.instance.played);

		// RunUntil's result is asserted true, so OnInit must arrive within ten more frames.
		Assert.True(EngineHost.RunUntil(() => events.Count > 0, 10));
		Assert.Equal(new[] { "init True" }, events);
		Assert.False(popup.isAnimating);
		Assert.Equal(new[] { SoundManager.instance.menuPopup }, SoundManager.instance.played);
		// With no blur camera the overlay settles on black at 0.7 alpha.
		Assert.Equal(new Color(0, 0, 0, 0.7f), popup.overlay.color);

		popup.Dismiss();
		Assert.True(popup.isAnimating);
		// After Dismiss the overlay is still animating, and the object must be gone within 30
		// frames, as tested through Unity's null.
		Assert.True(EngineHost.RunUntil(() => popup == null, 30));
		Assert.Equal(new[] { "init True", "dismiss, alive True" }, events);
		Assert.Equal(0f, popup.overlay.color.a);
		Assert.Empty(EngineHost.Errors);
	}

	/// <summary>
	/// Cases: with no camera the overlay is a plain 0.7 tint; either blur camera gives its
	/// blurTexture at full alpha; a low-end device ignores the camera and falls back to 0.7.
	/// </summary>
	[Theory]
	[InlineData("none", false, 0.7f)]
	[InlineData("BloxelCamera", false, 1f)]
	[InlineData("InfinityWallCamera", false, 1f)]
	[InlineData("BloxelCamera", true, 0.7f)]
	public void BackdropBlursThroughACameraUnlessTheDeviceIsLowEnd(string camera, bool lowEnd, float alpha)
	{
		RenderTexture view = new RenderTexture(4, 4, 0, RenderTextureFormat.ARGB32);
		// Each camera holds the render texture the popup is expected to show as its overlay
		// texture.
		if (camera == "BloxelCamera") new GameObject(camera).AddComponent<BloxelCamera>().blurTexture = view;
		if (camera == "InfinityWallCamera") new GameObject(camera).AddComponent<InfinityWallCamera>().blurTexture = view;
		DeviceManager.isPoopDevice = lowEnd;
		UIPopupMenu popup = Backdrop();
		// Fourteen frames is expected to finish the fade in every case.
		EngineHost.RunFrames(14);
		Assert.Equal(alpha, popup.overlay.color.a);
		// The camera texture is expected only when alpha is 1, so the blur and the opaque overlay
		// go together.
		Assert.Same(alpha == 1f ? view : null, popup.overlay.texture);

		popup.Dismiss();
		EngineHost.RunFrames(14);
		Assert.Equal(0f, popup.overlay.color.a);
		Assert.True(popup == null);
	}

	[Fact]
	public void SceneButtonOpensThePopupWhoseIndexPanelAnimatesInAfterOnInit()
	{
		UIPopupMenu popup = OpenFromScene();
		UIMenuPanel panel = popup.transform.GetChild(0).GetComponent<UIMenuPanel>();
		Assert.Equal("UIOverlayCanvas", popup.transform.parent.name);
		// Subscribed after the popup is opened but before any frame runs, so the OnInit raised at
		// the end of the fade is still caught.
		popup.OnInit += () => events.Add("popup init, background " + panel.bgTransform.localScale.x);
		panel.OnInit += () => events.Add("panel init, button " + panel.uiButtonDismiss.transform.localScale.x + ", title " + panel.uiMenuTitle.transform.localScale.x);

		// The background reaches full scale while the dismiss button is still near 0, so the
		// panel's parts grow one after another.
		Assert.True(EngineHost.RunUntil(() => panel.bgTransform.localScale.x == 1, 60));
		Assert.True(panel.uiButtonDismiss.transform.localScale.x < 0.01f);
		Assert.True(EngineHost.RunUntil(() => events.Count == 2, 60));
		// At popup OnInit the background is 0; at panel OnInit the button is full size and the
		// title is still 0, so the title animates last.
		Assert.Equal(new[] { "popup init, background 0", "panel init, button 1, title 0" }, events);
		// The title has finished once its primary text reaches full alpha and its scale is 1.
		Assert.True(EngineHost.RunUntil(() => panel.uiMenuTitle.uiTextPrimary.color.a == 1, 60));
		Assert.Equal(1f, panel.uiMenuTitle.transform.localScale.x);
		Assert.Empty(EngineHost.Errors);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void DismissButtonShrinksThePanelAndDismissesUnlessOverridden(bool overridden)
	{
		UIPopupMenu popup = OpenFromScene();
		UIMenuPanel panel = popup.transform.GetChild(0).GetComponent<UIMenuPanel>();
		popup.OnDismiss += () => events.Add("dismiss");
		// 120 frames lets the open animations finish before the click.
		EngineHost.RunFrames(120);
		// With the override the click is expected to leave the panel at full scale, raise no
		// OnDismiss and keep the popup.
		if (overridden) panel.OverrideDismiss();

		UiScene.Click(panel.uiButtonDismiss);
		EngineHost.RunFrames(60);
		// Without the override the panel shrinks to 0 and the popup is dismissed and destroyed
		// within 60 frames.
		Assert.Equal(overridden ? 1f : 0f, panel.transform.localScale.x);
		Assert.Equal(overridden ? new string[0] : new[] { "dismiss" }, events);
		Assert.Equal(overridden, popup != null);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void BackDoorShowsItsMessage()
	{
		GameObject go = new GameObject("UIPopupBackDoor");
		go.AddComponent<RawImage>();
		UIPopupBackDoor popup = go.AddComponent<UIPopupBackDoor>();
		popup.uiTextMessage = UiScene.Child<TextMeshProUGUI>(go, "Message");
		// No frame runs between Init and the assertion, so Init must set the text straight away.
		popup.Init("Back door open");
		Assert.Equal("Back door open", popup.uiTextMessage.text);
	}

	UIPopupSyncGuest SyncGuest(BloxelBoard avatar)
	{
		// The popup shows this user's name and avatar; syncWithGuest starts false so the effect of
		// the Yes button can be seen.
		CurrentUser.instance = new CurrentUser { account = new UserAccount { userName = "Sam", avatar = avatar } };
		CurrentUser.syncWithGuest = false;
		GameObject go = new GameObject("UIPopupSyncGuest");
		// Kept inactive until every field is wired, then one frame runs its startup.
		go.SetActive(false);
		go.AddComponent<RawImage>();
		UIPopupSyncGuest popup = go.AddComponent<UIPopupSyncGuest>();
		popup.uiImageUserIcon = UiScene.Child<Image>(go, "UserIcon");
		popup.userAvatar = UiScene.Child<UIProjectCover>(go, "UserAvatar");
		// The cover's RawImage is wired by hand; the avatar test expects the generated texture to
		// be placed on it.
		popup.userAvatar.uiRawImage = popup.userAvatar.gameObject.AddComponent<RawImage>();
		popup.uiTextUserName = UiScene.Child<TextMeshProUGUI>(go, "UserName");
		popup.uiTextDynamicCount = UiScene.Child<TextMeshProUGUI>(go, "Count");
		popup.uiButtonYes = UiScene.Child<UIButton>(go, "YesButton");
		go.SetActive(true);
		EngineHost.RunFrame();
		return popup;
	}

	[Fact]
	public void SyncGuestShowsTheUserAndUnsyncedCountAndYesSetsTheFlagAndDismisses()
	{
		HomeController home = new GameObject("Home").AddComponent<HomeController>();
		// Two saved boards make the count of 2 that the popup text is expected to show.
		new BloxelBoard(true).Save(false, true);
		new BloxelBoard(true).Save(false, true);
		UIPopupSyncGuest popup = SyncGuest(null);
		popup.OnDismiss += () => events.Add("dismiss");
		// Opening the popup is expected to set the HomeController's scale to zero.
		Assert.Equal(Vector3.zero, home.transform.localScale);
		Assert.Equal("Sam", popup.uiTextUserName.text);
		Assert.Equal("There are 2 Unsynced Assets", popup.uiTextDynamicCount.text);

		// Yes sets the flag at once; dismissal and destruction follow over later frames.
		UiScene.Click(popup.uiButtonYes);
		Assert.True(CurrentUser.syncWithGuest);
		Assert.True(EngineHost.RunUntil(() => popup == null, 30));
		Assert.Equal(new[] { "dismiss" }, events);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void SyncGuestShowsTheAvatarCoverOrElseThePlainIcon(bool hasAvatar)
	{
		BloxelBoard avatar = null;
		if (hasAvatar)
		{
			avatar = new BloxelBoard(true);
			// A single coloured block at (1, 0) lets one pixel check find it.
			avatar.blockColors[1, 0] = BlockColor.Red;
		}
		UIPopupSyncGuest popup = SyncGuest(avatar);
		// Exactly one of the avatar cover and the plain icon is shown, picked by a scale of 1 or
		// 0.
		Assert.Equal(hasAvatar ? 1f : 0f, popup.userAvatar.transform.localScale.x);
		Assert.Equal(hasAvatar ? 0f : 1f, popup.uiImageUserIcon.transform.localScale.x);
		if (hasAvatar)
		{
			// 13 blocks of 4 pixels with 2-pixel gutters; block (1, 0) starts at x = 6.
			Texture2D cover = popup.userAvatar.texture;
			// 76 = 13 blocks × 4 pixels + 12 gutters × 2 pixels.
			Assert.Equal(76, cover.width);
			Assert.Equal((Color32)ColorVisualizer.blockColorArrayRGB[0], (Color32)cover.GetPixel(6, 0));
			// x = 4 falls in the gutter before block 1, which is expected to show the base board
			// colour.
			Assert.Equal((Color32)BloxelBoard.baseUIBoardColor, (Color32)cover.GetPixel(4, 0));
			Assert.Same(cover, popup.userAvatar.uiRawImage.texture);
		}
	}

	[Fact]
	public void SyncGuestUnhooksYesOnDestroy()
	{
		UIPopupSyncGuest popup = SyncGuest(null);
		UIButton yes = popup.uiButtonYes;
		// Destroy is deferred to the frame, so OnDestroy runs before the click below.
		UnityEngine.Object.Destroy(popup.gameObject);
		EngineHost.RunFrame();
		UiScene.Click(yes);
		// The flag stays false, so the Yes button no longer calls into the destroyed popup.
		Assert.False(CurrentUser.syncWithGuest);
	}

	[Fact]
	public void SizzleRealJoinsTheNavMenuStartsTheVideoAfterASecondAndRoutesBackToItsController()
	{
		// Init is expected to reparent the menu under the nav menu, so the nav menu must exist
		// first.
		UIOverlayNavMenu navMenu = new GameObject("UIOverlayNavMenu").AddComponent<UIOverlayNavMenu>();
		UIMenuByeByeBloxels controller = new GameObject("UIMenuByeByeBloxels").AddComponent<UIMenuByeByeBloxels>();
		GameObject prefab = UiScene.Prefab("SizzleRealVideoPlayer");
		SizzleRealVideoPlayer player = prefab.AddComponent<SizzleRealVideoPlayer>();
		player.videoPlayer = prefab.AddComponent<VideoPlayer>();

		GameObject go = new GameObject("UIMenuSizzleReal");
		go.SetActive(false);
		UIMenuSizzleReal sizzle = go.AddComponent<UIMenuSizzleReal>();
		Transform container = UiScene.Child<RectTransform>(go, "Container");
		UIButton back = UiScene.Child<UIButton>(go, "Back");
		UIButton dismiss = UiScene.Child<UIButton>(go, "Dismiss");
		// These are private fields, so Set writes them by reflection.
		Set(sizzle, "_container", container);
		Set(sizzle, "backButton", back);
		Set(sizzle, "dismissButton", dismiss);
		Set(sizzle, "_sizzleRealVideoPrefab", player);
		go.SetActive(true);
		controller.uiMenuSizzleReal = sizzle;

		sizzle.Init(controller, "file:///sizzle.mp4");
		Assert.Same(navMenu.transform, sizzle.transform.parent);
		// After 55 frames nothing has been spawned; the video copy is expected only once Time.time
		// reaches one second.
		EngineHost.RunFrames(55);
		Assert.Equal(0, container.childCount);
		Assert.True(EngineHost.RunUntil(() => container.childCount == 1, 10));
		Assert.True(Time.time >= 1f);
		VideoPlayer video = container.GetChild(0).GetComponent<SizzleRealVideoPlayer>().videoPlayer;
		Assert.Equal("file:///sizzle.mp4", video.url);
		Assert.True(video.isPlaying);
		// The playing VideoPlayer belongs to a new copy in the container, not to the prefab.
		Assert.NotSame(player.videoPlayer, video);

		// Back is expected to reach the controller, which destroys the menu by the next frame.
		UiScene.Click(back);
		EngineHost.RunFrame();
		Assert.True(sizzle == null);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void SizzleRealUnhooksItsButtonsOnDisable()
	{
		new GameObject("UIOverlayNavMenu").AddComponent<UIOverlayNavMenu>();
		UIMenuByeByeBloxels controller = new GameObject("UIMenuByeByeBloxels").AddComponent<UIMenuByeByeBloxels>();
		GameObject go = new GameObject("UIMenuSizzleReal");
		go.SetActive(false);
		UIMenuSizzleReal sizzle = go.AddComponent<UIMenuSizzleReal>();
		UIButton dismiss = UiScene.Child<UIButton>(go, "Dismiss");
		Set(sizzle, "backButton", UiScene.Child<UIButton>(go, "Back"));
		Set(sizzle, "dismissButton", dismiss);
		go.SetActive(true);
		controller.uiMenuSizzleReal = sizzle;
		sizzle.Init(controller, "file:///sizzle.mp4");

		// Disabling the menu must remove its button listeners, so the dismiss click that follows
		// leaves it alive.
		go.SetActive(false);
		UiScene.Click(dismiss);
		EngineHost.RunFrame();
		Assert.False(sizzle == null);
	}

	static void Set(object target, string field, object value)
	{
		// GetField returns null for an unknown name, so a misspelt field fails here with a
		// NullReferenceException.
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
	}
}
