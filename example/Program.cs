/*
 * Drives both scenes that Scenes builds, through fixed 0.05 s frames, doing what a player would
 * and printing the results. The cube field gets one frame to lay its cubes, then four downward
 * clicks and one more frame before the remaining cubes are counted. The block world is loaded and
 * walked with the stick values in Globals. The camera is then aimed straight down, and a block is
 * placed and mined through the Pickaxe. Water cells are counted after loading and again after 100
 * more frames.
 */
using System;
using UnityEngine;

// Runs the cube field, then the block world, doing what the player would, and prints what happened.
public static class Program {
	/// <summary>
	/// Every click ray goes straight down from its aim point.
	/// </summary>
	static readonly Vector3 Down = new Vector3(0, -1, 0);

	public static void Main() {
		Console.WriteLine("== Cube field ==");
		var field = Scenes.BuildCubeField();
		Scenes.Frames(1);
		var cubes = UnityEngine.Object.FindObjectsOfType<TakeGrass>();
		Console.WriteLine($"TerrainGenerator laid {cubes.Length} grass cubes; the first is at {cubes[0].transform.position}");
		Console.WriteLine($"MapTexture put its first face on {cubes[0].GetComponent<MeshFilter>().mesh.uv[1]} of the atlas");
		// The first two rays start 200 above the field. The last two start 10 above the dirt cube
		// at x 0 and the dirt-and-grass cube at x 2. A ray that meets nothing gives null, which
		// prints as empty.
		foreach (var aim in new[] { new Vector3(-50, 200, -50), new Vector3(-20, 200, -70), new Vector3(0, 10, 0), new Vector3(2, 10, 0) }) {
			var clicked = Scenes.Click(aim, Down);
			Console.WriteLine($"clicked {clicked?.name} at {clicked?.transform.position}");
		}
		// A GameObject passed to Destroy leaves only at the end of a frame, so one more frame runs
		// before the count.
		Scenes.Frames(1);
		Console.WriteLine($"cubes left in the field: {UnityEngine.Object.FindObjectsOfType<TakeGrass>().Length}");
		// GUI.labels is cleared just before each frame's OnGUI, so it holds what the last frame
		// drew.
		Console.WriteLine("counter shows: " + string.Join(" | ", GUI.labels));

		Console.WriteLine("== Block world ==");
		var world = Scenes.BuildBlockWorld(Generator.TerrainType.Hills, new Vector3(256, 64, 256));
		var gen = world.generator;
		Scenes.Frames(1);
		Console.WriteLine($"loading text: \"{world.loadingScreen.text.text}\"; chunk objects: {gen.chunkArray.Length}; north wall at {gen.worldBounds.north.position}");
		Scenes.Load(world);
		// Time.time rises by 0.05 each frame, so the handover time counts frames: 1.50 s is 30
		// frames.
		Console.WriteLine($"loading handed over at {Time.time:F2} s; player at {world.player.transform.position}; active chunks: {UnityEngine.Object.FindObjectsOfType<Chunk>().Length}");
		Console.WriteLine($"water cells: {WaterCells(gen)}");

		Globals.MoveForwards = 1;
		Globals.MoveSideways = 0.3f;
		// Ten frames of 0.05 s give half a second of stick input.
		Scenes.Frames(10);
		Globals.MoveForwards = Globals.MoveSideways = 0;
		Scenes.Frames(1);
		Console.WriteLine($"walked to {world.player.transform.position}; speed {world.motor.movement.maxForwardSpeed}, underwater view: {world.effects.blur.enabled}");

		// Euler(90, 0, 0) turns forward (0, 0, 1) into (0, -1, 0), so the camera looks straight
		// down.
		world.camera.transform.rotation = Quaternion.Euler(90, 0, 0);
		Scenes.Frames(1);
		Vector3 aimed = Cell(world.pickaxe.removeCube.position), free = Cell(world.pickaxe.placementCube.position);
		Console.WriteLine($"looking down at block {aimed} = {gen.GetBlock(aimed)}; free cell {free} = {gen.GetBlock(free)}");
		// selection is 1-based, so 2 picks itemLibrary[1], which Scenes gives block 2.
		world.inventory.selection = 2;
		world.pickaxe.RightMouse();
		Scenes.Frames(2);
		Console.WriteLine($"placed item 2 (block {world.inventory.itemLibrary[1].blockIndex}): cell {free} = {gen.GetBlock(free)}; now aiming at {Cell(world.pickaxe.removeCube.position)}");
		world.pickaxe.LeftMouse();
		Scenes.Frames(1);
		Console.WriteLine($"mined: cell {free} = {gen.GetBlock(free)}; block {aimed} = {gen.GetBlock(aimed)}");

		// 100 frames of 0.05 s are the 5 s printed below.
		Scenes.Frames(100);
		Console.WriteLine($"after 5 s more, water cells: {WaterCells(gen)}; time {Time.time:F2} s");
	}

	/// <summary>
	/// Marker cubes sit at cell centres, so taking 0.5 off each axis gives the cell: (3.5, 20.5,
	/// 7.5) becomes (3, 20, 7).
	/// </summary>
	static Vector3 Cell(Vector3 centre) => new Vector3(centre.x - 0.5f, centre.y - 0.5f, centre.z - 0.5f);

	/// <summary>
	/// Asks CameraWater about every whole-numbered cell in the world box; for 256 by 64 by 256 that
	/// is 4,194,304 calls.
	/// </summary>
	static int WaterCells(Generator gen) {
		int count = 0;
		for (int x = 0; x < gen.worldSize.x; x++)
			for (int y = 0; y < gen.worldSize.y; y++)
				for (int z = 0; z < gen.worldSize.z; z++)
					if (gen.CameraWater(new Vector3(x, y, z))) count++;
		return count;
	}
}
