using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class CubeFieldTests {
	/// <summary>
	/// Clicks cast straight down onto the field.
	/// </summary>
	static readonly Vector3 Down = new Vector3(0, -1, 0);

	[Fact]
	public void TerrainGeneratorLays95By95CubesOnTheGrid() {
		Scenes.BuildCubeField();
		Scenes.Frames(1);
		var cubes = UnityEngine.Object.FindObjectsOfType<TakeGrass>();
		Assert.Equal(95 * 95, cubes.Length);
		Assert.All(cubes, c => Assert.InRange(c.transform.position.x, -100, -6));
		Assert.True(cubes[0].transform.position != cubes[95 * 95 - 1].transform.position);
		var r = cubes[0].transform.rotation;
		Assert.Equal((0f, 0f, 0f, 1f), (r.x, r.y, r.z, r.w));
	}

	[Fact]
	public void MapTextureRemapsTheCubeUVsOntoTheAtlas() {
		var field = Scenes.BuildCubeField();
		Scenes.Frames(1);
		Vector2[] uv = field.dirtCube.GetComponent<MeshFilter>().mesh.uv;
		// UVs 1, 5 and 21 of the dirt cube's mesh must land on thirds of the atlas.
		Assert.Equal(new Vector2(0.333f, 0f), uv[1]);
		Assert.Equal(new Vector2(0.666f, 0.333f), uv[5]);
		Assert.Equal(new Vector2(1f, 0.666f), uv[21]);
	}

	[Fact]
	public void MapTextureLeavesAMeshWithout24UVsAndLogs() {
		Scenes.BuildCubeField();
		var odd = new GameObject("Odd");
		var mesh = odd.AddComponent<MeshFilter>().mesh = new Mesh { uv = new Vector2[4] };
		odd.AddComponent<MapTexture>();
		var output = new StringWriter();
		// Debug.Log writes through Console, so capturing Console's output catches the log message.
		Console.SetOut(output);
		Scenes.Frames(1);
		// Restores a writer to standard output so later tests still print.
		Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
		Assert.Contains("Attach To Cube", output.ToString());
		Assert.All(mesh.uv, v => Assert.Equal(new Vector2(0, 0), v));
	}

	[Fact]
	public void ClickingACubeRemovesItAndCountsDirtAndGrass() {
		var field = Scenes.BuildCubeField();
		Scenes.Frames(1);
		int dirt = MasterBlockCounter.dirtblock, grass = MasterBlockCounter.grassblock, both = MasterBlockCounter.dirtgrassblock;
		// The assertions below expect these three clicks to remove one grass cube, the dirt cube
		// and the dwg cube, one count each.
		var grassCube = Scenes.Click(new Vector3(-50, 200, -50), Down);
		Scenes.Click(new Vector3(0, 10, 0), Down);
		Scenes.Click(new Vector3(2, 10, 0), Down);
		Scenes.Frames(1);
		Assert.Equal((dirt + 1, grass + 1, both + 1), (MasterBlockCounter.dirtblock, MasterBlockCounter.grassblock, MasterBlockCounter.dirtgrassblock));
		Assert.Equal(95 * 95 - 1, UnityEngine.Object.FindObjectsOfType<TakeGrass>().Length);
		Assert.False(grassCube.activeInHierarchy || field.dirtCube.activeInHierarchy || field.dwgCube.activeInHierarchy);
	}

	[Fact]
	public void CounterShowsTheThreeCounts() {
		Scenes.BuildCubeField();
		MasterBlockCounter.dirtblock = 3;
		MasterBlockCounter.grassblock = 5;
		MasterBlockCounter.dirtgrassblock = 7;
		Scenes.Frames(1);
		// GUI.labels holds the last frame's labels in drawing order.
		Assert.Equal(new[] { "Dirt Blocks: 3", "Grass Blocks: 5", "Dirt & Grass Blocks: 7" }, GUI.labels);
	}
}
