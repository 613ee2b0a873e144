/// <summary>
/// Size of one grid cell in world units.
/// </summary>
public class TileData
{
	public static float tileSize = 128f;
}
