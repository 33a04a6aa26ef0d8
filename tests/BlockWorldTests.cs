/*
 * Xunit tests that build a block world through Scenes, step frames and then check what the
 * Generator produced: world bounds, the chunk grid, block columns, the texture atlas, chunk
 * meshing and streaming, and the loading screen handing over to the player. BlockWorldTests also
 * supplies the helpers V, LoadedFlatWorld, Vertices and Meshes, which the other test classes
 * reuse. GeneratorRules checks the lookup rules: flat layers, reads outside the world, the liquid
 * value range, the cells under the player box and atlas sizing. Most tests call Scenes.Frames or
 * Scenes.Load before reading state, because the world only appears after frames run.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class BlockWorldTests {
	public static Vector3 V(float x, float y, float z) => new Vector3(x, y, z);

	/// <summary>
	/// Builds a 64 by 64 by 64 flat world and runs Scenes.Load, so the player is active before a
	/// test reads blocks.
	/// </summary>
	public static Scenes.BlockWorld LoadedFlatWorld() {
		var world = Scenes.BuildBlockWorld(Generator.TerrainType.Flat, V(64, 64, 64));
		Scenes.Load(world);
		return world;
	}

	/// <summary>
	/// Reads 0 when the filter has no mesh, so chunks that have not been meshed count as empty.
	/// </summary>
	public static int Vertices(GameObject part) => part.GetComponent<MeshFilter>().mesh?.vertices.Length ?? 0;

	/// <summary>
	/// Counts every Mesh Unity holds, loaded or not; tests compare this count across frames to
	/// check that replaced meshes are freed and do not pile up.
	/// </summary>
	public static int Meshes() => Resources.FindObjectsOfTypeAll<Mesh>().Length;

	[Fact]
	public void AwakeAndStartGenerateTheWorld() {
		var world = Scenes.BuildBlockWorld(Generator.TerrainType.Hills, V(64, 64, 64));
		var gen = world.generator;
		Scenes.Frames(1);
		Assert.Equal("New World On Its Way", world.loadingScreen.text.text);
		// For a 64-wide world the north wall sits at the centre in x and y and just past the far z
		// edge at 63.5, and the east wall sits at x -0.5, just before the first column.
		Assert.Equal(V(32, 32, 63.5f), gen.worldBounds.north.position);
		Assert.Equal(V(-0.5f, 32, 32), gen.worldBounds.east.position);
		// The west wall is 1 thick, twice the world height (128) and as deep as the world (64).
		Assert.Equal(V(1, 128, 64), gen.worldBounds.west.GetComponent<BoxCollider>().size);
		// 64 by 64 yields 16 distinct chunks, which fits chunks 16 cells wide in x and z with a
		// single layer in y.
		Assert.Equal(16, gen.chunkArray.Cast<Chunk>().Distinct().Count(c => c != null));
		var heights = new System.Collections.Generic.HashSet<int>();
		for (int x = 0; x < 64; x++) {
			for (int z = 0; z < 64; z++) {
				Assert.Equal(7, gen.GetBlock(V(x, 0, z)));
				for (int y = 1; y < 7; y++) Assert.NotEqual(0, gen.GetBlock(V(x, y, z)));
				// The top of each column is found by walking down from y 63 to the first non-zero
				// cell.
				int top = 63;
				while (gen.GetBlock(V(x, top, z)) == 0) top--;
				heights.Add(top);
			}
		}
		// Hills terrain must give more than three distinct top heights across the columns.
		Assert.True(heights.Count > 3);
	}

	[Fact]
	public void TheAtlasGivesEachTextureACellAndTheMaterialTheResource() {
		var gen = Scenes.BuildBlockWorld(Generator.TerrainType.Flat, V(32, 64, 32)).generator;
		// Eight textures need a side of 4, because a side of 2 holds only 4 cells.
		Assert.Equal(4, gen.worldChunkPrefab.textureSize);
		Assert.Equal(8, gen.textures.Select(t => t.position).Distinct().Count());
		Assert.All(gen.textures, t => Assert.InRange(t.position.x, 0, 3));
		Assert.Same(Resources.Load("TerrainTexture"), gen.mat_terrain.mainTexture);
	}

	[Fact]
	public void ChunksNearTheCentreAreMeshedOneAtATimeAndFarOnesSwitchedOff() {
		var world = Scenes.BuildBlockWorld(Generator.TerrainType.Flat, V(160, 64, 160));
		var gen = world.generator;
		Scenes.Frames(1);
		// After one frame exactly one chunk has land vertices, so chunks are meshed one at a time.
		Assert.Equal(1, gen.chunkArray.Cast<Chunk>().Count(c => Vertices(c.landMesh) > 0));
		Scenes.Load(world);
		Assert.Equal(1f, world.loadingScreen.curProgress);
		// Chunk (0,0,0) is far from the centre of a 160-wide world and gets switched off, while
		// chunk (5,0,5) holds the centre at 80 (80 / 16 = 5).
		Assert.False(gen.chunkArray[0, 0, 0].gameObject.activeInHierarchy);
		Chunk centre = gen.chunkArray[5, 0, 5];
		Assert.True(centre.gameObject.activeInHierarchy);
		Mesh land = centre.landMesh.GetComponent<MeshFilter>().mesh;
		Assert.True(land.vertices.Length > 0);
		Assert.Equal(land.vertices.Length, land.uv.Length);
		// The collider uses the same mesh that is drawn.
		Assert.Same(land, centre.landMesh.GetComponent<MeshCollider>().sharedMesh);
		Assert.NotNull(centre.liquidMesh.GetComponent<MeshFilter>().mesh);
		// Each scan switches the far chunks off again; the meshes they drop are freed.
		Scenes.Frames(10);
		int meshes = Meshes();
		Scenes.Frames(10);
		Assert.Equal(meshes, Meshes());
	}

	[Fact]
	public void StreamingWaitsForAWorldGeneratedLater() {
		var world = Scenes.BuildBlockWorld(Generator.TerrainType.Flat, V(64, 64, 64));
		// With generateOnStart off, no chunk array exists after several frames, and streaming has
		// to wait rather than fail until GenerateWorld runs.
		world.generator.generateOnStart = false;
		Scenes.Frames(5);
		Assert.Null(world.generator.chunkArray);
		world.generator.GenerateWorld(false);
		Scenes.Load(world);
		Assert.True(world.player.activeInHierarchy);
	}

	[Fact]
	public void LoadingScreenHandsOverToThePlayerAboveTheCentre() {
		var world = LoadedFlatWorld();
		Assert.True(world.player.activeInHierarchy && world.playObjects.activeInHierarchy);
		// The player appears at the centre x and z (32), at y 12, four above the flat top block at
		// y 8.
		Assert.Equal(V(32, 12, 32), world.player.transform.position);
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<LoadingScreen>());
		// At full progress the bar is 200 wide.
		Assert.Equal(200, world.loadingScreen.loadingBar.sizeDelta.x);
	}

	[Fact]
	public void LoadingBarFollowsProgressAndThePlayerStandsAboveTheHighestBlock() {
		var world = Scenes.BuildBlockWorld(Generator.TerrainType.Flat, V(64, 64, 64));
		Scenes.Frames(1);
		// A block at y 30 becomes the highest block, so the player should end four above it, at y
		// 34 rather than 12.
		world.generator.UpdateBlock(V(32, 30, 32), 5, true);
		float last = -1;
		while (!world.player.activeInHierarchy) {
			Scenes.Frames(1);
			float progress = world.loadingScreen.curProgress;
			// Progress never goes down and never passes 1, and the bar width is always 200 times
			// the progress.
			Assert.InRange(progress, last, 1);
			Assert.Equal(200 * progress, world.loadingScreen.loadingBar.sizeDelta.x);
			last = progress;
		}
		Assert.Equal(V(32, 34, 32), world.player.transform.position);
	}

	[Fact]
	public void EditorBuildMeshesEveryChunkAtOnce() {
		var gen = Scenes.BuildBlockWorld(Generator.TerrainType.Flat, V(32, 64, 32)).generator;
		// Passing true meshes every chunk at once, without any frames.
		gen.GenerateWorld(true);
		Assert.All(gen.chunkArray.Cast<Chunk>(), c => Assert.True(c.generated && Vertices(c.landMesh) > 0));
	}
}

public class GeneratorRules {
	static Vector3 V(float x, float y, float z) => BlockWorldTests.V(x, y, z);

	[Fact]
	public void FlatWorldLayers() {
		var gen = BlockWorldTests.LoadedFlatWorld().generator;
		int[] column = Enumerable.Range(0, 10).Select(y => gen.GetBlock(V(10, y, 20))).ToArray();
		// From y 0 upward a flat column reads 2 six times, then 3 twice, then 1 at y 8, then 0.
		Assert.Equal(new[] { 2, 2, 2, 2, 2, 2, 3, 3, 1, 0 }, column);
	}

	[Fact]
	public void OutsideCellsReadMinusOneAndTheBottomLayerIsOnlyWrittenOnCreation() {
		var gen = BlockWorldTests.LoadedFlatWorld().generator;
		// Reading past the world in any axis (x -1, x 64, y 64) returns -1.
		Assert.Equal(new[] { -1, -1, -1 }, new[] { gen.GetBlock(V(-1, 0, 0)), gen.GetBlock(V(64, 5, 0)), gen.GetBlock(V(0, 64, 0)) });
		// When the last argument is false, y 0 keeps its 2 while y 1 takes the 5; only true
		// overwrites the bottom layer.
		gen.UpdateBlock(V(1, 0, 1), 5, false);
		gen.UpdateBlock(V(1, 1, 1), 5, false);
		Assert.Equal((2, 5), (gen.GetBlock(V(1, 0, 1)), gen.GetBlock(V(1, 1, 1))));
		gen.UpdateBlock(V(1, 0, 1), 5, true);
		Assert.Equal(5, gen.GetBlock(V(1, 0, 1)));
	}

	[Fact]
	public void OnlyValues11To20CountAsLiquid() {
		var gen = BlockWorldTests.LoadedFlatWorld().generator;
		foreach (int value in new[] { 10, 11, 20, 21 }) {
			gen.UpdateBlock(V(5, 20, 5), value, true);
			bool liquid = value >= 11 && value <= 20;
			// The camera point (5.4, 19.6, 4.6) must resolve to the written cell (5, 20, 5), as
			// nearest-integer rounding gives; 10 and 21 lie on either side of the liquid range.
			Assert.Equal(liquid, gen.PlayerBouyancy(V(5.6f, 20, 5.6f), V(1, 2, 1)));
			Assert.Equal(liquid, gen.CameraWater(V(5.4f, 19.6f, 4.6f)));
		}
	}

	[Fact]
	public void PlayerBoxListsTwelveCells() {
		var gen = BlockWorldTests.LoadedFlatWorld().generator;
		// A 1 by 2 by 1 box at (3.4, 5, 7.6) covers 2 cells in x, 3 in y and 2 in z, giving 12
		// cell centres from (2.5, 4.5, 7.5) to (3.5, 6.5, 8.5).
		var cells = gen.TestPlayerPosition(V(3.4f, 5, 7.6f), V(1, 2, 1)).Cast<Vector3>().ToArray();
		Assert.Equal(12, cells.Length);
		Assert.Contains(V(2.5f, 4.5f, 7.5f), cells);
		Assert.Contains(V(3.5f, 6.5f, 8.5f), cells);
	}

	[Fact]
	public void AtlasSideDoublesUntilEveryTextureFits() {
		var gen = Scenes.BuildBlockWorld(Generator.TerrainType.Flat, V(32, 64, 32)).generator;
		var all = gen.textures;
		gen.textures = all.Take(4).ToArray();
		// Four textures fit a side of 2, and a fifth doubles the side to 4.
		gen.GenerateTexture();
		Assert.Equal(2, gen.worldChunkPrefab.textureSize);
		gen.textures = all.Take(5).ToArray();
		gen.GenerateTexture();
		Assert.Equal(4, gen.worldChunkPrefab.textureSize);
		// Cells fill a column first: texture 3 lands at (0,3) and texture 4 starts column 1 at
		// (1,0).
		Assert.Equal(new[] { V(0, 0, 0), V(0, 3, 0), V(1, 0, 0) }, new[] { 0, 3, 4 }.Select(i => V(gen.textures[i].position.x, gen.textures[i].position.y, 0)));
	}
}
