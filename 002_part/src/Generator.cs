/*
 * Builds a voxel world as one flat array of block ids, fills it with noise-based or flat terrain,
 * water, springs and trees, and splits it into Chunk objects that each get a reference back to
 * this generator. GenerateWorld must run before Update does anything, because Update returns early
 * while chunkArray is null. Update queues chunks near a centre point and builds one per tick,
 * centring on the world middle while loading and on the player afterwards. GenerateTexture packs
 * the terrain textures into one square atlas. Block ids 11 to 20 count as liquid for the player
 * and camera checks.
 */
using UnityEngine;
using System.Collections;

public class Generator : MonoBehaviour {

	private Vector3 centerPosition;

	public  enum TerrainType
    {
		Hills,
		Flat
	}
	public TerrainType terrainType;
	/// <summary>
	/// Flat block store indexed as x + sizeX*y + sizeX*sizeY*z; 0 is empty, and GetBlock reports -1
	/// for any cell outside it.
	/// </summary>
	private int[]	worldData;

	/// <summary>
	/// Scales the coordinates fed to the lowest-frequency noise layer; set anew each Hills
	/// generation to a value between 0.001 and 0.006.
	/// </summary>
	private float   seed;

	public Chunk worldChunkPrefab;

	[HideInInspector]
	public Vector3 chunkAmount = new Vector3(16, 4, 16);			// Amount of maximum chunks in each axis.

	public bool generateOnStart = true;				// Generate world on start/play?

	public Vector3 worldSize = new Vector3(256, 64, 256);			// How large the world is made.
	public Vector3 chunkBlockAmount = new Vector3(16, 64, 16);		// Size*Size*Size = how many blocks in each chunk.

	public Chunk[, ,] chunkArray;

    public LoadingScreen loadingScreen;

    /// <summary>
    /// FIFO queue of chunks that Update activates and meshes one at a time.
    /// </summary>
    private ArrayList chunkGenQueue = new ArrayList();
	private bool loading = true;

    public TreeProperties treeProperties;
    [System.Serializable]
	public class TreeProperties
    {
		public bool spawnTrees = true;
		public int radius = 4;
		public int height = 6;
		public int spawnChance = 2;
	}


    public Transform playerObj;
	public int viewRadius = 4;

	/// <summary>
	/// Starting at -10 makes the first Update pass both timer checks at once.
	/// </summary>
	private float lastChunkCheck = -10;
	private float lastChunkUpdate = -10;

	public Material mat_terrain;
	public Texture tex_terrain;

	[System.Serializable]
	public class TerrainTexture
    {
		public string name;
		[HideInInspector]
		public  Vector2 position;
		public  Texture2D texture;
	}
	public TerrainTexture[] textures = new TerrainTexture[1];
	public int tex_resolution = 32;
	/// <summary>
	/// Side length of the atlas grid in textures; GenerateTexture recomputes it.
	/// </summary>
	private int tex_squareRootRes = 1;

	private Vector3 curChunkPos;

	/// <summary>
	/// Queue size minus one, captured at the first chunk check while loading; the divisor for the
	/// loading progress.
	/// </summary>
	private int startingChunksToLoad;

	[System.Serializable]
	public class Bounds {
		public Transform north;
		public Transform south;
		public Transform east;
		public Transform west;
	}
	public  Bounds worldBounds;


	void Awake() {
		loadingScreen.text.text = "New World On Its Way";

		// Replaced by GenerateWorld, which uses half the height instead of the full height.
		centerPosition = new Vector3((int)worldSize.x / 2, (int)worldSize.y, (int)worldSize.z / 2);

		// Places the four boundary walls on the world edges, half a unit outside the block grid,
		// and sizes their colliders to span each edge at twice the world height.
		worldBounds.north.position	= new Vector3((int)worldSize.x / 2, (int)worldSize.y / 2, (int)worldSize.z - 0.5f);
		worldBounds.south.position 	= new Vector3((int)worldSize.x / 2, (int)worldSize.y / 2, -0.5f);
		worldBounds.east.position 	= new Vector3(-0.5f, (int)worldSize.y / 2, (int)worldSize.z / 2);
		worldBounds.west.position 	= new Vector3((int)worldSize.x - 0.5f, (int)worldSize.y / 2, (int)worldSize.z / 2);

		worldBounds.north.GetComponent<BoxCollider>().size = new Vector3((int)worldSize.x, (int)worldSize.y * 2, 1);
		worldBounds.south.GetComponent<BoxCollider>().size = new Vector3((int)worldSize.x, (int)worldSize.y * 2, 1);
		worldBounds.east.GetComponent<BoxCollider>().size  = new Vector3(1, (int)worldSize.y * 2, (int)worldSize.z);
		worldBounds.west.GetComponent<BoxCollider>().size  = new Vector3(1, (int)worldSize.y * 2, (int)worldSize.z);


		if (tex_terrain != null) {
			mat_terrain.mainTexture = tex_terrain;
		}
		if (mat_terrain.mainTexture == null) {
			Debug.LogWarning("Terrain texture not found. Select 'Generate Texture' under the Terrain Game Object.");
		}
	}

	/// <summary>
	/// Doubles the grid side until side squared holds every texture: 5 textures go 1, 2, 4, giving
	/// a 4x4 grid and a 128x128 atlas at resolution 32. Textures fill column by column, and each
	/// records its grid cell in position.
	/// </summary>
	public Texture2D GenerateTexture () {
		tex_squareRootRes = 1;
		while (textures.Length > Mathf.Pow(tex_squareRootRes, 2)) {
			tex_squareRootRes *= 2;
		}
		tex_terrain = null;												// resetTexture
		Texture2D atlas = new Texture2D(tex_resolution * tex_squareRootRes, tex_resolution * tex_squareRootRes);
		int cur = 0;
		for (int x = 0; x < tex_squareRootRes; x++) {
			for (int y = 0; y < tex_squareRootRes; y++) {						// texRes has to be same size as texture , otherwise only upper left will be in texture
				if (cur < textures.Length) {
					// Reads only the lower-left tex_resolution square of each source texture.
					Color[] col = textures[cur].texture.GetPixels(0, 0, tex_resolution, tex_resolution);
					atlas.SetPixels(x * tex_resolution, y * tex_resolution, tex_resolution, tex_resolution, col);
					textures[cur].position = new Vector2(x, y);
					cur++;
				} else {
					break;
				}
			}
		}
		atlas.Apply();
		// Tells the chunk prefab how many texture cells lie along each atlas side.
		worldChunkPrefab.textureSize = tex_squareRootRes;
		return(atlas);
	}

	public void ApplyTexture () {
		tex_terrain = Resources.Load("TerrainTexture") as Texture;
		mat_terrain.mainTexture = tex_terrain;
	}

	void Start() {
		if (generateOnStart) {
			GenerateWorld(false);
		}
	}

	public void GenerateWorld(bool inEditor) {
		// With the defaults this gives 256/16, 64/64, 256/16, that is 16 x 1 x 16 chunks.
		chunkAmount = new Vector3((worldSize.x / chunkBlockAmount.x), (worldSize.y / chunkBlockAmount.y), (worldSize.z / chunkBlockAmount.z));
		worldData = new int[Mathf.RoundToInt(worldSize.x * worldSize.y * worldSize.z)];
		centerPosition = new Vector3(worldSize.x/2, worldSize.y/2, worldSize.z/2);

		chunkArray = new Chunk[((int) chunkAmount.x), ((int) chunkAmount.y), ((int) chunkAmount.z)];

		loading = true;

		// Create terrain using simple perlin.
		if (terrainType == TerrainType.Hills) {
			// A block is solid where y is below the noise value divided by 1.5.
			seed = Random.Range(1f, 6f) / 1000;
			for (int x = 0; x < worldSize.x; x++) {
				// Stops one short of the top, so the highest layer is never filled here.
				for (int y = 0; y < worldSize.y - 1f; y++) {
					for (int z = 0; z < worldSize.z; z++) {
						if (y < Perlin(new Vector3(x, y, z)) / 1.5) {
							// Solid cells below y 8 get id 7; above that, the topmost solid cell
							// gets 1, a cell with a solid cell above gets 3, and one with three
							// solid cells above gets 2.
							if (y < 8) {
								UpdateBlock(new Vector3(x, y, z), 7, true);			// SAND
							} else {
								if (y + 1 < Perlin(new Vector3(x, y + 1, z)) / 1.5) {
									UpdateBlock(new Vector3(x, y, z), 3, true);		// GRASS
								} else {
									UpdateBlock(new Vector3(x, y, z), 1, true);		// STONE
								}
								if (y + 1 < Perlin(new Vector3(x, y + 1, z)) / 1.5 &&
									y + 2 < Perlin(new Vector3(x, y + 2, z)) / 1.5 &&
									y + 3 < Perlin(new Vector3(x, y + 3, z)) / 1.5) {
									UpdateBlock(new Vector3(x, y, z), 2, true);		// DIRT
								}
							}
						}
						// The bottom layer is set to id 7 whether or not the noise made it solid.
						if (y == 0) {
							UpdateBlock(new Vector3(x, y, z), 7, true);				// UNBREAKABLE
						}
					}
				}
			}
		}
		if (terrainType == TerrainType.Flat) {
			for (int x = 0; x < worldSize.x; x++) {
				for (int y = 0; y < worldSize.y; y++) {
					for (int z = 0; z < worldSize.z; z++) {
						// Flat worlds get id 2 from y 0 to 5, id 3 at y 6 and 7, id 1 at y 8, and
						// nothing above.
						if (y < 8 && y > 5)
							UpdateBlock(new Vector3(x, y, z), 3, true);		// GRASS
						if (y <= 5) {
							UpdateBlock(new Vector3(x, y, z), 2, true);			// DIRT
						}
						if (y == 8) {
							UpdateBlock(new Vector3(x, y, z), 1, true);			// STONE
						}
					}
				}
			}
		}

		// Fill low areas with water and add springs
		for (int x = 0; x < worldSize.x; x++) {
			for (int y = 0; y < worldSize.y; y++) {
				for (int z = 0; z < worldSize.z; z++) {
					// Any empty cell below y 7 becomes id 18.
					if (y < 7 && GetBlock(new Vector3(x, y, z)) == 0) {
						UpdateBlock(new Vector3(x, y, z), 18, true);									// ON LAND: WATER
					}
					// Random.Range(0, 1000) yields 0 to 999, so only 999 passes, about 1 cell in
					// 1000. The cell needs solid cells above and below and at least one empty
					// horizontal neighbour; cells outside the world read -1 and so count as
					// neither solid nor empty.
					if (y > 11 && Random.Range(0, 1000) > 998 && 
						GetBlock(new Vector3(x, y+1, z)) > 0 && GetBlock(new Vector3(x, y-1, z)) > 0 &&
						(GetBlock(new Vector3(x+1, y, z)) == 0 || GetBlock(new Vector3(x-1, y, z)) == 0 ||
							GetBlock(new Vector3(x, y, z+1)) == 0 || GetBlock(new Vector3(x, y, z-1)) == 0)) {
						UpdateBlock(new Vector3(x, y, z), 18, true);									// SPRING
					}
				}
			}
		}
		if (treeProperties.spawnTrees) {
			for (int x = 0; x < worldSize.x; x++) {
				for (int z = 0; z < worldSize.z; z++) {
					// Random.Range(1, 1000) yields 1 to 999; with spawnChance 2 only 999 passes,
					// so about one column in 999 tries for a tree.
					if (Random.Range(1, 1000) > 1000 - treeProperties.spawnChance) {
						int curMaxHeight = -1;
						// Scans down from the top to y 11 for the first id 1 block and plants on
						// the cell above it; a column with none gets no tree.
						for (int y = (int) worldSize.y - 1; y > 10; y--) {					// Find highest stone block
							if (GetBlock(new Vector3(x, y, z)) == 1) {
								curMaxHeight = y + 1;
								break;
							}
						}
						if (curMaxHeight != -1) {
							PlantTree(x, curMaxHeight, z);
						}
					}
				}
			}
		}
		// Generate Land
		int cur = 0;
		for (int cx = 0; cx < chunkAmount.x; cx++) {
			for (int cy = 0; cy < chunkAmount.y; cy++) {
				for (int cz = 0; cz < chunkAmount.z; cz++) {
					// Chunks are spaced by their block size times the prefab scale, so the chunk
					// grid lines up with block coordinates at scale 1.
					Chunk chunk = (Chunk)Instantiate(worldChunkPrefab, new Vector3(cx * chunkBlockAmount.x * worldChunkPrefab.transform.localScale.x, cy * chunkBlockAmount.y * worldChunkPrefab.transform.localScale.y, cz * chunkBlockAmount.z * worldChunkPrefab.transform.localScale.z), Quaternion.identity);
					chunkArray[cx, cy, cz] = chunk;
					chunk.name = cx + " " + cy + " " + cz + " " + cur;
					chunk.generator = this;
					chunk.blockSize = chunkBlockAmount;
					chunk.position = new Vector3(cx, cy, cz);
					chunk.playerObj = playerObj;
					// In the editor each chunk is built at once; at play time it stays unbuilt
					// until Update queues it.
					if (inEditor) {
						chunk.OnInstantiate();
						chunk.gameObject.SetActive(true);
						chunk.BuildLandMesh();
						chunk.BuildLiquidMesh();
						chunk.generated = true;
					}
					cur++;
				}
			}
		}
	}

	/// <summary>
	/// Lists the points of a box around pos without reading world data, covering size+1 points on
	/// each axis. For pos (10.3, 5.6, 4) and size (1, 2, 1) it starts at (9.5, 5.5, 3.5) and
	/// returns 2*3*2 = 12 points.
	/// </summary>
	public ArrayList TestPlayerPosition(Vector3 pos, Vector3 size) {
		Vector3 blockPos = new Vector3(
			Mathf.RoundToInt(pos.x) - size.x / 2,
			Mathf.RoundToInt(pos.y) - 0.5f,
			Mathf.RoundToInt(pos.z) - size.z / 2
		);
		Vector3 newSize = new Vector3(
			Mathf.RoundToInt(size.x),
			Mathf.RoundToInt(size.y),
			Mathf.RoundToInt(size.z)
		);
		ArrayList spaces = new ArrayList();
		for (int x = 0; x < newSize.x + 1; x++) {
			for (int y = 0; y < newSize.y + 1; y++) {
				for (int z = 0; z < newSize.z + 1; z++) {
					spaces.Add(new Vector3(blockPos.x + x, blockPos.y + y, blockPos.z + z));
				}
			}
		}
		return(spaces);
	}

	/// <summary>
	/// Uses the same box origin as TestPlayerPosition but covers only size cells per axis,
	/// truncating each coordinate to int, and returns true on the first cell with an id from 11 to
	/// 20.
	/// </summary>
	public bool PlayerBouyancy(Vector3 pos, Vector3 size) {
		Vector3 blockPos = new Vector3(
			Mathf.RoundToInt(pos.x) - size.x / 2,
			Mathf.RoundToInt(pos.y) - 0.5f,
			Mathf.RoundToInt(pos.z) - size.z / 2
		);
		Vector3 newSize = new Vector3(
			Mathf.RoundToInt(size.x),
			Mathf.RoundToInt(size.y),
			Mathf.RoundToInt(size.z)
		);
		for (int x = 0; x < newSize.x; x++) {
			for (int y = 0; y < newSize.y; y++) {
				for (int z = 0; z < newSize.z; z++) {
					if (GetBlock(new Vector3((int) blockPos.x + x, (int) blockPos.y + y, (int) blockPos.z + z)) >= 11 &&
						GetBlock(new Vector3((int) blockPos.x + x, (int) blockPos.y + y, (int) blockPos.z + z)) <= 20) {
						return (true);
					}
				}
			}
		}
		return(false);
	}

	/// <summary>
	/// Rounds to the nearest cell, so anything outside the world reads -1 and never counts as
	/// liquid.
	/// </summary>
	public bool CameraWater(Vector3 pos) {
		Vector3 newPos = new Vector3(
			Mathf.RoundToInt(pos.x),
			Mathf.RoundToInt(pos.y),
			Mathf.RoundToInt(pos.z)
		);
		if (GetBlock(newPos) >= 11 && GetBlock(newPos) <= 20) {
			return(true);
		}
		return(false);
	}

	/// <summary>
	/// Example with a 256x64x256 world: (1, 2, 3) maps to 1 + 256*2 + 256*64*3 = 49665.
	/// </summary>
	public int GetBlock (Vector3 pos) {
		if (pos.x < worldSize.x && pos.x >= 0 && pos.y < worldSize.y && pos.y >= 0 && pos.z < worldSize.z && pos.z >= 0) {
			return(worldData[Mathf.RoundToInt(pos.x + worldSize.x * pos.y + worldSize.x * worldSize.y * pos.z)]);
		}
		return(-1);
	}

	/// <summary>
	/// Writes outside the world are silently dropped; non-creation edits also refuse y 0, so only
	/// generation can change the bottom layer.
	/// </summary>
	public void UpdateBlock (Vector3 pos, int blockIndex, bool creation) {
		if (creation == true) {
			if (pos.x < worldSize.x && pos.x >= 0 &&
				pos.y < worldSize.y && pos.y >= 0 &&
				pos.z < worldSize.z && pos.z >= 0) {
				worldData[Mathf.RoundToInt(pos.x + worldSize.x * pos.y + worldSize.x * worldSize.y * pos.z)] = blockIndex;
			}
		} else {
			if (pos.x < worldSize.x && pos.x >= 0 &&
				pos.y < worldSize.y && pos.y >= 1 &&
				pos.z < worldSize.z && pos.z >= 0) {
				worldData[Mathf.RoundToInt(pos.x + worldSize.x * pos.y + worldSize.x * worldSize.y * pos.z)] = blockIndex;
			}
		}
	}

	/// <summary>
	/// Takes chunk coordinates, not block coordinates; out-of-range positions are ignored.
	/// </summary>
	public void UpdateChunkLandMesh (Vector3 pos) {
		if ((int) pos.x < (int) chunkAmount.x && (int) pos.x >= 0 &&
			(int) pos.y < (int) chunkAmount.y && (int) pos.y >= 0 &&
			(int) pos.z < (int) chunkAmount.z && (int) pos.z >= 0) {
			chunkArray[((int) pos.x), ((int) pos.y), ((int) pos.z)].BuildLandMesh();
		}
	}

	public void UpdateChunkLiquidMesh (Vector3 pos) {
		if ((int) pos.x < (int) chunkAmount.x && (int) pos.x >= 0 &&
			(int) pos.y < (int) chunkAmount.y && (int) pos.y >= 0 &&
			(int) pos.z < (int) chunkAmount.z && (int) pos.z >= 0) {
			chunkArray[((int) pos.x), ((int) pos.y), ((int) pos.z)].BuildLiquidMesh();
		}
	}

	void Update() {
		// Nothing to stream until GenerateWorld has made the chunks.
		if (chunkArray == null) {
			return;
		}
		// Every 0.1 s, compares each chunk's centre with centerPosition; with viewRadius 4 and
		// 16-block chunks the reach is 64 units.
		if (Time.time > lastChunkCheck + 0.1f) {
			loadingScreen.text.text = "New World On Its Way";

			for (int x = 0; x < chunkAmount.x; x++) {
				for (int y = 0; y < chunkAmount.y; y++) {
					for (int z = 0; z < chunkAmount.z; z++) {
						curChunkPos = chunkArray[x, y, z].myTransform.position;
						if (Vector3.Distance(new Vector3(curChunkPos.x + (int) chunkBlockAmount.x / 2, curChunkPos.y + (int) chunkBlockAmount.y / 2, curChunkPos.z + (int) chunkBlockAmount.z / 2), centerPosition) < viewRadius * chunkBlockAmount.x) {
							if (chunkArray[x, y, z].generated == false) {
								chunkGenQueue.Add(chunkArray[x, y, z]);
								// Marked generated as soon as it is queued, so later checks do not
								// queue it twice.
								chunkArray[x, y, z].generated = true;
							}
						}  else {
							// Chunks out of range are degenerated on every check, whatever their
							// state.
							chunkArray[x, y, z].Degenerate();
						}
					}
				}
			}
			if (loading == true && startingChunksToLoad == 0) {
				startingChunksToLoad = (chunkGenQueue.Count - 1);
			}
			lastChunkCheck = Time.time;
		}
		// Builds at most one queued chunk every 0.02 s, spreading mesh work over many frames.
		if (Time.time > lastChunkUpdate + 0.02f) {
			if (chunkGenQueue.Count > 0) {
				(chunkGenQueue[0] as Chunk).gameObject.SetActive(true);
				(chunkGenQueue[0] as Chunk).BuildLandMesh();
				(chunkGenQueue[0] as Chunk).BuildLiquidMesh();
				(chunkGenQueue[0] as Chunk).generated = true;
				chunkGenQueue.RemoveAt(0);
			} else {
				// Done loading start chunks
				loading = false;
			}
			lastChunkUpdate = Time.time;

		}

		if (loading) {
			centerPosition = new Vector3(worldSize.x / 2, worldSize.y / 2, worldSize.z /2);
			// Example: 10 chunks queued at first gives a divisor of 9; with 5 still queued
			// progress is 1 - 4/9, about 0.56, and it reaches 1 when one is left.
			loadingScreen.curProgress = 1f - ((float) (chunkGenQueue.Count - 1) / startingChunksToLoad);
		} else {
			centerPosition = playerObj.position;
		}
	}

	/// <summary>
	/// Leaves fill a sphere of the given radius centred height+3 above the base, clipped to the
	/// world; the trunk then runs from the base up height*2 cells, overwriting leaves. With height
	/// 6 and radius 4 the centre is 9 above the base and the trunk tops out at 12.
	/// </summary>
	private void PlantTree (int x2, int y2, int z2) {
		for (int x = x2 - treeProperties.radius; x <= x2 + treeProperties.radius; x++) {
			for (int y = y2 + (treeProperties.height + 3) - treeProperties.radius; y <= y2 + (treeProperties.height + 3) + treeProperties.radius; y++) {
				for (int z = z2 - treeProperties.radius; z <= z2 + treeProperties.radius; z++) {
					if (Vector3.Distance(new Vector3(x2, y2 + (treeProperties.height + 3), z2), new Vector3(x, y, z)) <= treeProperties.radius &&
						 x >= 0 && x <= worldSize.x - 1 && y >= 0 && y <= worldSize.y - 1 && z >= 0 && z <= worldSize.z - 1) {
						UpdateBlock(new Vector3(x, y, z), 4, true);						// Leaves
					}
				}
			}
		}
		// Trunk cells above the world are dropped by UpdateBlock's bounds check.
		for (int y = 0; y <= treeProperties.height * 2; y++) {
			UpdateBlock(new Vector3(x2, y2 + y, z2), 5, true);							// Trunk
		}
	}

	// Terrain generation methods
	private float Perlin(Vector3 pos) {
		float generatedPerlin = 0;
		// Sums three noise layers weighted 64, 16 and 2; the seeded layer dominates the terrain
		// height.
		generatedPerlin = PerlinSimplexNoise.noise(pos.x * seed, pos.y * seed, pos.z * seed) * 64;
		generatedPerlin = generatedPerlin + PerlinSimplexNoise.noise(pos.x * 0.03f, pos.y * 0.05f, pos.z * 0.03f) * 16;
		generatedPerlin = generatedPerlin + PerlinSimplexNoise.noise(pos.x * 0.02f, pos.y * 0.02f, pos.z * 0.02f) * 2;
		return(generatedPerlin);
	}
	private float PerlinCaves(Vector3 pos) {
		float genperlin = 0;
		// Sums two noise layers weighted 16 and 8, the first scaled by the same seed as Perlin.
		genperlin = PerlinSimplexNoise.noise(pos.x * seed, pos.y * seed, pos.z * seed) * 16;
		genperlin = genperlin + PerlinSimplexNoise.noise(pos.x * 0.03f, pos.y * 0.05f, pos.z * 0.03f) * 8;
		return(genperlin);
	}
}
