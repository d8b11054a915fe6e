using System;

/// <summary>
/// Plays the engine's part: each subcommand builds one scene in code and runs its frames.
/// </summary>
public static class Program
{
	const string Usage = @"usage: dotnet run --project example -- <scene> [args]
scenes:
";

	public static int Main(string[] args)
	{
		string scene = args.Length > 0 ? args[0] : "";
		string[] rest = args.Length > 0 ? args[1..] : args;
		switch (scene)
		{
			// scenes: add `case "name": return NameScene.Run(rest);` lines here
			default:
				Console.WriteLine(Usage);
				return scene == "" ? 0 : 1;
		}
	}
}
