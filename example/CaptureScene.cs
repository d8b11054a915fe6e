/*
 * Feeds the given photos to the engine's camera in turn and prints the board the capture
 * controller finds. Run takes an optional leading --edge flag to pick edge or grid detection,
 * gives the engine a fresh temporary persistent folder, builds the capture object and steps frames
 * until a ProcessComplete event or a frame cap. Describe then turns the static corner lists and
 * the controller's 13 by 13 block result into text.
 */
using System;
using System.IO;
using System.Text;
using DiscoCapture;
using UnityEngine;

/// <summary>
/// Live capture: the camera serves the given photos in turn; the capture controller finds the board
/// and classifies its 13x13 blocks.
/// </summary>
public static class CaptureScene
{
	const string Letters = "ROYGBPKW.";

	public static int Run(string[] args)
	{
		// The flag counts only as the first argument; anywhere else it would be read as an image
		// path.
		bool edge = args.Length > 0 && args[0] == "--edge";
		string[] images = edge ? args[1..] : args;
		if (images.Length == 0) {
			Console.WriteLine("usage: capture [--edge] <image>...");
			return 1;
		}
		for (int i = 0; i < images.Length; i++)
			images[i] = Path.GetFullPath(images[i]);

		string temp = Path.Combine(Path.GetTempPath(), "capture-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(temp);
		EngineHost.Reset();
		EngineHost.SetPaths(temp, Scene.AssetsPath);
		EngineHost.SetCameraImages(images);
		ProcessorEnvironment.DetectionType = edge ? ProcessorEnvironment.Type.Edge : ProcessorEnvironment.Type.Grid;

		CaptureController controller = Build();
		bool complete = false;
		controller.OnCaptureEvent += e => complete |= e == CaptureEvent.ProcessComplete;
		// The frame cap grows with the photo count: with two photos and a buffer length of 5 it is
		// 10 + 3 × 2 × 5 = 40 frames.
		EngineHost.RunUntil(() => complete, 10 + 3 * images.Length * CaptureController.FrameBufferLength);
		// The folder is removed before the result is checked, so it goes both when a board was
		// found and when none was.
		Directory.Delete(temp, true);

		if (!complete) {
			Console.WriteLine("No board found.");
			return 2;
		}
		Console.WriteLine(Describe(controller));
		return 0;
	}

	/// <summary>
	/// The capture scene as the engine loads it: one object with the camera and the controller.
	/// </summary>
	public static CaptureController Build()
	{
		GameObject go = new GameObject("Capture");
		// The object stays inactive while both components are added, so the controller's awake
		// logic runs only once the camera component already exists.
		go.SetActive(false);
		go.AddComponent<DeviceCameraController>();
		CaptureController controller = go.AddComponent<CaptureController>();
		go.SetActive(true);
		return controller;
	}

	public static string Describe(CaptureController controller)
	{
		StringBuilder sb = new StringBuilder();
		sb.Append("Board corners:");
		foreach (OpenCVForUnity.Point p in ProcessorEnvironment.BoardCorners)
			sb.AppendFormat(" ({0:0},{1:0})", p.x, p.y);
		sb.Append("\nGrid corners: ");
		foreach (OpenCVForUnity.Point p in ProcessorEnvironment.GridCorners)
			sb.AppendFormat(" ({0:0},{1:0})", p.x, p.y);
		sb.AppendFormat("\nColour temperature: {0} K\n", controller.lastCCT);
		// Rows are printed from 12 down to 0, so row 12 comes out first; each block's enum value
		// is the index into Letters.
		for (int row = 12; row >= 0; row--) {
			for (int col = 0; col < 13; col++)
				sb.Append(Letters[(int)controller.capturedBlocks[col, row]]);
			sb.Append('\n');
		}
		return sb.ToString();
	}
}
