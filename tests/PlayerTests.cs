/*
 * Xunit tests that drive the player in a loaded flat world: aiming the pickaxe, mining and
 * placing, water flowing over time, swimming physics, underwater effects and stick input to the
 * motor. Each test changes blocks or input and then steps frames with Scenes.Frames, so the player
 * scripts react before the asserts run. ChunkRules builds two editor-meshed chunks, empties them,
 * and checks face winding, hidden shared faces and rebuilds across a chunk border. The input
 * globals are reset in a finally block so later tests start with a still stick.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PlayerTests {
	static Vector3 V(float x, float y, float z) => BlockWorldTests.V(x, y, z);

	// The player stands above the flat ground (top block at y 8) and looks straight down.
	static Scenes.BlockWorld LookingDown(Vector3 at) {
		var world = BlockWorldTests.LoadedFlatWorld();
		world.player.transform.position = at;
		// A 90 degree turn about x points the camera's forward down the -y axis.
		world.camera.transform.rotation = Quaternion.Euler(90, 0, 0);
		Scenes.Frames(1);
		return world;
	}

	[Fact]
	public void PickaxeMinesTheAimedBlockAndPlacesTheSelectedOne() {
		var world = LookingDown(V(40.3f, 12, 40.6f));
		var gen = world.generator;
		// Looking down from (40.3, 12, 40.6), the ray hits the top block (40, 8, 40); the remove
		// cube sits at its centre and the placement cube one cell above it.
		Assert.Equal(V(40.5f, 8.5f, 40.5f), world.pickaxe.removeCube.position);
		Assert.Equal(V(40.5f, 9.5f, 40.5f), world.pickaxe.placementCube.position);
		// World x and z of 40 lie in chunk (2,0,2) (40 / 16 rounded down), whose land mesh mining
		// must rebuild.
		int before = BlockWorldTests.Vertices(gen.chunkArray[2, 0, 2].landMesh);
		world.pickaxe.LeftMouse();
		Scenes.Frames(1);
		Assert.Equal(0, gen.GetBlock(V(40, 8, 40)));
		Assert.NotEqual(before, BlockWorldTests.Vertices(gen.chunkArray[2, 0, 2].landMesh));
		world.inventory.selection = 2;
		world.pickaxe.RightMouse();
		Scenes.Frames(1);
		// After mining, the aim hits the block below, so the free cell is the mined one, and it
		// takes value 2.
		Assert.Equal(2, gen.GetBlock(V(40, 8, 40)));
	}

	[Fact]
	public void PickaxePlacesNothingWhereThePlayerStandsOrForAnItemBelowZero() {
		var world = LookingDown(V(31.6f, 12, 31.6f));
		var gen = world.generator;
		// A block under the player's feet makes the free cell one that the player fills.
		gen.UpdateBlock(V(31, 10, 31), 1, true);
		// Meshing chunk (1,0,1) lets the aim ray hit the new block, which makes (31, 11, 31) the
		// placement cell, inside the player's box.
		gen.UpdateChunkLandMesh(V(1, 0, 1));
		world.inventory.selection = 2;
		world.pickaxe.RightMouse();
		Scenes.Frames(1);
		Assert.Equal(V(31.5f, 11.5f, 31.5f), world.pickaxe.placementCube.position);
		Assert.Equal(0, gen.GetBlock(V(31, 11, 31)));

		world.player.transform.position = V(40.3f, 12, 40.6f);
		world.inventory.selection = 1;
		world.pickaxe.RightMouse();
		Scenes.Frames(2);
		// The cell above the aimed block stays 0 with selection 1, even after two frames.
		Assert.Equal(0, gen.GetBlock(V(40, 9, 40)));
		// The click is used up: choosing a block afterwards places nothing.
		world.inventory.selection = 2;
		Scenes.Frames(1);
		Assert.Equal(0, gen.GetBlock(V(40, 9, 40)));
	}

	[Fact]
	public void PouredWaterFallsAndSpreadsEveryInterval() {
		var world = BlockWorldTests.LoadedFlatWorld();
		var gen = world.generator;
		Chunk chunk = gen.chunkArray[2, 0, 2];
		// Chunk.UpdateBlock takes a cell centre followed by a vector whose x is the new value,
		// here 20.
		chunk.UpdateBlock(new[] { V(40.5f, 10.5f, 40.5f), V(20, 0, 0) });
		Vector3[] surface = chunk.liquidMesh.GetComponent<MeshFilter>().mesh.vertices;
		// A lone 20 stands 0.9 of a block high.
		Assert.Equal(10.9f, surface.Max(v => v.y), 4);
		// waterSpreadInterval is 0.8 s, 16 frames.
		for (int frames = 0; frames < 17 && gen.GetBlock(V(40, 9, 40)) == 0; frames++) Scenes.Frames(1);
		// Water first falls straight down, while the cells beside it stay 0 until the next
		// interval.
		Assert.Equal(20, gen.GetBlock(V(40, 9, 40)));
		Assert.Equal(0, gen.GetBlock(V(41, 9, 40)));
		Scenes.Frames(17);
		// After another interval the fallen 20 spreads sideways in x and z as 18, two less.
		Assert.Equal(18, gen.GetBlock(V(41, 9, 40)));
		Assert.Equal(18, gen.GetBlock(V(40, 9, 39)));
		// The new water cells add faces to the liquid mesh.
		Assert.True(BlockWorldTests.Vertices(chunk.liquidMesh) > surface.Length);
	}

	[Fact]
	public void PlayerSwimsSlowerWithLessGravityInWater() {
		var world = BlockWorldTests.LoadedFlatWorld();
		Scenes.Frames(1);
		// The box of the standing player covers 12 cells, including the cell at its feet.
		Assert.Equal(12, world.playerPosition.occupiedSpaces.Count);
		Assert.Contains(V(31.5f, 11.5f, 31.5f), world.playerPosition.occupiedSpaces.ToArray());
		world.generator.UpdateBlock(V(31, 11, 31), 18, true);
		Scenes.Frames(1);
		// Water in that cell halves forward speed from 6 to 3 and quarters gravity from 20 to 5,
		// and clearing the cell restores both.
		Assert.Equal((3f, 5f), (world.motor.movement.maxForwardSpeed, world.motor.movement.gravity));
		world.generator.UpdateBlock(V(31, 11, 31), 0, true);
		Scenes.Frames(1);
		Assert.Equal((6f, 20f), (world.motor.movement.maxForwardSpeed, world.motor.movement.gravity));
	}

	[Fact]
	public void UnderwaterViewSwitchesBlurAndFog() {
		var world = BlockWorldTests.LoadedFlatWorld();
		// The cell (32, 13, 32) must contain the camera, so value 15 there puts the view under
		// water.
		world.generator.UpdateBlock(V(32, 13, 32), 15, true);
		Scenes.Frames(1);
		Assert.True(world.effects.blur.enabled && world.effects.fog.enabled);
		world.generator.UpdateBlock(V(32, 13, 32), 0, true);
		Scenes.Frames(1);
		Assert.False(world.effects.blur.enabled || world.effects.fog.enabled);
	}

	[Fact]
	public void StickAndJumpDriveTheMotor() {
		var world = BlockWorldTests.LoadedFlatWorld();
		try {
			Globals.MoveForwards = 1;
			Input.SetButton("Jump", true);
			Scenes.Frames(2);
			// Forward 1 and Jump give the direction (0,0,1) and a jump, which moves the player
			// past the starting z of 32.
			Assert.Equal(V(0, 0, 1), world.motor.inputMoveDirection);
			Assert.True(world.motor.inputJump);
			Assert.True(world.player.transform.position.z > 32);
			// A half-tilted stick gives a quarter of the speed, and a diagonal never more than full.
			Globals.MoveForwards = 0.5f;
			Scenes.Frames(1);
			// A stick value of 0.5 yields magnitude 0.25, so the tilt is squared.
			Assert.Equal(0.25f, world.motor.inputMoveDirection.magnitude, 4);
			Globals.MoveForwards = Globals.MoveSideways = 1;
			Scenes.Frames(1);
			// Full forward plus full sideways is about 1.41 long, but the direction is held to 1.
			Assert.Equal(1f, world.motor.inputMoveDirection.magnitude, 4);
		} finally {
			Globals.MoveForwards = Globals.MoveSideways = 0;
		}
	}
}

public class ChunkRules {
	static Vector3 V(float x, float y, float z) => BlockWorldTests.V(x, y, z);

	// Two chunks side by side along x, meshed in the editor, then emptied.
	static Generator EmptyWorld() {
		var gen = Scenes.BuildBlockWorld(Generator.TerrainType.Flat, V(32, 64, 16)).generator;
		gen.GenerateWorld(true);
		// Clearing with true also removes the bottom layer, so both chunks end fully empty.
		for (int x = 0; x < 32; x++)
			for (int y = 0; y < 64; y++)
				for (int z = 0; z < 16; z++) gen.UpdateBlock(V(x, y, z), 0, true);
		return gen;
	}

	[Fact]
	public void ALoneBlockHasSixOutwardFacesAndHidesTheFacesItShares() {
		var gen = EmptyWorld();
		Chunk chunk = gen.chunkArray[0, 0, 0];
		gen.UpdateBlock(V(5, 20, 5), 1, true);
		chunk.BuildLandMesh();
		Mesh mesh = chunk.landMesh.GetComponent<MeshFilter>().mesh;
		Vector3[] v = mesh.vertices;
		int[] t = mesh.triangles;
		// One cube has 6 faces of 2 triangles with 3 indices each, giving 36.
		Assert.Equal(36, t.Length);
		for (int i = 0; i < t.Length; i += 3) {
			Vector3 a = v[t[i]], b = v[t[i + 1]], c = v[t[i + 2]];
			Vector3 e1 = b - a, e2 = c - a;
			// The cross product of two edges gives the triangle normal, and its dot with the
			// vector from the cube centre (5.5, 20.5, 5.5) to the triangle centre must be
			// positive, so every face winds outward.
			Vector3 normal = V(e1.y * e2.z - e1.z * e2.y, e1.z * e2.x - e1.x * e2.z, e1.x * e2.y - e1.y * e2.x);
			Vector3 outward = (a + b + c) / 3 - V(5.5f, 20.5f, 5.5f);
			Assert.True(normal.x * outward.x + normal.y * outward.y + normal.z * outward.z > 0);
		}
		gen.UpdateBlock(V(6, 20, 5), 2, true);
		chunk.BuildLandMesh();
		// A cube touching at x 6 hides the shared face on both cubes: 2 cubes times 5 faces times
		// 6 indices gives 60.
		Assert.Equal(60, chunk.landMesh.GetComponent<MeshFilter>().mesh.triangles.Length);
	}

	[Fact]
	public void UpdateBlockOnTheBorderRebuildsTheNeighbour() {
		var gen = EmptyWorld();
		gen.UpdateBlock(V(16, 20, 5), 1, true);
		gen.UpdateChunkLandMesh(V(1, 0, 0));
		// Cell (16, 20, 5) is the first column of chunk (1,0,0), and a lone cube there has 24
		// vertices, 4 per face.
		Assert.Equal(24, BlockWorldTests.Vertices(gen.chunkArray[1, 0, 0].landMesh));
		int meshes = BlockWorldTests.Meshes();
		// Writing 1 at (15, 20, 5), the last column of chunk (0,0,0), must also rebuild chunk
		// (1,0,0).
		gen.chunkArray[0, 0, 0].UpdateBlock(new[] { V(15.5f, 20.5f, 5.5f), V(1, 0, 0) });
		Assert.Equal(1, gen.GetBlock(V(15, 20, 5)));
		// The rebuilt meshes replace the old ones.
		Assert.Equal(meshes, BlockWorldTests.Meshes());
		// Each cube loses its shared face, leaving 5 faces times 4 vertices, 20 in each chunk.
		Assert.Equal(20, BlockWorldTests.Vertices(gen.chunkArray[1, 0, 0].landMesh));
		Assert.Equal(20, BlockWorldTests.Vertices(gen.chunkArray[0, 0, 0].landMesh));
	}
}
