/*
 * Draws a level's background as one 169 by 169 point-filtered texture, laid out as 13 by 13 tiles
 * of 13 by 13 pixels, each filled from a board's colors. When despawned, the object returns itself
 * to LevelBackgroundPool.
 */
using Disco;
using UnityEngine;

public class LevelBackground : PoolableComponent
{
    public MeshRenderer renderer;
    public Texture2D backgroundTexture;
    private static Color[] clearColorBufferFull;
    public static Color[] colorBufferTile;

    public override void EarlyAwake()
    {
        // Setup happens once: selfTransform is assigned at the end, so any later call returns
        // early.
        if (selfTransform != null) 
            return;

        // Both scratch buffers are static and shared by every instance; the first instance to get
        // here builds them.
        if (clearColorBufferFull == null || colorBufferTile == null)
        {
            clearColorBufferFull = new Color[169 * 169];
            for(int i = 0; i < clearColorBufferFull.Length; i ++)
                clearColorBufferFull[i] = Color.clear;

            colorBufferTile = new Color[13 * 13];
            for (int i = 0; i < colorBufferTile.Length; i++)
                colorBufferTile[i] = Color.clear;
        }

        selfTransform = transform;
        backgroundTexture = new Texture2D(169, 169, TextureFormat.ARGB32, false);
        backgroundTexture.filterMode = FilterMode.Point;
        backgroundTexture.wrapMode = TextureWrapMode.Clamp;

        // Reading renderer.material gives this renderer its own material instance, so each
        // background shows its own texture.
        renderer.material.mainTexture = backgroundTexture;
    }

    public override void PrepareSpawn()
    {
        spawned = true;
        gameObject.SetActive(true);
    }

    public override void PrepareDespawn()
    {
        spawned = false;
        gameObject.SetActive(false);
    }

    public override void Despawn()
    {
        PrepareDespawn();
        selfTransform.SetParent(LevelBackgroundPool.instance.selfTransform);
        LevelBackgroundPool.instance.pool.Push(this);
    }

    public void InitForLevel(BloxelLevel level)
    {
        // All 169 * 169 pixels are wiped first, so cells without a background tile end up
        // transparent.
        backgroundTexture.SetPixels(clearColorBufferFull);

        foreach (var kvp in level.backgroundTiles)
        {
            var location = kvp.Key;
            var board = kvp.Value;

            board.GetColorsNonAlloc(ref colorBufferTile, true);
            // Cell (c, r) maps to the pixel block starting at (c * 13, r * 13), so c = 2, r = 5
            // starts at (26, 65). Apply uploads once, after all tiles are written.
            backgroundTexture.SetPixels(location.c * 13, location.r * 13, 13, 13, colorBufferTile);
        }

        backgroundTexture.Apply();
    } // end InitForLevel()

    public void SetPixelsAtLocation(BloxelBoard board, GridLocation loc)
    {
        board.GetColorsNonAlloc(ref colorBufferTile, true);
        backgroundTexture.SetPixels(loc.c * 13, loc.r * 13, 13, 13, colorBufferTile);
        backgroundTexture.Apply();
    }

    public void ErasePixelsAtLocation(GridLocation loc)
    {
        for (int i = 0; i < colorBufferTile.Length; i++)
            colorBufferTile[i] = Color.clear;

        backgroundTexture.SetPixels(loc.c * 13, loc.r * 13, 13, 13, colorBufferTile);
        backgroundTexture.Apply();
    }
}
