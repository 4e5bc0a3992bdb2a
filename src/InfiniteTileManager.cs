/*
 * Keeps a fixed set of tiles recycled along the x axis around a moving camera so the row of tiles
 * seems endless. Each frame Update works out the row's current left edge from the origin and
 * loopVirtualIndex. When the camera nears either end, it moves one tile from the far end to the
 * near end through TileRight or TileLeft. The list order mirrors the tiles' positions from left to
 * right, and loopVirtualIndex counts net shifts, so the two must change together.
 */
using System.Collections.Generic;
using UnityEngine;

public class InfiniteTileManager : MonoBehaviour
{
    public List<GameObject> tilesLoop;
    /// <summary>
    /// Net count of right shifts minus left shifts, so it can go negative.
    /// </summary>
    public int loopVirtualIndex = 0;
    public Transform cameraPosition;
    public Vector3 originPosition;
    public float cameraX;

    public float xCurrentLoopPos;
    public float xTileTriggerMax;
    public float xTileTriggerMin;
    public float loopLength;
    public float xTileMaxPosition;
    public float xTileMinPosition;

    public bool xAxis = true;

    public float xTileLength = 56;
    public float xTriggerProximity = 50;

    public bool autoOriginPosition = true;

    private void Start()
    {
        if (autoOriginPosition && cameraPosition != null)
        {
            originPosition = cameraPosition.position;
        }
    }

    private void TileRight(float newX)
    {
        if (tilesLoop == null || tilesLoop.Count < 1)
        {
            return;
        }

        // The leftmost tile is placed just past the rightmost one, then rotated to the end of the
        // list to keep the left-to-right order.
        GameObject obj = tilesLoop[0];
        Vector3 newPos = new Vector3(newX, obj.transform.position.y);
        obj.transform.position = newPos;

        tilesLoop.RemoveAt(0);
        tilesLoop.Add(obj);

        loopVirtualIndex++;
    }

    private void TileLeft(float newX)
    {
        if (tilesLoop == null || tilesLoop.Count < 1)
        {
            return;
        }
        GameObject obj = tilesLoop[tilesLoop.Count - 1];
        Vector3 newPos = new Vector3(newX, obj.transform.position.y);
        obj.transform.position = newPos;

        tilesLoop.RemoveAt(tilesLoop.Count - 1);
        tilesLoop.Insert(0, obj);

        loopVirtualIndex--;
    }

    private void Update()
    {
        if (cameraPosition == null)
        {
            return;
        }

        cameraX = cameraPosition.position.x;

        if (xAxis)
        {
            xCurrentLoopPos = originPosition.x + (loopVirtualIndex * xTileLength);
            // Example: origin 0, tile length 56, three tiles, proximity 50 and index 0 give a max
            // trigger of 118 and a min trigger of -6; a camera at 120 moves the first tile to 168
            // and raises the index to 1.
            xTileTriggerMax = (xCurrentLoopPos + (xTileLength * tilesLoop.Count)) - xTriggerProximity;
            xTileTriggerMin = (xCurrentLoopPos - xTileLength) + xTriggerProximity;
            loopLength = tilesLoop.Count * xTileLength;
            xTileMaxPosition = xCurrentLoopPos + loopLength;
            xTileMinPosition = xCurrentLoopPos - xTileLength;

            // At most one tile moves per frame, so a camera jump of several tile lengths takes
            // several frames to catch up.
            if (cameraPosition.position.x > xTileTriggerMax)
            {
                TileRight(xTileMaxPosition);
            }
            else if (cameraPosition.position.x < xTileTriggerMin)
            {
                TileLeft(xTileMinPosition);
            }
        }
    }
}
