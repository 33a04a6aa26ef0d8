/*
 * Builds each scene from an emptied Engine, wiring the components and prefabs that the game's
 * scripts read, and sends clicks and steps frames as a player would. The cube field gets a
 * grass-cube prefab for TerrainGenerator, plus one dirt cube and one dirt-and-grass cube. The
 * block world gets a chunk prefab, a Generator with its textures, walls and atlas, and a loading
 * screen. It also gets an inactive player that carries the motor, inventory and a camera with the
 * Pickaxe and the underwater effects. Each build starts with Engine.Reset, so a build discards the
 * previous scene.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The host's part: builds the two scenes that the scripts expect, as Unity would load them, and
/// does what the player's hands would. The tests build their scenes here too.
/// </summary>
public static class Scenes {
	/// <summary>
	/// Each frame adds this to Time.time, so 20 frames make one second.
	/// </summary>
	public const float FrameTime = 0.05f;
	/// <summary>
	/// Both the land mesh's layer and the pickaxe mask (1 &lt;&lt; 8 = 256) come from this value,
	/// so the two stay matched.
	/// </summary>
	public const int TerrainLayer = 8;

	public class CubeField {
		public TerrainGenerator terrain;
		public GameObject dirtCube, dwgCube;
	}

	public class BlockWorld {
		public Generator generator;
		public LoadingScreen loadingScreen;
		public GameObject player, camera, playObjects;
		public Pickaxe pickaxe;
		public Inventory inventory;
		public CameraUnderwaterEffects effects;
		public CharacterMotor motor;
		public PlayerPosition playerPosition;
	}

	/// <summary>
	/// Steps whole frames; each runs Awake and Start, then Update, then OnGUI, then pending
	/// destruction.
	/// </summary>
	public static void Frames(int count) {
		for (int i = 0; i < count; i++) Engine.RunFrame(FrameTime);
	}

	/// <summary>A click as Unity turns it into OnMouseDown: on the collider that a ray meets first.</summary>
	public static GameObject Click(Vector3 from, Vector3 direction) {
		// The ray checks every layer (~0) out to 1000 units. OnMouseDown goes to every behaviour
		// on the hit object, and only if that object is active.
		if (!Physics.Raycast(from, direction, out RaycastHit hit, 1000, ~0)) return null;
		hit.transform.gameObject.SendMessage("OnMouseDown");
		return hit.transform.gameObject;
	}

	// ---- Part 001: the cube field ----

	public static CubeField BuildCubeField() {
		// Empties the scene and resets time, input and GUI labels.
		Engine.Reset();
		// The grass cube becomes a prefab. Once out of the scene it runs no messages and
		// FindObjectsOfType does not count it.
		var prefab = Cube("Grass Cube", Vector3.zero);
		prefab.AddComponent<TakeGrass>();
		Engine.MakePrefab(prefab);
		var field = new CubeField();
		field.terrain = new GameObject("Terrain").AddComponent<TerrainGenerator>();
		field.terrain.terraincube = prefab;
		new GameObject("Block Counter").AddComponent<MasterBlockCounter>();
		// The two hand-placed cubes sit at x 0 and x 2, with one unit of gap between them.
		field.dirtCube = Cube("Dirt Cube", new Vector3(0, 0, 0));
		field.dirtCube.AddComponent<TakeDirt>();
		field.dwgCube = Cube("Dirt & Grass Cube", new Vector3(2, 0, 0));
		field.dwgCube.AddComponent<TakeDWG>();
		return field;
	}

	// Unity's default cube: 24 vertices, four a face, each face with the whole texture.
	public static Mesh CubeMesh() {
		// face / 2 picks the axis, and an even face gets the + side. For face 0, corner 3 gives a
		// = b = 0.5, so the vertex is (0.5, 0.5, 0.5) with uv (1, 1).
		var vertices = new Vector3[24];
		var uv = new Vector2[24];
		for (int face = 0; face < 6; face++) {
			int axis = face / 2;
			float side = face % 2 == 0 ? 0.5f : -0.5f;
			for (int corner = 0; corner < 4; corner++) {
				float a = corner % 2 - 0.5f, b = corner / 2 - 0.5f;
				vertices[face * 4 + corner] = axis == 0 ? new Vector3(side, a, b) : axis == 1 ? new Vector3(a, side, b) : new Vector3(a, b, side);
				uv[face * 4 + corner] = new Vector2(corner % 2, corner / 2);
			}
		}
		return new Mesh { vertices = vertices, uv = uv };
	}

	/// <summary>
	/// The BoxCollider lets Click's ray hit the cube, and MapTexture handles its faces.
	/// </summary>
	static GameObject Cube(string name, Vector3 position) {
		var cube = new GameObject(name);
		cube.transform.position = position;
		cube.AddComponent<MeshFilter>().mesh = CubeMesh();
		cube.AddComponent<BoxCollider>();
		cube.AddComponent<MapTexture>();
		return cube;
	}

	// ---- Part 002: the block world ----

	static Chunk.Block Block(string name, int up, int down, int side) =>
		new Chunk.Block { name = name, up = up, down = down, north = side, south = side, west = side, east = side };

	/// <summary>
	/// The parent is set before the position because the parent setter keeps local values. The
	/// world position given afterwards is then turned into a local one.
	/// </summary>
	static GameObject Child(string name, Transform parent, Vector3 localPosition) {
		var child = new GameObject(name);
		child.transform.parent = parent;
		child.transform.position = parent.position + localPosition;
		return child;
	}

	/// <summary>
	/// Each wall is only a BoxCollider; the generator gets the four transforms.
	/// </summary>
	static Transform Wall(string name) {
		var wall = new GameObject(name);
		wall.AddComponent<BoxCollider>();
		return wall.transform;
	}

	public static BlockWorld BuildBlockWorld(Generator.TerrainType terrainType, Vector3 worldSize) {
		Engine.Reset();
		var world = new BlockWorld();

		// The chunk prefab: a land mesh that the pickaxe's ray meets, and a liquid mesh.
		var chunkObject = new GameObject("Chunk");
		// The land mesh is on TerrainLayer and has a MeshCollider so the pickaxe's masked ray can
		// meet it. The liquid mesh gets no collider.
		var land = Child("landMesh", chunkObject.transform, Vector3.zero);
		land.layer = TerrainLayer;
		land.AddComponent<MeshFilter>();
		land.AddComponent<MeshCollider>();
		land.AddComponent<Renderer>();
		var liquid = Child("liquidMesh", chunkObject.transform, Vector3.zero);
		liquid.AddComponent<MeshFilter>();
		liquid.AddComponent<Renderer>();
		var chunk = chunkObject.AddComponent<Chunk>();
		chunk.landMesh = land;
		chunk.liquidMesh = liquid;
		// Block value v takes its faces from blocks[v - 1]; the numbers are terrain texture cells.
		chunk.blocks = new[] {
			Block("Stone", 0, 0, 0), Block("Dirt", 1, 1, 1), Block("Grass", 2, 1, 3), Block("Leaves", 4, 4, 4),
			Block("Trunk", 6, 6, 5), Block("Block 6", 0, 0, 0), Block("Sand", 7, 7, 7)
		};
		// The Generator is given the Chunk component. Instantiating a component copies its whole
		// hierarchy and returns the copy's own Chunk.
		Engine.MakePrefab(chunkObject);

		var generator = world.generator = new GameObject("Terrain").AddComponent<Generator>();
		generator.terrainType = terrainType;
		generator.worldSize = worldSize;
		generator.worldChunkPrefab = chunk;
		generator.treeProperties = new Generator.TreeProperties();
		generator.mat_terrain = new Material();
		string[] names = { "Stone", "Dirt", "Grass", "Grass Side", "Leaves", "Trunk", "Trunk Top", "Sand" };
		generator.textures = new Generator.TerrainTexture[names.Length];
		for (int i = 0; i < names.Length; i++) {
			// Blank placeholders for the art.
			generator.textures[i] = new Generator.TerrainTexture { name = names[i], texture = new Texture2D(generator.tex_resolution, generator.tex_resolution) };
		}
		// These four transforms are handed to the generator as worldBounds.
		generator.worldBounds = new Generator.Bounds { north = Wall("North"), south = Wall("South"), east = Wall("East"), west = Wall("West") };
		// The editor's "Generate Texture": the atlas is saved as the TerrainTexture resource.
		Resources.Store("TerrainTexture", generator.GenerateTexture());
		generator.ApplyTexture();

		var ui = new GameObject("Loading Screen");
		var loading = world.loadingScreen = ui.AddComponent<LoadingScreen>();
		loading.text = ui.AddComponent<Text>();
		loading.loadingBar = Child("Loading Bar", ui.transform, Vector3.zero).AddComponent<RectTransform>();
		loading.generator = generator;
		generator.loadingScreen = loading;
		world.playObjects = loading.PlayObjects = new GameObject("Play Objects");
		// Play Objects and the player start inactive, so Engine gives their behaviours no Awake,
		// Start or Update until they are switched on. Load waits for the player.
		world.playObjects.SetActive(false);

		var player = world.player = new GameObject("Player");
		player.SetActive(false);
		// The loading screen and the generator share one player transform.
		loading.player = generator.playerObj = player.transform;
		world.motor = player.AddComponent<CharacterMotor>();
		player.AddComponent<FPSControllerInput>();
		world.playerPosition = player.AddComponent<PlayerPosition>();
		world.playerPosition.gen = generator;
		world.playerPosition.playerMovement = world.motor;
		world.inventory = player.AddComponent<Inventory>();
		// Item 1 places nothing. Block value v uses blocks[v - 1], so item 2 places block 2, which
		// is Dirt, and item 3 places block 1, which is Stone.
		world.inventory.itemLibrary = new[] { new Inventory.Item { blockIndex = -1 }, new Inventory.Item { blockIndex = 2 }, new Inventory.Item { blockIndex = 1 } };

		// The camera is a child of the inactive player, so it and its scripts wake only with the
		// player.
		world.camera = Child("Camera", player.transform, new Vector3(0, 0.8f, 0));
		var pickaxe = world.pickaxe = world.camera.AddComponent<Pickaxe>();
		pickaxe.gen = generator;
		pickaxe.playerPositionScript = world.playerPosition;
		pickaxe.inventory = world.inventory;
		pickaxe.mask = 1 << TerrainLayer;
		// The marker cubes are not under the player, so they stay in the scene while the player is
		// inactive.
		pickaxe.removeCube = new GameObject("Remove Cube").transform;
		pickaxe.removeCube.gameObject.AddComponent<Renderer>();
		pickaxe.placementCube = new GameObject("Placement Cube").transform;
		pickaxe.placementCube.gameObject.AddComponent<Renderer>();
		var effects = world.effects = world.camera.AddComponent<CameraUnderwaterEffects>();
		effects.gen = generator;
		// Blur and fog are plain behaviours whose enabled flag stands for the effects. Program
		// reads blur.enabled.
		effects.blur = world.camera.AddComponent<MonoBehaviour>();
		effects.fog = world.camera.AddComponent<MonoBehaviour>();
		return world;
	}

	/// <summary>Runs frames until the loading screen has handed over to the player.</summary>
	public static void Load(BlockWorld world, int maxFrames = 1000) {
		// If the player never becomes active, Load returns quietly after maxFrames frames; 1000
		// frames is 50 s of game time.
		for (int i = 0; i < maxFrames && !world.player.activeInHierarchy; i++) Engine.RunFrame(FrameTime);
	}
}
