/*
 * Runs four popup and menu scenes, each built from bare GameObjects. Their components' references
 * are wired by hand or, for private fields, by reflection. Each scene resets the engine through
 * Begin, opens its popup and drives it with simulated clicks or direct calls. Until then waits
 * frame by frame for the next visible effect, and each step is logged with a Time.time stamp. A
 * scene returns 1 as soon as an awaited condition fails or an engine error is recorded, and 0 once
 * its popup or menu is destroyed.
 */
using System;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;

// The popup and menu scenes (popup, backdoor, syncguest, sizzle): each prints its popup's life, with the time.
public static class PopupScenes
{
	// A prefab sits under an inactive holder, out of the running scene; its copies are active.
	public static GameObject Prefab(string name)
	{
		// Each call makes a fresh inactive holder, so the prefab is inactive in the hierarchy and
		// none of its components wake.
		GameObject holder = new GameObject("Prefabs");
		holder.SetActive(false);
		return Child<Transform>(holder, name).gameObject;
	}

	public static T Child<T>(GameObject parent, string name) where T : Component
	{
		GameObject go = new GameObject(name);
		// With false, the child keeps its local position, rotation and scale rather than its world
		// placement.
		go.transform.SetParent(parent.transform, false);
		return go.AddComponent<T>();
	}

	// The menu's [SerializeField] fields, as the engine would fill them.
	static void SetField(object target, string field, object value)
	{
		// Only non-public instance fields are looked up. A name that doesn't match makes GetField
		// return null, and the SetValue call then throws.
		target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
	}

	static void Click(IPointerClickHandler target)
	{
		// A new PointerEventData with default settings stands in for the event system's click.
		target.OnPointerClick(new PointerEventData());
	}

	static void Log(string text)
	{
		// Time.time is printed to three decimals, for example "[1.250s] click back".
		Console.WriteLine("[" + Time.time.ToString("0.000") + "s] " + text);
	}

	// Runs frames until done holds; false (and a message) if it never does within ten seconds.
	static bool Until(Func<bool> done, string what)
	{
		// 600 frames are the ten seconds of the comment above. The condition must hold and no
		// engine error may be recorded; otherwise every recorded exception is printed.
		if (EngineHost.RunUntil(done, 600) && EngineHost.Errors.Count == 0) return true;
		Log("never: " + what);
		foreach (Exception e in EngineHost.Errors) Console.WriteLine(e);
		return false;
	}

	static void Begin()
	{
		EngineHost.Reset();
		// Every scene gets a SoundManager with a named menuPopup clip; Watch reports clip names
		// from its played list.
		SoundManager sound = new GameObject("SoundManager").AddComponent<SoundManager>();
		sound.menuPopup = new AudioClip { name = "menuPopup" };
	}

	static string State(UIPopupMenu popup)
	{
		return "isAnimating=" + popup.isAnimating + " overlay=" + popup.overlay.color;
	}

	static void Watch(UIPopupMenu popup)
	{
		// Only events raised after these handlers are attached reach the log.
		popup.OnInit += () => Log("OnInit, " + State(popup) + ", sounds played: " + string.Join(",", SoundManager.instance.played.ConvertAll(c => c.name)));
		popup.OnDismiss += () => Log("OnDismiss, " + State(popup));
	}

	// The board activation popup: a backdrop with an index menu panel (background, dismiss button, title).
	static GameObject BoardActivationPrefab()
	{
		GameObject root = Prefab("UIPopupBoardActivation");
		root.AddComponent<RawImage>();
		root.AddComponent<UIPopupMenu>();
		UIMenuPanel panel = Child<UIMenuPanel>(root, "IndexPanel");
		// The panel is marked as the index panel. ResetUI runs last, once the background, dismiss
		// button and title are all attached.
		panel.isIndex = true;
		panel.bgTransform = Child<Image>(panel.gameObject, "Background").transform;
		panel.uiButtonDismiss = Child<UIButton>(panel.gameObject, "DismissButton");
		panel.uiMenuTitle = Child<UIMenuTitle>(panel.gameObject, "Title");
		panel.uiMenuTitle.uiTextPrimary = Child<TextMeshProUGUI>(panel.uiMenuTitle.gameObject, "Primary");
		panel.uiMenuTitle.uiTextPrimary.text = "Activate your board";
		panel.ResetUI();
		return root;
	}

	public static int Popup(string[] args)
	{
		Begin();
		UIOverlayCanvas canvas = new GameObject("UIOverlayCanvas").AddComponent<UIOverlayCanvas>();
		// The prefab is registered under this resource path before the scene and its button exist.
		EngineHost.RegisterResource("Prefabs/UIPopupBoardActivation", BoardActivationPrefab());
		GameObject sceneObject = new GameObject("UIScene");
		// The object stays inactive while the button is attached, so the scene controller wakes
		// already holding it.
		sceneObject.SetActive(false);
		UISceneController scene = sceneObject.AddComponent<UISceneController>();
		scene.uiButton = Child<Button>(sceneObject, "Button");
		sceneObject.SetActive(true);
		EngineHost.RunFrame();

		Log("click the scene's button");
		scene.uiButton.onClick.Invoke();
		// The opened popup is taken as the canvas's first child, and its index panel as the
		// popup's first child, matching the prefab's layout.
		UIPopupMenu popup = canvas.transform.GetChild(0).GetComponent<UIPopupMenu>();
		UIMenuPanel panel = popup.transform.GetChild(0).GetComponent<UIMenuPanel>();
		Log("opened " + popup.name + " under " + popup.transform.parent.name + ", " + State(popup));
		Watch(popup);
		panel.OnInit += () => Log("panel OnInit: background " + panel.bgTransform.localScale.x + ", dismiss button " + panel.uiButtonDismiss.transform.localScale.x + ", title \"" + panel.uiMenuTitle.uiTextPrimary.text + "\"");
		// The title counts as shown when its text alpha is exactly 1.
		if (!Until(() => panel.uiMenuTitle.uiTextPrimary.color.a == 1, "title shown")) return 1;
		Log("title shown: scale " + panel.uiMenuTitle.transform.localScale.x + ", text alpha " + panel.uiMenuTitle.uiTextPrimary.color.a);

		Log("click the dismiss button");
		Click(panel.uiButtonDismiss);
		// Dismissing must shrink the panel to an x scale of exactly 0 before the popup goes.
		if (!Until(() => panel.transform.localScale.x == 0, "panel shrunk")) return 1;
		Log("panel shrunk, " + State(popup));
		// Unity's overloaded == makes a destroyed component compare equal to null; that is how
		// this scene and the others detect destruction.
		if (!Until(() => popup == null, "popup destroyed")) return 1;
		Log("popup destroyed; canvas children: " + canvas.transform.childCount);
		return 0;
	}

	public static int BackDoor(string[] args)
	{
		// The message is the first argument. Init is called only after the object has been
		// activated.
		if (args.Length < 1) { Console.WriteLine("usage: backdoor <message>"); return 1; }
		Begin();
		GameObject go = new GameObject("UIPopupBackDoor");
		go.SetActive(false);
		go.AddComponent<RawImage>();
		UIPopupBackDoor popup = go.AddComponent<UIPopupBackDoor>();
		popup.uiTextMessage = Child<TextMeshProUGUI>(go, "Message");
		go.SetActive(true);
		popup.Init(args[0]);
		Log("opened, message \"" + popup.uiTextMessage.text + "\", " + State(popup));
		Watch(popup);
		EngineHost.RunFrame();
		// One frame runs, then the wait lasts until the opening animation stops, before the popup
		// is dismissed.
		if (!Until(() => !popup.isAnimating, "popup shown")) return 1;

		Log("dismiss");
		popup.Dismiss();
		if (!Until(() => popup == null, "popup destroyed")) return 1;
		Log("popup destroyed");
		return 0;
	}

	public static int SyncGuest(string[] args)
	{
		// --avatar is found anywhere among the arguments.
		bool withAvatar = Array.IndexOf(args, "--avatar") >= 0;
		Begin();
		// A new folder under the temp path, named with a 32-digit GUID, serves as both the
		// persistent path and the assets path.
		string folder = Path.Combine(Path.GetTempPath(), "syncguest-" + Guid.NewGuid().ToString("N"));
		EngineHost.SetPaths(folder, folder);
		// The guest's creations on this device: three boards.
		for (int i = 0; i < 3; i++) new BloxelBoard(true).Save(false, true);
		BloxelBoard avatar = withAvatar ? new BloxelBoard(true) : null;
		// When an avatar is asked for, it gets blue blocks from (0,0) to (12,12) along its
		// diagonal.
		for (int i = 0; withAvatar && i < 13; i++) avatar.blockColors[i, i] = BlockColor.Blue;
		CurrentUser.instance = new CurrentUser { active = true, account = new UserAccount { userName = "Sam", avatar = avatar } };
		// The flag starts false, so the log after Yes shows what the click set.
		CurrentUser.syncWithGuest = false;
		HomeController home = new GameObject("HomeController").AddComponent<HomeController>();

		GameObject go = new GameObject("UIPopupSyncGuest");
		go.SetActive(false);
		go.AddComponent<RawImage>();
		UIPopupSyncGuest popup = go.AddComponent<UIPopupSyncGuest>();
		popup.uiImageUserIcon = Child<Image>(go, "UserIcon");
		popup.userAvatar = Child<UIProjectCover>(go, "UserAvatar");
		popup.userAvatar.uiRawImage = popup.userAvatar.gameObject.AddComponent<RawImage>();
		popup.uiTextUserName = Child<TextMeshProUGUI>(go, "UserName");
		popup.uiTextDynamicCount = Child<TextMeshProUGUI>(go, "Count");
		popup.uiButtonYes = Child<UIButton>(go, "YesButton");
		// Every widget reference is set before activation, so the popup wakes with all of them in
		// place.
		go.SetActive(true);
		Watch(popup);
		EngineHost.RunFrame();

		Log("opened; home screen scale " + home.transform.localScale.x + ", " + State(popup));
		Log(popup.userAvatar.transform.localScale.x > 0
			? "avatar cover shown (" + popup.userAvatar.texture.width + "x" + popup.userAvatar.texture.height + " texture), user icon hidden"
			: "avatar cover hidden, user icon shown (scale " + popup.uiImageUserIcon.transform.localScale.x + ")");
		Log("name \"" + popup.uiTextUserName.text + "\", count \"" + popup.uiTextDynamicCount.text + "\"");

		Log("click Yes");
		Click(popup.uiButtonYes);
		Log("CurrentUser.syncWithGuest=" + CurrentUser.syncWithGuest + ", " + State(popup));
		bool destroyed = Until(() => popup == null, "popup destroyed");
		// The temp folder is deleted whether or not the popup was destroyed, before the result is
		// returned.
		Directory.Delete(folder, true);
		if (!destroyed) return 1;
		Log("popup destroyed");
		return 0;
	}

	public static int Sizzle(string[] args)
	{
		if (args.Length < 1) { Console.WriteLine("usage: sizzle <url>"); return 1; }
		Begin();
		// The nav menu's child count is printed at the end, once the sizzle menu is gone.
		UIOverlayNavMenu navMenu = new GameObject("UIOverlayNavMenu").AddComponent<UIOverlayNavMenu>();
		UIMenuByeByeBloxels controller = new GameObject("UIMenuByeByeBloxels").AddComponent<UIMenuByeByeBloxels>();

		// The video player prefab sits under an inactive holder, apart from the running scene.
		SizzleRealVideoPlayer videoPlayer = Prefab("SizzleRealVideoPlayer").AddComponent<SizzleRealVideoPlayer>();
		videoPlayer.videoPlayer = videoPlayer.gameObject.AddComponent<VideoPlayer>();

		GameObject go = new GameObject("UIMenuSizzleReal");
		go.SetActive(false);
		UIMenuSizzleReal sizzle = go.AddComponent<UIMenuSizzleReal>();
		Transform container = Child<RectTransform>(go, "Container");
		UIButton back = Child<UIButton>(go, "BackButton");
		// These are the menu's private serialized fields, filled by reflection before activation.
		SetField(sizzle, "_container", container);
		SetField(sizzle, "backButton", back);
		SetField(sizzle, "dismissButton", Child<UIButton>(go, "DismissButton"));
		SetField(sizzle, "_sizzleRealVideoPrefab", videoPlayer);
		go.SetActive(true);
		controller.uiMenuSizzleReal = sizzle;

		sizzle.Init(controller, args[0]);
		Log("Init: under " + sizzle.transform.parent.name + ", scale " + sizzle.transform.localScale.x);
		// The container's first child marks the video as started; that child's VideoPlayer url and
		// playing state are logged next.
		if (!Until(() => container.childCount > 0, "video started")) return 1;
		VideoPlayer player = container.GetChild(0).GetComponent<SizzleRealVideoPlayer>().videoPlayer;
		Log("video player created under " + container.name + ": url " + player.url + ", playing " + player.isPlaying);

		Log("click back");
		Click(back);
		if (!Until(() => sizzle == null, "menu destroyed")) return 1;
		Log("sizzle reel destroyed; nav menu children: " + navMenu.transform.childCount);
		return 0;
	}
}
