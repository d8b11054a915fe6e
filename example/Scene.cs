using System.IO;
using System.Runtime.CompilerServices;

/// <summary>
/// What the scenes share: the game's Assets folder, found from this source file's place in the
/// repository, so the scenes find it whatever the current folder and wherever the build output goes.
/// </summary>
static class Scene
{
	public static readonly string AssetsPath = Assets();

	static string Assets([CallerFilePath] string here = "")
	{
		return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", "001_DiscoCapture", "Assets"));
	}
}
