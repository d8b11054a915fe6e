/*
 * Saves and loads each kind of project through the test's folder and the batch jobs that scan it.
 * The tests check round trips, how each job repairs or deletes bad folders, theme template
 * selection, the hand-off of ThreadAction from worker to main thread, and AssetManager filling its
 * pools. Project JSON is built as strings: Board writes a 13 by 13 grid of one colour number with
 * optional tags and id, Write places a file under folder/kind/name, and Make builds a sample of
 * each kind. Load runs the matching job and views its pool as BloxelProject values keyed by ID, so
 * the theory compares every kind the same way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class ProjectsTests : EngineTest
{
	/// <summary>
	/// Example: Board(2) gives thirteen rows of thirteen 2s, an empty tags array and no id key.
	/// </summary>
	static string Board(int colour, string tags = "", string id = null)
	{
		string row = "[" + string.Join(",", Enumerable.Repeat(colour, 13)) + "]";
		// When id is null the id key is left out entirely, which the scan test uses to make a
		// board without an ID.
		return "{" + (id == null ? "" : "\"id\":\"" + id + "\",") + "\"tags\":[" + tags + "],\"blockColors\":[" + string.Join(",", Enumerable.Repeat(row, 13)) + "]}";
	}

	string Write(string kind, string name, string file, string json)
	{
		// Files go under folder/kind/name, the layout the batch jobs scan.
		string dir = Path.Combine(folder, kind, name);
		Directory.CreateDirectory(dir);
		// A null json leaves the folder empty, for the no-file case.
		if (json != null) File.WriteAllText(Path.Combine(dir, file), json);
		return dir;
	}

	static JsonTextReader Reader(string json) => new JsonTextReader(new StringReader(json));

	static BloxelProject Make(string kind)
	{
		// Each call gives the nested board a new Guid, so samples made in one test do not share an
		// id.
		string board = Board(2, "\"t\"", Guid.NewGuid().ToString());
		string animation = "{\"tags\":[\"a\"],\"boards\":[" + board + "]}";
		switch (kind)
		{
			// The board sample is built from a colour grid with one pink cell instead of from
			// JSON.
			case "boards": BlockColor[,] colors = new BlockColor[13, 13]; colors[2, 5] = BlockColor.Pink; return new BloxelBoard(colors, true);
			case "animations": return new BloxelAnimation(Reader(animation), true);
			case "megaboards": return new BloxelMegaBoard(Reader("{\"boards\":{\"1,2\":" + board + "}}"), true);
			case "characters": return new BloxelCharacter(Reader("{\"animations\":{\"walk\":" + animation + "}}"), true);
			case "games": return new BloxelGame(Reader("{\"coverBoard\":" + board + "}"), true);
			case "levels": return new BloxelLevel(Reader("{\"coverBoard\":" + board + ",\"backgroundTiles\":{\"2,1\":" + board + "}}"), true);
			// Any other kind, brains here, gets a brain with a new id and one tag.
			default: return new BloxelBrain(Reader("{\"id\":\"" + Guid.NewGuid() + "\",\"tags\":[\"b\"]}"));
		}
	}

	static IDictionary<string, BloxelProject> Load(string kind)
	{
		switch (kind)
		{
			// The jobs name their pools differently; casting the values to BloxelProject gives one
			// shape for the theory.
			case "boards": return Run(new BatchBoardJob()).boardPool.ToDictionary(kv => kv.Key, kv => (BloxelProject)kv.Value);
			case "animations": return Run(new BatchAnimationJob()).animationPool.ToDictionary(kv => kv.Key, kv => (BloxelProject)kv.Value);
			case "megaboards": return Run(new BatchMegaJob()).pool.ToDictionary(kv => kv.Key, kv => (BloxelProject)kv.Value);
			case "characters": return Run(new BatchCharacterJob()).pool.ToDictionary(kv => kv.Key, kv => (BloxelProject)kv.Value);
			case "games": return Run(new BatchGameJob()).pool.ToDictionary(kv => kv.Key, kv => (BloxelProject)kv.Value);
			case "levels": return Run(new BatchLevelJob()).pool.ToDictionary(kv => kv.Key, kv => (BloxelProject)kv.Value);
			default: return Run(new BatchBrainJob()).brainPool.ToDictionary(kv => kv.Key, kv => (BloxelProject)kv.Value);
		}
	}

	[Theory]
	[InlineData("boards")]
	[InlineData("animations")]
	[InlineData("megaboards")]
	[InlineData("characters")]
	[InlineData("games")]
	[InlineData("levels")]
	[InlineData("brains")]
	public void SavedProjectComesBackFromItsBatchJob(string kind)
	{
		BloxelProject made = Make(kind);
		Assert.True(made.Save(true, true));
		// The saved project must sit in a folder named by its ID.
		Assert.True(Directory.Exists(Path.Combine(folder, kind, made.ID())));

		BloxelProject loaded = Load(kind)[made.ID()];
		// Serialising both to JSON compares all serialised state in one assertion.
		Assert.Equal(JsonConvert.SerializeObject(made), JsonConvert.SerializeObject(loaded));
	}

	[Fact]
	public void BoardScanDeletesFoldersWithoutFileOrIDAndKeepsTheFirstOfAnID()
	{
		string id = Guid.NewGuid().ToString();
		string first = Write("boards", "x1", "board.json", Board(0, "\"a\",\"b\"", id));
		string second = Write("boards", "x2", "board.json", Board(1, "\"a\",\"dup\"", id));
		string other = Write("boards", "x3", "board.json", Board(2, "\"a\",\"c\"", Guid.NewGuid().ToString()));
		string noFile = Write("boards", "x4", "board.json", null);
		string noID = Write("boards", "x5", "board.json", Board(3));
		string unreadable = Write("boards", "x6", "board.json", "{not json");
		// The scan order is read back because it is not fixed which duplicate folder comes first.
		DirectoryInfo[] order = BloxelBoard.GetSavedBoards();
		// firstFirst tells whether x1 is scanned before x2; the kept board and its tags depend on
		// it.
		bool firstFirst = Array.FindIndex(order, d => d.FullName == first) < Array.FindIndex(order, d => d.FullName == second);

		BatchBoardJob job = Run(new BatchBoardJob());

		// Only the shared ID and the other ID survive; the folders with no file, no ID or
		// unreadable JSON add nothing to the pool.
		Assert.Equal(2, job.boardPool.Count);
		// The test expects colour number 0 to read as Red and 1 as Orange, so the kept colour
		// shows which duplicate won.
		Assert.Equal(firstFirst ? BlockColor.Red : BlockColor.Orange, job.boardPool[id].blockColors[0, 0]);
		// Tags come only from kept boards: "a", either "b" or "dup", and "c", compared without
		// regard to order.
		Assert.Equal(new[] { "a", firstFirst ? "b" : "dup", "c" }.OrderBy(t => t), job.tags.OrderBy(t => t));
		Assert.False(Directory.Exists(noFile));
		Assert.False(Directory.Exists(noID));
		// The unreadable folder and the duplicate's folder are both kept on disk.
		Assert.True(Directory.Exists(unreadable));
		Assert.True(Directory.Exists(second));
	}

	[Fact]
	public void LevelWithoutIDIsRebuiltWithAnOrangeCoverUnderItsFolderGuid()
	{
		string guid = Guid.NewGuid().ToString();
		// The level has no id; the job is expected to use the folder name.
		Write("levels", guid, "level.json", "{\"tags\":[]}");

		BatchLevelJob job = Run(new BatchLevelJob());

		BloxelLevel level = job.pool[guid];
		// Exactly one extra board is expected, and it becomes the cover.
		BloxelBoard cover = job.extraBoards.Values.Single();
		Assert.Same(cover, level.coverBoard);
		Assert.All(cover.blockColors.Cast<BlockColor>(), c => Assert.Equal(BlockColor.Orange, c));
		// Reading the file back shows the repair was written to disk, not only held in memory.
		BloxelLevel reread = new BloxelLevel(Reader(File.ReadAllText(Path.Combine(folder, "levels", guid, "level.json"))), false);
		Assert.Equal(guid, reread.ID());
		Assert.Equal(cover.ID(), reread.coverBoard.ID());
	}

	[Fact]
	public void CharacterWithoutAnimationsIsDeleted()
	{
		// An empty animations map is enough for the job to delete the folder.
		string none = Write("characters", "c1", "character.json", "{\"id\":\"" + Guid.NewGuid() + "\",\"animations\":{}}");

		BatchCharacterJob job = Run(new BatchCharacterJob());

		Assert.Empty(job.pool);
		Assert.False(Directory.Exists(none));
	}

	[Fact]
	public void EmptyAnimationGetsASavedBlankBoard()
	{
		string id = Guid.NewGuid().ToString();
		Write("animations", id, "animation.json", "{\"id\":\"" + id + "\",\"boards\":[]}");

		BatchAnimationJob job = Run(new BatchAnimationJob());

		// The blank board is added to the animation and saved, so a later board scan finds it as
		// the only board.
		BloxelBoard added = job.addedBoards.Single();
		Assert.Same(added, job.animationPool[id].boards.Single());
		Assert.All(added.blockColors.Cast<BlockColor>(), c => Assert.Equal(BlockColor.Blank, c));
		Assert.Equal(added.ID(), Run(new BatchBoardJob()).boardPool.Keys.Single());
	}

	[Fact]
	public void ThemeTemplatesGoByKindAndColourInTheFileName()
	{
		// Colour numbers 0, 4 and 6 are expected back as Red, Blue and Pink.
		string red = Board(0), blue = Board(4), pink = Board(6);
		ThemeBuilderJob job = new ThemeBuilderJob();
		// Expected result: board_ and anim_ names give a board or animation of that colour,
		// tile_green gives a null entry, teal adds no key, and the pink entry comes from the last
		// JSON, the only pink one.
		string[] names = { "a/board_red.json", "a/anim_blue.json", "a/tile_green.json", "a/board_teal.json", "a/board_pink.json", "b/board_pink.json" };
		job.templates = new Dictionary<ThemeType, string[]> { { ThemeType.Default, names } };
		job.jsonLookup = new Dictionary<ThemeType, List<string>> { { ThemeType.Default, new List<string> { red, "{\"boards\":[" + blue + "]}", red, red, red, pink } } };

		Dictionary<BlockColor, BloxelProject> theme = Run(job).themes[0];

		Assert.Equal(4, theme.Count);
		Assert.Equal(BlockColor.Red, ((BloxelBoard)theme[BlockColor.Red]).blockColors[0, 0]);
		Assert.Equal(BlockColor.Blue, ((BloxelAnimation)theme[BlockColor.Blue]).boards[0].blockColors[0, 0]);
		Assert.Null(theme[BlockColor.Green]);
		Assert.Equal(BlockColor.Pink, ((BloxelBoard)theme[BlockColor.Pink]).blockColors[0, 0]);
	}

	[Fact]
	public void WorkRunsOnAWorkerAndReportsBackOnceOnTheMainThread()
	{
		// worker starts equal to main, so if the work never runs the NotEqual check fails.
		int main = Thread.CurrentThread.ManagedThreadId, worker = main;
		List<int> reports = new List<int>();
		ThreadAction action = new ThreadAction(() => worker = Thread.CurrentThread.ManagedThreadId);
		action.OnComplete += () => reports.Add(Thread.CurrentThread.ManagedThreadId);

		Run(action);
		// Update, called on the main thread after Run, is expected to return true and raise
		// OnComplete there.
		Assert.True(action.Update());

		Assert.NotEqual(main, worker);
		// OnComplete ran once, on the test thread.
		Assert.Equal(new[] { main }, reports);
	}

	[Fact]
	public void AssetManagerFillsEveryPoolThePickersRead()
	{
		string id = Guid.NewGuid().ToString();
		Write("animations", id, "animation.json", "{\"id\":\"" + id + "\",\"boards\":[]}");
		// The pool is expected to hold two boards, matching the boards the earlier tests see the
		// animation and level jobs add.
		Write("levels", Guid.NewGuid().ToString(), "level.json", "{}");
		foreach (string kind in new[] { "megaboards", "characters", "games" })
			Make(kind).Save(false, true);

		GameObject go = new GameObject("AssetManager");
		// Kept inactive until the component is added; activating it starts the loading.
		go.SetActive(false);
		AssetManager am = go.AddComponent<AssetManager>();
		go.SetActive(true);
		// Wait is asserted true, so loading must finish within its limit.
		Assert.True(Wait(() => am.templatesLoaded));
		Assert.Equal(2, am.boardPool.Count);
		Assert.Single(am.animationPool);
		Assert.Single(am.levelPool);
		Assert.Single(am.megaBoardPool);
		Assert.Single(am.characterPool);
		Assert.Single(am.gamePool);
		Assert.NotEmpty(am.defaultCharacterAnimations);
		// The default theme is expected to hold eight boards.
		Assert.Equal(8, am.themes[0].Values.OfType<BloxelBoard>().Count());
		// orderedPalette has one entry per PaletteColor value.
		Assert.Equal(Enum.GetValues(typeof(PaletteColor)).Length, am.orderedPalette.Length);
		Assert.Empty(EngineHost.Errors);
	}
}
