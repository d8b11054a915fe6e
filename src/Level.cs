/*
 * Holds one level board's tiles in a 13 by 13 array indexed by column, then row. It creates a tile
 * object for a block color and rebuilds an existing tile's info when its project changes.
 */
using Disco;
using UnityEngine;

public class Level : MonoBehaviour
{
    public Transform movableChunkContainer;
    public BloxelLevel bloxelLevel;
    public BloxelTile[,] tiles;
    public LevelBackground background;

    private void Awake()
    {
        // Indexed [c, r], the same order CreateTileAtLocation uses when it writes.
        tiles = new BloxelTile[13, 13];
    }

    public void UpdateTileAtLocation(GridLocation locationInBoard, BloxelProject project)
    {
        var tile = tiles[locationInBoard.c, locationInBoard.r];
        // Cells with no tile are skipped. Otherwise the info is rebuilt from the given project and
        // the cover board's color at the same cell, and CreateTile is called.
        if (tile != null)
        {
            tile.tileInfo = new TileInfo(project, bloxelLevel, 
                (GameBehavior)bloxelLevel.coverBoard.blockColors[locationInBoard.c, locationInBoard.r], locationInBoard, bloxelLevel.location);
            tile.CreateTile();
        }
    }

    public void CreateTileAtLocation(GridLocation locationInBoard, BlockColor blockColor)
    {
        // The world position is computed from the level's location plus the cell within the board.
        var pos = LevelBuilder.instance.GetPositionInWorld(bloxelLevel.location, locationInBoard);
        GameObject go = null;
        BloxelTile tileController = null;

        var projectModel = bloxelLevel.GetProjectModelAtLocation(locationInBoard);

        // Each of the eight colors picks its own prefab from LevelBuilder, and every created
        // object is parented to the movable chunk container.
        switch (blockColor)
        {
            case BlockColor.Green:
                go = Instantiate(LevelBuilder.instance.bloxelPlatformTilePrefab, pos, Quaternion.identity) as GameObject;
                go.transform.SetParent(movableChunkContainer);
                break;

            case BlockColor.Orange:
                go = Instantiate(LevelBuilder.instance.bloxelDestructibleTilePrefab, pos, Quaternion.identity) as GameObject;
                go.transform.SetParent(movableChunkContainer);
                break;

            case BlockColor.Black:
                go = Instantiate(LevelBuilder.instance.bloxelHazardTilePrefab, pos, Quaternion.identity) as GameObject;
                go.transform.SetParent(movableChunkContainer);
                break;

            case BlockColor.Pink:
                go = Instantiate(LevelBuilder.instance.bloxelPowerUpTilePrefab, pos, Quaternion.identity) as GameObject;
                go.transform.SetParent(movableChunkContainer);
                break;

            case BlockColor.Blue:
                go = Instantiate(LevelBuilder.instance.bloxelWaterTilePrefab, pos, Quaternion.identity) as GameObject;
                go.transform.SetParent(movableChunkContainer);
                break;

            case BlockColor.Yellow:
                go = Instantiate(LevelBuilder.instance.bloxelCoinTilePrefab, pos, Quaternion.identity) as GameObject;
                go.transform.SetParent(movableChunkContainer);
                break;

            case BlockColor.Purple:
                go = Instantiate(LevelBuilder.instance.bloxelEnemyTilePrefab, pos, Quaternion.identity) as GameObject;
                go.transform.SetParent(movableChunkContainer);
                break;

            case BlockColor.White:
                go = Instantiate(LevelBuilder.instance.bloxelNPCTilePrefab, pos, Quaternion.identity) as GameObject;
                go.transform.SetParent(movableChunkContainer);
                break;
        }

        tileController = go.GetComponent<BloxelTile>();
        // Casting BlockColor to GameBehavior keeps the numeric value, so each color maps to the
        // behavior with the same number.
        tileController.tileInfo = new TileInfo(projectModel, bloxelLevel, (GameBehavior)blockColor, locationInBoard, bloxelLevel.location);

        // The new tile replaces whatever reference was stored for that cell.
        tiles[locationInBoard.c, locationInBoard.r] = tileController;
    }
}
