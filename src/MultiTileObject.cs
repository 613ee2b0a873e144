/*
 * Data only: footprint in tiles, default 1 by 1, and a drag flag.
 */
using UnityEngine;

public class MultiTileObject : MonoBehaviour
{
	public int widthInTiles = 1;
	public int heightInTiles = 1;
	public bool blocksDrag = true;
}
