/*
 * Groups level-editor tiles into 16-unit square chunks keyed by integer chunk coordinates. AddTile
 * finds or creates the chunk for a position and links the tile to it through parentChunk.
 * RemoveTile unlinks the tile and drops a chunk left empty, and MoveTile either updates the
 * position in place or re-files the tile. The manager publishes itself in the static instance
 * during Start, so tiles must not call it earlier.
 */
using System.Collections.Generic;
using UnityEngine;

public class MakerManager : MonoBehaviour
{
    public const int CHUNK_SIZE = 16;
    public static MakerManager instance;

    /// <summary>
    /// Created in Start, before any tile is added.
    /// </summary>
    public HashSet<Chunk> chunks;
    public PointerMode pointerMode;
    public MakerTile selectedTile;


    void Start()
    {
        instance = this;
        chunks = new HashSet<Chunk>();

        pointerMode = PointerMode.Place;
        selectedTile = null;
    }

    public void AddTile(MakerTile tile, Vector2 position)
    {
        tile.position = position;
        // Floor division gives negative positions their own chunks: x = -0.5 maps to chunk -1, and
        // x = 17 maps to chunk 1.
        Vector2Int chunkPos = new Vector2Int(Mathf.FloorToInt(tile.position.x / CHUNK_SIZE), Mathf.FloorToInt(tile.position.y / CHUNK_SIZE));
        // search for chunk
        Chunk chunk = null;
        // Chunk does not override equality, so the set holds chunks by reference and the lookup
        // has to scan for a matching chunkPos.
        foreach (Chunk existing in chunks)
        {
            if (existing.chunkPos == chunkPos)
            {
                chunk = existing;
                break;
            }
        }
        if (chunk == null)
        {
            chunk = new Chunk();
            chunk.chunkPos = chunkPos;
            chunk.tiles = new List<MakerTile>();
            chunks.Add(chunk);
        }
        chunk.tiles.Add(tile);
        tile.parentChunk = chunk;
    }

    public void RemoveTile(MakerTile tile)
    {
        tile.parentChunk.tiles.Remove(tile);
        // remove chunk if there are no tiles left
        if (tile.parentChunk.tiles.Count == 0)
        {
            chunks.Remove(tile.parentChunk);
        }
    }

    public void MoveTile(MakerTile tile, Vector2 position)
    {
        // Staying inside the current chunk needs only the new position; crossing a boundary goes
        // through RemoveTile and AddTile, so an emptied chunk is discarded.
        if (new Vector2Int(Mathf.FloorToInt(position.x / CHUNK_SIZE), Mathf.FloorToInt(position.y / CHUNK_SIZE)) == tile.parentChunk.chunkPos)
        {
            tile.position = position;
        }
        else
        {
            RemoveTile(tile);
            AddTile(tile, position);
        }
    }

    [System.Serializable]
    public class Chunk
    {
        public Vector2Int chunkPos;
        public List<MakerTile> tiles;
    }

    public enum PointerMode
    {
        Place,
        Select,
        Erase
    }
}
