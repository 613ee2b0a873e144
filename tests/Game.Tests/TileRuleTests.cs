/*
 * Runs one small map per tile rule in Level_007 and checks where the black robot stops. Each
 * InlineData row gives the rule's description, the map, the expected cell and whether the robot
 * ends disabled. The test loads the map, presses play and runs eight seconds. It then checks the
 * robot's cell, its disabled flag and the simulation's lamented flag together.
 */
using UnityEngine;
using Xunit;

public class TileRuleTests : LevelTest
{
	/// <summary>
	/// The black robot starts facing right; the map's rows are split at '|'. Each case would end
	/// elsewhere without its tile's rule.
	/// </summary>
	[Theory]
	[InlineData("arrow", ". . . .|.K . ^ .", 2, 1, false)]
	[InlineData("switch turns the first robot up, then the next one right", ". . . .|.K .W s .", 3, 0, false)]
	[InlineData("rotators: cw turns right to down, ccw down to right", ".K R x|. L .", 2, 0, false)]
	[InlineData("conveyor carries up", ". . .|.K c .", 2, 1, false)]
	[InlineData("glass cracks, breaks, and the robot falls in", ">K g <", 1, -2, true)]
	[InlineData("the pushed battery fills its slot, which closes the hole", ".K .B b o .", 4, 0, false)]
	[InlineData("the power switch turns the grid on, which shocks", ".K p e .", 2, 0, true)]
	[InlineData("the magnet pulls over holes to the metal", ".K m o o . .M", 4, 0, false)]
	[InlineData("teleporter", "x x 1 .|.K 1 x x", 3, 1, false)]
	public void TheRobotEndsWhereTheTileSends(string rule, string map, int x, int y, bool disabled)
	{
		Load("Level_007", map.Split('|'));
		Press("LevelUI", "OnPlayPressed");
		Engine.RunSeconds(8f);

		Robot robot = Find("ROBOT_black").GetComponent<Robot>();
		// On failure the message names the rule and the actual cell. The glass case expects y -2,
		// outside the map's single row, with the robot disabled.
		Assert.True((x, y) == Cell("ROBOT_black"), rule + ": ended at " + Cell("ROBOT_black"));
		Assert.Equal(disabled, robot.hasBeenDisabled);
		// The disabled flag and sim.lamented must agree; both are true only in the glass and power
		// switch cases.
		Assert.Equal(disabled, sim.lamented);
		Assert.Empty(Engine.errors);
	}
}
