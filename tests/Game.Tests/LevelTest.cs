using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Builds small levels from a map and plays them. A map is rows of cells, the top row first, each
/// cell a tile character and optionally an entity character:
/// tiles  . floor, x none, o hole, b battery slot, S stop, r red stop (the intro's), &lt; &gt; ^ v
///        arrows (draggable), s switch (up, then right), R/L rotators (cw/ccw), c conveyor (up),
///        g glass, p power switch, e/E electricity off/on, m magnet, 1 teleporter;
/// entities K black and W white key robots (facing right), G red guard (facing left), Y gray robot
///        (facing down), B battery, M metal crate, H heart;
/// and last "#id" (hidden until a cinematic shows it) or "@id" (shown): the cell's entity, or else
///        its tile, under cinematic control with that ID.
/// </summary>
public abstract class LevelTest : GameTest
{
	private readonly string mSceneFolder;

	protected LevelTest()
	{
		mSceneFolder = Path.Combine(saveFolder, "Scenes");
		Directory.CreateDirectory(mSceneFolder);
		Engine.sceneFolders.Insert(0, mSceneFolder);
	}

	public override void Dispose()
	{
		Engine.sceneFolders.Remove(mSceneFolder);
		base.Dispose();
	}

	protected static PlayerProgression progression
	{
		get { return EMGame.mainGame.GetComponent<GameData>().playerProgression; }
	}

	protected static SimFlowController sim
	{
		get { return Find("Level").GetComponent<SimFlowController>(); }
	}

	/// <summary>
	/// Boots, writes the level and goes to it as the level select does.
	/// </summary>
	protected void Load(string scene, params string[] rows)
	{
		BootToTitle();
		Write(scene, rows);
		EMGame.mainGame.GetComponent<EMSceneTransitioner>().Transition(scene);
		Engine.RunSeconds(3f);
		Assert.Equal(scene, Application.loadedLevelName);
	}

	protected void Write(string scene, params string[] rows)
	{
		List<string> floor = new List<string>(), tiles = new List<string>(), entities = new List<string>();
		for (int r = 0; r < rows.Length; r++)
		{
			string[] cells = rows[r].Split(' ');
			for (int x = 0; x < cells.Length; x++)
			{
				int y = rows.Length - 1 - r;
				int mark = cells[x].IndexOfAny(new[] { '#', '@' });
				string id = mark < 0 ? null : cells[x].Substring(mark);
				string cell = mark < 0 ? cells[x] : cells[x].Substring(0, mark);
				char t = cell[0];
				if (t != 'x')
				{
					floor.Add(t == 'o' ? Obj("TILE_hole", x, y, "{'type':'Hole','fields':{'forceField':'./ForceField'}},{'type':'SpriteRenderer'},{'type':'Snapshottable'}", "{'name':'ForceField','active':false}")
						: t == 'b' ? Obj("TILE_batteryslot", x, y, "{'type':'BatterySwitch'},{'type':'SpriteRenderer'},{'type':'Snapshottable'}", "{'name':'Glow','active':false}")
						: Obj("TILE_white", x, y, "{'type':'SpriteRenderer','fields':{'sprite':'Tile_White'}}"));
				}
				string tile = Tile(t, x, y);
				if (tile != null)
				{
					tiles.Add(Controlled(tile, cell.Length > 1 ? null : id));
				}
				if (cell.Length > 1)
				{
					entities.Add(Controlled(Entity(cell[1], x, y), id));
				}
			}
		}
		string level = "{'objects':[{'name':'Level','components':[{'type':'SimFlowController','fields':{'hintDisplay':'Hint'}}],'children':["
			+ "{'name':'FloorTiles','children':[" + string.Join(",", floor) + "]},{'name':'ManipulatableTiles','children':[" + string.Join(",", tiles)
			+ "]},{'name':'Entities','children':[" + string.Join(",", entities) + "]},{'name':'Hint','active':false,'components':[{'type':'Hint'}]}]},"
			+ "{'prefab':'LevelUI'}]}";
		File.WriteAllText(Path.Combine(mSceneFolder, scene + ".json"), level.Replace('\'', '"'));
	}

	private static string Obj(string name, int x, int y, string components, string children = "", string more = "")
	{
		return "{'name':'" + name + "','position':[" + x * 128 + "," + y * 128 + ",0]" + more + ",'components':[" + components + "],'children':[" + children + "]}";
	}

	private static string Controlled(string obj, string id)
	{
		return id == null ? obj : obj.Insert(obj.IndexOf("'components':[") + 14, "{'type':'CinematicControllable','fields':{'cinematicID':'"
			+ id.Substring(1) + "','startsAsInactive':" + (id[0] == '#' ? "true" : "false") + "}},");
	}

	private static string Snapping(string name, int x, int y, string components = "", string more = "")
	{
		return Obj(name, x, y, components + "{'type':'SnappingTile','fields':{'snappingSpriteActive':'./On','snappingSpriteInactive':'./Off'}},{'type':'Snapshottable'}",
			"{'name':'On','active':false},{'name':'Off'}", more);
	}

	private static string Tile(char t, int x, int y)
	{
		string arrow = "<>^v".IndexOf(t) >= 0 ? new[] { "left", "right", "up", "down" }["<>^v".IndexOf(t)] : null;
		switch (t)
		{
			case 'S': return Snapping("TILE_stop", x, y, "", ",'tag':'Stop'");
			case 'r': return Snapping("TILE_red_stop", x, y, "", ",'tag':'Stop'");
			case 's': return Snapping("TILE_switch_ur1", x, y);
			case 'R': return Snapping("TILE_rotatecw", x, y);
			case 'L': return Snapping("TILE_rotateccw", x, y);
			case 'c': return Obj("TILE_conveyor", x, y, "", "", ",'tag':'Conveyor','rotation':[0,0,180]");
			case 'm': return Obj("TILE_magnet", x, y, "");
			case 'p': return Obj("TILE_poweroff", x, y, "{'type':'SpriteRenderer'},{'type':'Snapshottable'}");
			case 'e':
			case 'E':
				return Obj(t == 'e' ? "TILE_electricityoff" : "TILE_electricityon", x, y, "{'type':'ElectricTile','fields':{'activeFX':'./Active','electrocuteFX':'./Shock'}},{'type':'SpriteRenderer'},{'type':'Snapshottable'}",
					"{'name':'Active','components':[{'type':'ParticleSystem'}]},{'name':'Shock','components':[{'type':'ParticleSystem'}]}");
			case 'g':
				return Obj("TILE_glass", x, y, "{'type':'GlassTile','fields':{'glass':'./Glass','glassCracked':'./Cracked','glassBroken':'./Broken','shatterEffect':'./Shatter'}},{'type':'Snapshottable'}",
					"{'name':'Glass'},{'name':'Cracked','active':false},{'name':'Broken','active':false},{'name':'Shatter','components':[{'type':'ParticleSystem'}],'children':[{'name':'Bits','components':[{'type':'ParticleSystem'}]}]}");
			case '1':
				return Obj("TILE_teleporter", x, y, "{'type':'Teleporter','fields':{'number':1,'elevator':'./Elevator','numberPlate':'./Plate','loop':'./Loop','warpFX':'./Warp'}}",
					"{'name':'Elevator'},{'name':'Plate','components':[{'type':'SpriteRenderer','fields':{'color':[1,1,1,0]}}]},{'name':'Loop','active':false},{'name':'Warp','components':[{'type':'ParticleSystem'}]}");
		}
		return arrow == null ? null : Snapping("TILE_arrow_" + arrow, x, y, "{'type':'DraggableTile'},");
	}

	private static string Entity(char e, int x, int y)
	{
		switch (e)
		{
			case 'K': return Robot("ROBOT_black", "Black", x, y, "1,0");
			case 'W': return Robot("ROBOT_white", "White", x, y, "1,0");
			case 'G': return Robot("ROBOT_red", "Red", x, y, "-1,0");
			case 'Y': return Robot("ROBOT_gray", "Gray", x, y, "0,-1");
			case 'B': return Obj("battery", x, y, "{'type':'Pushable'},{'type':'Fallable'},{'type':'SpriteRenderer'},{'type':'Snapshottable'}", "", ",'tag':'Battery'");
			case 'M': return Obj("metalcrate", x, y, "{'type':'Animator'},{'type':'SpriteRenderer'}");
			default: return Obj("heart", x, y, "{'type':'Heart'},{'type':'SpriteRenderer'},{'type':'Snapshottable'}");
		}
	}

	private static string Robot(string name, string color, int x, int y, string direction)
	{
		return "{'prefab':'Robot','name':'" + name + "','position':[" + x * 128 + "," + y * 128 + ",0],'components':[{'type':'Robot','fields':{'color':'" + color + "','initialDirection':[" + direction + "]}}]}";
	}

	/// <summary>
	/// The cell an entity stands on (or has fallen to).
	/// </summary>
	protected static (int, int) Cell(string entity)
	{
		Vector3 p = Engine.FindAll(entity, true)[0].transform.position;
		return (Mathf.RoundToInt(p.x / 128f), Mathf.RoundToInt(p.y / 128f));
	}
}
