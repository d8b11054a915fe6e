/*
 * Entry point for the example. The first argument picks a scene, and the remaining arguments go
 * unchanged to that scene's method, whose return value becomes the process exit code. With no
 * arguments the usage text prints and the exit code is 0. An unknown scene name prints the usage
 * text too, but exits with 1.
 */
using System;

/// <summary>
/// Plays the engine's part: each subcommand builds one scene in code and runs its frames.
/// </summary>
public static class Program
{
	/// <summary>
	/// Printed verbatim for a missing or unknown scene. Each entry gives a scene's arguments and,
	/// for the interactive scenes, the commands they read from standard input. Keep it in step with
	/// the switch in Main.
	/// </summary>
	const string Usage = @"usage: dotnet run --project example -- <scene> [args]
scenes:
  pickers <persistent folder>   the pickers of saved projects, colours and capture templates;
                                then stdin: click <board|animation|color|template> <index>,
                                templates, hide, scrollto <palette colour>, quit
  popup                         a button opens the board activation popup; then its dismiss button
  backdoor <message>            the back door popup with a message
  syncguest [--avatar]          the guest sync popup (with an avatar cover), then Yes
  sizzle <url>                  the sizzle reel menu: the video starts, then back
  icons <persistent folder>     the icon editor; then stdin: colour c r, click c r, drag c r c r,
                                up, down, left, right, undo, clear, name [text], save, load name, quit
  background [c,r=Colour ...]   a level background from the pool, tiles drawn, set, erased, returned
  burst <count> <lifetime>      the invincibility burst: begin, end (hidden after lifetime), immediate end
  prefs <folder> <key> <value> <password>   secure player prefs: set, read back, wrong password, delete
  native <platform>             the native camera session calls (e.g. IPhonePlayer, OSXEditor)
  http                          the HTTP scene's request, through a local listener
  visualizer <board photo>      capture the photo, then R reclassifies and redraws the colour view
  debugwindow <image>           the processor debug window and the debug managers
  palette <atlas size> <overflow size>   the colour replacement test's textures
  projects <persistent folder>  the asset manager loads the saved projects and themes; prints
                                the pools' IDs and tags, the themes, what was deleted, added, rebuilt
  brains <persistent folder>    the brain job's pool and tags
  thread                        a ThreadAction and a Job, and when each reports back
  s3 <jpeg> [serverID]          (data, against stubs/S3Utility; options --server URL, --work DIR,
                                --device NAME) fetch the capture data, upload the file as a capture
                                with metadata, sync it as a project file and remove it
  download                      download the labelled captures into Assets/S3Data
  analyze [--record]            classify the downloaded captures and compare with their labels
  label                         corner labelling; then stdin: next, prev, reset, drag i dx dy,
                                nudge i up|down|left|right, contrast+, contrast-, toggle, save,
                                delete, quit
  curves                        the colour curves of the fetched capture data
  capture [--edge] <image>...   live capture from the photos (Grid or Edge detection): prints the
                                corners, the colour temperature and the 13x13 blocks
";

	public static int Main(string[] args)
	{
		// With no arguments the scene name is empty, which falls through to the default case.
		string scene = args.Length > 0 ? args[0] : "";
		// The range copies everything after the scene name, so "backdoor hello" passes a
		// one-element array holding "hello". With no arguments, the empty args array itself is
		// passed on.
		string[] rest = args.Length > 0 ? args[1..] : args;
		// Scene names match exactly and case-sensitively, so "Popup" counts as unknown.
		switch (scene)
		{
			case "pickers": return PickersScene.Run(rest);
			case "popup": return PopupScenes.Popup(rest);
			case "backdoor": return PopupScenes.BackDoor(rest);
			case "syncguest": return PopupScenes.SyncGuest(rest);
			case "sizzle": return PopupScenes.Sizzle(rest);
			case "icons": return IconScene.Run(rest);
			case "background": return MiscScenes.Background(rest);
			case "burst": return MiscScenes.Burst(rest);
			case "prefs": return MiscScenes.Prefs(rest);
			case "native": return MiscScenes.Native(rest);
			case "http": return MiscScenes.Http(rest);
			case "visualizer": return MiscScenes.Visualizer(rest);
			case "debugwindow": return MiscScenes.DebugWindow(rest);
			case "palette": return MiscScenes.Palette(rest);
			case "projects": return ProjectsScene.Run(rest);
			case "brains": return ProjectsScene.Brains(rest);
			case "thread": return ProjectsScene.Threads(rest);
			case "s3": return CaptureDataScenes.S3(rest);
			case "download": return CaptureDataScenes.Download(rest);
			case "analyze": return CaptureDataScenes.Analyze(rest);
			case "label": return CaptureDataScenes.Label(rest);
			case "curves": return CaptureDataScenes.Curves(rest);
			case "capture": return CaptureScene.Run(rest);
			default:
				Console.WriteLine(Usage);
				// This tells a request for help (no scene, exit 0) apart from a mistyped scene
				// (exit 1).
				return scene == "" ? 0 : 1;
		}
	}
}
