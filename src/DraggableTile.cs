using UnityEngine;

/// <summary>
/// A tile the player drags (NGUI OnPress/OnDrag, the drag in world units). Let go, it lands on the
/// nearest free floor cell within a tile, or goes back where it was. Nothing is dragged while the
/// simulation runs or while a cinematic sets PREVENT_DRAG.
/// </summary>
public class DraggableTile : MonoBehaviour
{
	private bool mDragging;
	private Vector3 mStartPosition;

	void OnPress(bool pressed)
	{
		if (pressed)
		{
			mStartPosition = transform.position;
			mDragging = !GameObject.Find("Level").GetComponent<SimFlowController>().started
				&& !EMGame.mainGame.GetComponent<CinematicManager>().IsCinematicControlVariableSet("PREVENT_DRAG");
			return;
		}
		if (!mDragging)
		{
			return;
		}
		mDragging = false;
		Vector3 dropped = transform.position;
		transform.position = mStartPosition;
		Transform cell = NearestFreeCell(dropped);
		if (cell != null)
		{
			transform.position = new Vector3(cell.position.x, cell.position.y, mStartPosition.z);
			// A reset keeps the tile where the player put it.
			Snapshottable snapshottable = GetComponent<Snapshottable>();
			if (snapshottable != null)
			{
				snapshottable.TakeSnapshot();
			}
		}
	}

	void OnDrag(Vector2 delta)
	{
		if (mDragging)
		{
			transform.position += new Vector3(delta.x, delta.y, 0);
		}
	}

	Transform NearestFreeCell(Vector3 position)
	{
		Transform nearest = null;
		float nearestDistance = TileData.tileSize;
		foreach (Transform floor in GameObject.Find("FloorTiles").transform)
		{
			float distance = EMMath.Distance2D(floor.position, position);
			if (distance < nearestDistance && IsFree(floor.position))
			{
				nearest = floor;
				nearestDistance = distance;
			}
		}
		return nearest;
	}

	// Every cell the tile covers must be floor (not a hole) with no other tile on it, save a
	// multi-tile object that does not block dragging.
	bool IsFree(Vector3 position)
	{
		MultiTileObject multi = GetComponent<MultiTileObject>();
		int width = multi == null ? 1 : multi.widthInTiles;
		int height = multi == null ? 1 : multi.heightInTiles;
		for (int x = 0; x < width; x++)
		{
			for (int y = 0; y < height; y++)
			{
				Vector3 cell = position + new Vector3(x, y, 0) * TileData.tileSize;
				Transform floor = Robot.TileAtPosition(cell, GameObject.Find("FloorTiles").transform, false);
				if (floor == null || floor.name.EndsWith("hole"))
				{
					return false;
				}
				Transform other = Robot.TileAtPosition(cell, transform.parent, true);
				MultiTileObject otherMulti = other == null ? null : other.GetComponent<MultiTileObject>();
				if (other != null && other != transform && (otherMulti == null || otherMulti.blocksDrag))
				{
					return false;
				}
			}
		}
		return true;
	}
}
