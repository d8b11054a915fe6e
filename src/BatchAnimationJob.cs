/*
 * Loads every saved animation project into a pool keyed by ID, along with the distinct tags and
 * any boards created during the load. ThreadFunction runs SetupPool, which parses each saved
 * directory's project file as JSON, and OnFinished then passes the pool, tags and created boards
 * to OnComplete. Directories without the project file are deleted after the scan, and those whose
 * animation has no ID are deleted on the spot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BloxelCreator;

using ICSharpCode.SharpZipLib.Zip;
using BadWordFilter;
using UnityEngine;
using Newtonsoft.Json;

public class BatchAnimationJob : ThreadedJob
{
    public bool isRunning;

    public Dictionary<string, BloxelAnimation> animationPool;
    public List<DirectoryInfo> directoriesWithMissingProjects;
    public List<BloxelBoard> addedBoards;
    public List<string> tags;

    /// <summary>
    /// Path of the last project file about to be parsed; after a failed parse it still names that
    /// file.
    /// </summary>
    public string badAnimationName;

    public delegate void HandleParseComplete(
        Dictionary<string, BloxelAnimation> _pool,
        List<string> _tags,
        List<BloxelBoard> _addedBoards);
    public event HandleParseComplete OnComplete;

    //the thread
    protected override void ThreadFunction()
    {
        isRunning = true;

        SetupPool();

    }

    protected override void OnFinished()
    {
        isRunning = false;

        if (OnComplete != null)
        {
            OnComplete(animationPool, tags, addedBoards);
        }
    }

    void SetupPool()
    {
        animationPool = new Dictionary<string, BloxelAnimation>();
        tags = new List<string>();
        addedBoards = new List<BloxelBoard>();
        directoriesWithMissingProjects = new List<DirectoryInfo>();

        DirectoryInfo[] directories = BloxelAnimation.GetSavedDirectories();

        for (int i = 0; i < directories.Length; i++)
        {
            BloxelAnimation animation = null;

            // Directories missing the file are only recorded here, and RemoveDeadDirectories
            // deletes them after the loop.
            if (!File.Exists(directories[i].FullName + "/" + BloxelAnimation.filename))
            {
                directoriesWithMissingProjects.Add(directories[i]);
                continue;
            }

            badAnimationName = directories[i].FullName + "/" + BloxelAnimation.filename;

            try
            {
                using (TextReader tr = File.OpenText(directories[i].FullName + "/" + BloxelAnimation.filename))
                {
                    JsonTextReader jsonReader = new JsonTextReader(tr);

                    animation = new BloxelAnimation(jsonReader, false);
                }
            }
            catch (System.Exception)
            {
            }

            // A read or parse error leaves animation null, so that directory is neither pooled nor
            // deleted.
            if (animation != null)
            {
                if (animation.ID() == null)
                {
                    Directory.Delete(directories[i].FullName, true);

                    continue;
                }

                // An animation with no boards gets one new board, saved and listed in addedBoards.
                // This runs before the duplicate check, so it also happens for an animation that
                // is then dropped.
                if (animation.boards.Count == 0)
                {
                    BloxelBoard board = new BloxelBoard(true);
                    animation.boards.Add(board);
                    board.Save (true, true);
                    addedBoards.Add(board);
                }
                // On a duplicate ID the first directory read wins. Only pooled animations
                // contribute tags, and each tag is kept once.
                if (!animationPool.ContainsKey(animation.ID()))
                {
                    animationPool.Add(animation.ID(), animation);
                    for (int j = 0; j < animation.tags.Count; j++)
                    {
                        if (!tags.Contains(animation.tags[j]))
                        {
                            tags.Add(animation.tags[j]);
                        }
                    }
                }
            }
        }

        RemoveDeadDirectories();
    }

    void RemoveDeadDirectories()
    {
        for (int i = 0; i < directoriesWithMissingProjects.Count; i++)
        {
            // The Exists check skips a directory that is already gone since the scan.
            if (Directory.Exists(directoriesWithMissingProjects[i].FullName))
            {
                directoriesWithMissingProjects[i].Delete(true);
            }
        }
        if (directoriesWithMissingProjects != null &&
            directoriesWithMissingProjects.Count > 0)
        {
            directoriesWithMissingProjects.Clear();
        }
    }
}
