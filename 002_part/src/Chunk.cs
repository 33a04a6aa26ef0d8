/*
 * Builds and maintains one box-shaped section of a block world. Cells are read through
 * generator.GetBlock. Values 1–9 become a textured land mesh that also feeds a collider, and
 * values 11–20 become a separate, untextured liquid mesh whose corner heights follow the
 * neighbouring liquid values. Edits enter through UpdateBlock, which writes the cell through the
 * generator, asks the generator to rebuild any neighbouring section the cell touches, and then
 * rebuilds both meshes here. Every liquid build also queues the empty cells the water should flow
 * into, and Update drains that queue on a timer through SpreadWater and rebuilds the liquid mesh,
 * which queues the next step. OnInstantiate must run before any build, because the builds write to
 * the mesh filters and collider it caches.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// landMesh and liquidMesh must each carry a MeshFilter, and landMesh also a MeshCollider, because
/// OnInstantiate looks these up and every later build writes to them.
/// </summary>
public class Chunk : MonoBehaviour {
	//Script Handlers
	public Generator generator;
	//Chunk Values
	public Vector3 position;
	/// <summary>
	/// Cells per axis. Each component is truncated to int wherever it is used, so 16.9 builds 16
	/// cells along that axis.
	/// </summary>
	public Vector3 blockSize;
	public GameObject landMesh, liquidMesh;
	MeshCollider land_mc;
	MeshFilter land_mf;
	MeshFilter liquid_mf;

	public Texture terrainTexture;
	public Renderer myRenderer;
	[System.Serializable]
	public class Block{
		public string name;
		/// <summary>
		/// Each field picks the atlas tile for the face that looks the matching way: south for -z,
		/// north for +z, down for -y, up for +y, west for -x and east for +x, as BuildLandMesh
		/// reads them.
		/// </summary>
		public int up, down, north, south, west, east;
	}
	public bool waterSpreads = true;
	public float waterSpreadInterval = 0.8f;
	[HideInInspector]
	public int textureSize = 16;
	public Block[] blocks = new Block[1];
	/// <summary>
	/// Turns a liquid value into a surface height of (value - 10) / 10 of a block, so 20 reaches
	/// the top of the cell and 15 reaches halfway.
	/// </summary>
	int waterLevels = 10;
	[HideInInspector]
	public Transform myTransform;
	public Transform playerObj;
	[HideInInspector]
	public bool generated = false;
	Vector2 texturePosition;
	/// <summary>
	/// Holds WaterSpreadData entries. Every BuildLiquidMesh empties and refills it, and Update
	/// consumes it.
	/// </summary>
	public ArrayList spacesToFill = new ArrayList();
	/// <summary>
	/// Starting at -10 means that, with the default interval of 0.8, the very first Update already
	/// passes the timer test.
	/// </summary>
	float lastLiquidUpdate = -10f;
	/// <summary>
	/// Set while Update writes queued cells, so the liquid mesh is rebuilt only in an interval that
	/// actually filled something.
	/// </summary>
	bool updateflag = false;
	public class WaterSpreadData{
		public Vector3 spaceToFill;
		public int waterValue;
	}
	/// <summary>
	/// After each Add this is replaced with a new object, so every queued entry is a separate
	/// instance. Reusing one object would leave every list entry pointing at the last coordinate
	/// and value written.
	/// </summary>
	WaterSpreadData spreadData = new WaterSpreadData();

	
	/// <summary>
	/// Unity calls Start once before the first Update, so the component caches below are ready
	/// before Update can trigger BuildLiquidMesh.
	/// </summary>
	void Start () {
        OnInstantiate();
    }

    public void OnInstantiate()
    {
        // Every build, UpdateBlock and Degenerate use these cached references. Calling any of them
        // before this has run leaves the references null.
        myTransform = transform;
        land_mc = landMesh.GetComponent<MeshCollider>();
        land_mf = landMesh.GetComponent<MeshFilter>();
        liquid_mf = liquidMesh.GetComponent<MeshFilter>();
    }

    /// <summary>
    /// placementInfo[0] is a cell position offset by half a block, and placementInfo[1].x carries
    /// the new value. The generator is written first and the meshes are rebuilt afterwards, so
    /// GetBlock already returns the new value when the faces are rebuilt.
    /// </summary>
    public void UpdateBlock(Vector3[] placementInfo)
    {
        // Truncated to an int, so 3.7 writes the value 3.
        int blockValue = (int)placementInfo[1].x;

        // The write only happens when the truncated y is at least 1. For example, (int)0.9 - 0.5
        // gives -0.5 and is skipped, while (int)1.5 - 0.5 gives 0.5 and is written. When the write
        // is skipped, only the mesh rebuilds below run.
        if ((int)placementInfo[0].y - 0.5f > 0)
        {
			// Subtracting 0.5 before rounding turns the centred position into the integer cell: x
			// 47.5 becomes cell 47.
			generator.UpdateBlock(new Vector3(Mathf.RoundToInt(placementInfo[0].x - 0.5f), Mathf.RoundToInt(placementInfo[0].y - 0.5f), Mathf.RoundToInt(placementInfo[0].z - 0.5f)), blockValue, false);
        }

        // Local x is the cell minus this section's first cell. A value of blockSize - 1 (the last
        // layer here) or blockSize (one past it) rebuilds the +x neighbour, because its faces
        // border this cell. With blockSize 16 and position.x 2, cell 47 gives 47 - 32 = 15, so
        // section x 3 is rebuilt.
        if ((placementInfo[0].x - 0.5f) - (int)blockSize.x * position.x == (int)blockSize.x - 1f || (placementInfo[0].x - 0.5f) - (int)blockSize.x * position.x == (int)blockSize.x)
        {
            generator.UpdateChunkLandMesh(new Vector3(position.x + 1, position.y, position.z));
        }
        // A local x of 0 (the first layer here) or -1 (one before it) rebuilds the -x neighbour.
        // The next four tests do the same for y and z.
        if ((placementInfo[0].x - 0.5f) - (int)blockSize.x * position.x == 0f || (placementInfo[0].x - 0.5f) - (int)blockSize.x * position.x == -1f)
        {
            generator.UpdateChunkLandMesh(new Vector3(position.x - 1, position.y, position.z));
        }
        if ((placementInfo[0].y - 0.5f) - (int)blockSize.y * position.y == (int)blockSize.y - 1f || (placementInfo[0].y - 0.5f) - (int)blockSize.y * position.y == (int)blockSize.y)
        {
            generator.UpdateChunkLandMesh(new Vector3(position.x, position.y + 1, position.z));
        }
        if ((placementInfo[0].y - 0.5f) - (int)blockSize.y * position.y == 0f || (placementInfo[0].y - 0.5f) - (int)blockSize.y * position.y == -1f)
        {
            generator.UpdateChunkLandMesh(new Vector3(position.x, position.y - 1, position.z));
        }
        if ((placementInfo[0].z - 0.5f) - (int)blockSize.z * position.z == (int)blockSize.z - 1f || (placementInfo[0].z - 0.5f) - (int)blockSize.z * position.z == (int)blockSize.z)
        {
            generator.UpdateChunkLandMesh(new Vector3(position.x, position.y, position.z + 1));
        }
        if ((placementInfo[0].z - 0.5f) - (int)blockSize.z * position.z == 0f || (placementInfo[0].z - 0.5f) - (int)blockSize.z * position.z == -1f)
        {
            generator.UpdateChunkLandMesh(new Vector3(position.x, position.y, position.z - 1));
        }

		// The liquid mesh is rebuilt too, so the flow queue is worked out again against the edited
		// cell.
		BuildLandMesh();
		BuildLiquidMesh();
	}

	/// <summary>
	/// Called only from Update with whole-cell coordinates, so there is no half-block offset to
	/// remove. It uses the same border tests as UpdateBlock but rebuilds only the neighbours'
	/// liquid meshes. This section's own liquid mesh is rebuilt once by Update after all queued
	/// cells are written, not once per cell.
	/// </summary>
	void SpreadWater(Vector3 coord, int waterValue){
		generator.UpdateBlock(coord, waterValue, false);
		if((int)coord.x - (int)blockSize.x * position.x == (int)blockSize.x - 1f || (int)coord.x - (int)blockSize.x * position.x == (int)blockSize.x)
        {
            generator.UpdateChunkLiquidMesh(new Vector3(position.x + 1, position.y, position.z));
        }
        if ((int)coord.x - (int)blockSize.x * position.x == 0f || (int)coord.x - (int)blockSize.x * position.x == -1f)
        {
            generator.UpdateChunkLiquidMesh(new Vector3(position.x - 1, position.y, position.z));
        }
        if ((int)coord.y - (int)blockSize.y * position.y == (int)blockSize.y - 1f || (int)coord.y - (int)blockSize.y * position.y == (int)blockSize.y)
        {
			generator.UpdateChunkLiquidMesh(new Vector3(position.x, position.y + 1, position.z));
        }
        if ((int)coord.y - (int)blockSize.y * position.y == 0f || (int)coord.y - (int)blockSize.y * position.y == -1f)
        {
            generator.UpdateChunkLiquidMesh(new Vector3(position.x, position.y - 1, position.z));
        }
        if ((int)coord.z - (int)blockSize.z * position.z == (int)blockSize.z - 1f || (int)coord.z - (int)blockSize.z * position.z == (int)blockSize.z)
        {
            generator.UpdateChunkLiquidMesh(new Vector3(position.x, position.y, position.z + 1));
        }
        if ((int)coord.z - (int)blockSize.z * position.z == 0f || (int)coord.z - (int)blockSize.z * position.z == -1f)
        {
            generator.UpdateChunkLiquidMesh(new Vector3(position.x, position.y, position.z - 1));
        }
	}

	/// <summary>
	/// Visits every cell of the section in x, y, z order. Vertices are in local block units (0 to
	/// blockSize), so the mesh is placed by this object's transform, while the GetBlock lookups use
	/// world cells.
	/// </summary>
	public void BuildLandMesh(){
		int posX; int posY; int posZ;
		ArrayList vertices = new ArrayList();
		ArrayList UV = new ArrayList();
		ArrayList triangles = new ArrayList();
		
		for(int xCount = 0; xCount < (int)blockSize.x; xCount ++){
			for(int yCount = 0; yCount < (int)blockSize.y; yCount ++){
				for(int zCount = 0; zCount < (int)blockSize.z; zCount ++){
					posX = (int)(position.x * (int)blockSize.x) + xCount;
					posY = (int)(position.y * (int)blockSize.y) + yCount;
					posZ = (int)(position.z * (int)blockSize.z) + zCount;
					// Only values 1 to 9 produce land faces.
					if(generator.GetBlock(new Vector3(posX, posY, posZ)) > 0 && generator.GetBlock(new Vector3(posX, posY, posZ)) <= 9){
						// Index of the first vertex of the next quad. Each emitted face appends
						// four vertices and six indices that refer back to them, so this is raised
						// by 4 after every face.
						int vtCount = vertices.Count;
						
						#region Block Generation
						// The -z face is drawn only when the neighbour holds 0, 4, any value from
						// 10 to 20, 21 or 100. Any other neighbour hides it. The neighbour is read
						// through the generator, so it may lie in the next section, which is why
						// edits on a border rebuild that section too.
						if(generator.GetBlock(new Vector3(posX, posY, posZ - 1)) == 0 || (generator.GetBlock(new Vector3(posX, posY, posZ - 1)) >= 10 && generator.GetBlock(new Vector3(posX, posY, posZ - 1)) <= 20) || generator.GetBlock(new Vector3(posX, posY, posZ - 1)) == 4 || generator.GetBlock(new Vector3(posX, posY, posZ - 1)) == 100 || generator.GetBlock(new Vector3(posX, posY, posZ - 1)) == 21){
							vertices.Add(new Vector3(xCount, yCount, zCount));
							vertices.Add(new Vector3(xCount + 1, yCount + 1, zCount));
							vertices.Add(new Vector3(xCount + 1, yCount, zCount));
							vertices.Add(new Vector3(xCount, yCount + 1, zCount));
							// Scans blocks for the entry at index value - 1 and takes its south
							// tile. The four UVs follow the same corner order as the four vertices
							// above.
							for(int i = 0; i < blocks.Length;i ++){
								if(generator.GetBlock(new Vector3(posX, posY, posZ)) - 1 == i){
									texturePosition = generator.textures[blocks[i].south].position;
									UV.Add(new Vector2(texturePosition.x / textureSize, texturePosition.y / textureSize));
									UV.Add(new Vector2((texturePosition.x + 1) / textureSize, (texturePosition.y + 1) / textureSize));
									UV.Add(new Vector2((texturePosition.x + 1) / textureSize, texturePosition.y / textureSize));
									UV.Add(new Vector2(texturePosition.x  / textureSize, (texturePosition.y + 1) / textureSize));
									break;
								}
							}
							
							// Two triangles, 0-1-2 and 0-3-1. Unity treats clockwise-wound
							// triangles as front faces, so the index order of each face decides
							// which side is visible. Swapping two indices would make the face show
							// only from inside the cell.
							triangles.Add(vtCount);
							triangles.Add(vtCount + 1);
							triangles.Add(vtCount + 2);
							triangles.Add(vtCount);
							triangles.Add(vtCount + 3);
							triangles.Add(vtCount + 1);
							vtCount += 4;
						}
						// The +z face uses the same corners shifted to z + 1, with the winding
						// reversed relative to the -z face because it faces the other way.
						if(generator.GetBlock(new Vector3(posX, posY, posZ + 1)) == 0 || (generator.GetBlock(new Vector3(posX, posY, posZ + 1)) >= 10 && generator.GetBlock(new Vector3(posX, posY, posZ + 1)) <= 20) || generator.GetBlock(new Vector3(posX, posY, posZ + 1)) == 4 || generator.GetBlock(new Vector3(posX, posY, posZ + 1)) == 100 || generator.GetBlock(new Vector3(posX, posY, posZ + 1)) == 21){
							vertices.Add(new Vector3(xCount, yCount, zCount + 1));
							vertices.Add(new Vector3(xCount + 1, yCount + 1, zCount + 1));
							vertices.Add(new Vector3(xCount + 1, yCount, zCount + 1));
							vertices.Add(new Vector3(xCount, yCount + 1, zCount + 1));
							for(int i = 0; i < blocks.Length;i ++){
								if(generator.GetBlock(new Vector3(posX, posY, posZ)) - 1 == i){
									texturePosition = generator.textures[blocks[i].north].position;
									UV.Add(new Vector2(texturePosition.x / textureSize, texturePosition.y / textureSize));
									UV.Add(new Vector2((texturePosition.x + 1) / textureSize, (texturePosition.y + 1) / textureSize));
									UV.Add(new Vector2((texturePosition.x + 1) / textureSize, texturePosition.y / textureSize));
									UV.Add(new Vector2(texturePosition.x  / textureSize, (texturePosition.y + 1) / textureSize));
									break;
								}
							}
							
							triangles.Add(vtCount);
							triangles.Add(vtCount + 2);
							triangles.Add(vtCount + 1);
							triangles.Add(vtCount);
							triangles.Add(vtCount + 1);
							triangles.Add(vtCount + 3);
							vtCount += 4;
						}
						// The bottom face lies in the plane y and uses the block's down tile,
						// wound so that it is seen from below.
						if(generator.GetBlock(new Vector3(posX, posY - 1, posZ)) == 0 || (generator.GetBlock(new Vector3(posX, posY - 1, posZ)) >= 10 && generator.GetBlock(new Vector3(posX, posY - 1, posZ)) <= 20) || generator.GetBlock(new Vector3(posX, posY - 1, posZ)) == 4 || generator.GetBlock(new Vector3(posX, posY - 1, posZ)) == 100 || generator.GetBlock(new Vector3(posX, posY - 1, posZ)) == 21){
							vertices.Add(new Vector3(xCount, yCount, zCount));
							vertices.Add(new Vector3(xCount + 1, yCount, zCount + 1));
							vertices.Add(new Vector3(xCount + 1, yCount, zCount));
							vertices.Add(new Vector3(xCount, yCount, zCount + 1));
							for(int i = 0; i < blocks.Length;i ++){
								if(generator.GetBlock(new Vector3(posX, posY, posZ)) - 1 == i){
									texturePosition = generator.textures[blocks[i].down].position;
									UV.Add(new Vector2(texturePosition.x / textureSize, texturePosition.y / textureSize));
									UV.Add(new Vector2((texturePosition.x + 1) / textureSize, (texturePosition.y + 1) / textureSize));
									UV.Add(new Vector2((texturePosition.x + 1) / textureSize, texturePosition.y / textureSize));
									UV.Add(new Vector2(texturePosition.x / textureSize, (texturePosition.y + 1) / textureSize));
									break;
								}
							}
							
							triangles.Add(vtCount);
							triangles.Add(vtCount + 2);
							triangles.Add(vtCount + 1);
							triangles.Add(vtCount);
							triangles.Add(vtCount + 1);
							triangles.Add(vtCount + 3);
							vtCount += 4;
						}
						// The top face lies at y + 1 and uses the up tile. Its winding is the
						// reverse of the bottom face's.
						if(generator.GetBlock(new Vector3(posX, posY + 1, posZ)) == 0 || (generator.GetBlock(new Vector3(posX, posY + 1, posZ)) >= 10 && generator.GetBlock(new Vector3(posX, posY + 1, posZ)) <= 20) || generator.GetBlock(new Vector3(posX, posY + 1, posZ)) == 4 || generator.GetBlock(new Vector3(posX, posY + 1, posZ)) == 100 || generator.GetBlock(new Vector3(posX, posY + 1, posZ)) == 21){
							vertices.Add(new Vector3(xCount, yCount + 1, zCount));
							vertices.Add(new Vector3(xCount + 1, yCount + 1, zCount + 1));
							vertices.Add(new Vector3(xCount + 1, yCount + 1, zCount));
							vertices.Add(new Vector3(xCount, yCount + 1, zCount + 1));
							for(int i = 0; i < blocks.Length;i ++){
								if(generator.GetBlock(new Vector3(posX, posY, posZ)) - 1 == i){
									texturePosition = generator.textures[blocks[i].up].position;
									UV.Add(new Vector2(texturePosition.x  / textureSize, texturePosition.y / textureSize));
									UV.Add(new Vector2((texturePosition.x + 1) / textureSize, (texturePosition.y + 1) / textureSize));
									UV.Add(new Vector2((texturePosition.x + 1) / textureSize, texturePosition.y / textureSize));
									UV.Add(new Vector2(texturePosition.x  / textureSize, (texturePosition.y + 1) / textureSize));
									break;
								}
							}
							
							triangles.Add(vtCount);
							triangles.Add(vtCount + 1);
							triangles.Add(vtCount + 2);
							triangles.Add(vtCount);
							triangles.Add(vtCount + 3);
							triangles.Add(vtCount + 1);
							vtCount += 4;
						}
						// The west face lies in the plane x. Its vertices come in a different
						// corner order from the z faces, so its UVs are reordered to match and
						// keep the tile upright.
						if(generator.GetBlock(new Vector3(posX - 1, posY, posZ)) == 0 || (generator.GetBlock(new Vector3(posX - 1, posY, posZ)) >= 10 && generator.GetBlock(new Vector3(posX - 1, posY, posZ)) <= 20) || generator.GetBlock(new Vector3(posX - 1, posY, posZ)) == 4 || generator.GetBlock(new Vector3(posX - 1, posY, posZ)) == 100 || generator.GetBlock(new Vector3(posX - 1, posY, posZ)) == 21){
							vertices.Add(new Vector3(xCount, yCount, zCount));
							vertices.Add(new Vector3(xCount, yCount + 1, zCount + 1));
							vertices.Add(new Vector3(xCount, yCount + 1, zCount));
							vertices.Add(new Vector3(xCount, yCount, zCount + 1));
							for(int i = 0; i < blocks.Length;i ++){
								if(generator.GetBlock(new Vector3(posX, posY, posZ)) - 1 == i){
									texturePosition = generator.textures[blocks[i].west].position;
									UV.Add(new Vector2((texturePosition.x + 1) / textureSize, texturePosition.y / textureSize));
									UV.Add(new Vector2(texturePosition.x / textureSize, (texturePosition.y + 1) / textureSize));
									UV.Add(new Vector2((texturePosition.x + 1) / textureSize, (texturePosition.y + 1) / textureSize));
									UV.Add(new Vector2(texturePosition.x / textureSize, texturePosition.y / textureSize));
									break;
								}
							}
							
							triangles.Add(vtCount);
							triangles.Add(vtCount + 3);
							triangles.Add(vtCount + 1);
							triangles.Add(vtCount);
							triangles.Add(vtCount + 1);
							triangles.Add(vtCount + 2);
							vtCount += 4;
						}
						// The east face lies at x + 1. It is the last face for this cell, so
						// vtCount is not raised afterwards: the next cell reads vertices.Count
						// again.
						if(generator.GetBlock(new Vector3(posX + 1, posY, posZ)) == 0 || (generator.GetBlock(new Vector3(posX + 1, posY, posZ)) >= 10 && generator.GetBlock(new Vector3(posX + 1, posY, posZ)) <= 20) || generator.GetBlock(new Vector3(posX + 1, posY, posZ)) == 4 || generator.GetBlock(new Vector3(posX + 1, posY, posZ)) == 100 || generator.GetBlock(new Vector3(posX + 1, posY, posZ)) == 21){
							vertices.Add(new Vector3(xCount + 1, yCount, zCount));
							vertices.Add(new Vector3(xCount + 1, yCount + 1, zCount + 1));
							vertices.Add(new Vector3(xCount + 1, yCount + 1, zCount));
							vertices.Add(new Vector3(xCount + 1, yCount, zCount + 1));
							for(int i = 0; i < blocks.Length;i ++){
								if(generator.GetBlock(new Vector3(posX, posY, posZ)) - 1 == i){
									texturePosition = generator.textures[blocks[i].east].position;
									UV.Add(new Vector2(texturePosition.x / textureSize, texturePosition.y / textureSize));
									UV.Add(new Vector2((texturePosition.x + 1) / textureSize, (texturePosition.y + 1) / textureSize));
									UV.Add(new Vector2(texturePosition.x / textureSize, (texturePosition.y + 1) / textureSize));
									UV.Add(new Vector2((texturePosition.x + 1) / textureSize, texturePosition.y / textureSize));
									break;
								}
							}
							
							triangles.Add(vtCount);
							triangles.Add(vtCount + 1);
							triangles.Add(vtCount + 3);
							triangles.Add(vtCount );
							triangles.Add(vtCount + 2);
							triangles.Add(vtCount + 1);
						}
						#endregion
					}
				}
			}
		}
		// One call per build, after every cell is visited, so the whole section becomes one mesh.
		AssignLandMesh(vertices, triangles, UV);
	}
	void AssignLandMesh(ArrayList vertices, ArrayList triangles, ArrayList uv){
		// The mesh it replaces is destroyed, as Unity never frees a mesh on its own.
		Destroy(land_mf.sharedMesh);
		Mesh mesh = new Mesh();
		// Assigning mesh gives the filter this new instance, so the next call's Destroy of
		// sharedMesh removes exactly this mesh.
		land_mf.mesh = mesh;
		
		// ArrayList.ToArray with an element type copies into a typed array. It throws if any
		// element is of another type, so only Vector3, int and Vector2 values may be added to the
		// three lists.
		Vector3[] vertexArrayBlocks = (Vector3[])vertices.ToArray(typeof(Vector3));
		int[] triangleArrayBlocks = (int[])triangles.ToArray(typeof(int));
		Vector2[] uvArrayBlocks = (Vector2[])uv.ToArray(typeof(Vector2));
		
		// Vertices are set before triangles because Unity checks triangle indices against the
		// current vertex count. The UV array must have the same length as the vertex array.
		mesh.vertices = vertexArrayBlocks;
		mesh.triangles = triangleArrayBlocks;
		mesh.uv = uvArrayBlocks;
		// Normals are computed from the triangles. Corners are not shared between faces, so each
		// quad keeps flat lighting.
		mesh.RecalculateNormals();
		mesh.Optimize();

        // The collider shares the render mesh, so collisions match exactly the land faces that are
        // drawn.
        land_mc.sharedMesh = mesh;
	}
	/// <summary>
	/// Every waterSpreadInterval seconds the cells that the last liquid build queued are filled,
	/// then this section's liquid mesh is rebuilt, which queues the next step.
	/// </summary>
	void Update () {
		if (waterSpreads && Time.time > lastLiquidUpdate + waterSpreadInterval) {
			lastLiquidUpdate = Time.time;
			// SpreadWater does not rebuild this section's own liquid mesh, so the single
			// BuildLiquidMesh afterwards covers every cell filled in this step.
			foreach (WaterSpreadData data in spacesToFill) {
				SpreadWater(data.spaceToFill, data.waterValue);
				updateflag = true;
			}
			if (updateflag) {
				updateflag = false;
				// This rebuild also empties spacesToFill and queues new targets from the updated
				// cells, so each interval moves the water one cell further.
				BuildLiquidMesh();
			}
		}
	}

	/// <summary>
	/// Returns the larger of localHeight and any liquid value (11 to 20) held by three cells at
	/// yPos: the one along xDir, the one along zDir and the diagonal between them, all minus 1. For
	/// example, with localWater 16 and no liquid neighbours the result is 15, giving a corner
	/// height of (15 - 10) / 10 = 0.5. A neighbour holding 20 gives 19, a height of 0.9.
	/// </summary>
	int TestWaterHeight(int localHeight, int xPos, int yPos, int zPos, int xDir, int zDir){
		int height = localHeight;
		if(generator.GetBlock(new Vector3(xPos + xDir, yPos, zPos)) >= 11 && generator.GetBlock(new Vector3(xPos + xDir, yPos, zPos)) <= 20){
			if(generator.GetBlock(new Vector3(xPos + xDir, yPos, zPos)) > height){
				height = generator.GetBlock(new Vector3(xPos + xDir, yPos, zPos));
			}
		}
		if(generator.GetBlock(new Vector3(xPos + xDir, yPos, zPos + zDir)) >= 11 && generator.GetBlock(new Vector3(xPos + xDir, yPos, zPos + zDir)) <= 20){
			if(generator.GetBlock(new Vector3(xPos + xDir, yPos, zPos + zDir)) > height){
				height = generator.GetBlock(new Vector3(xPos + xDir, yPos, zPos + zDir));
			}
		}
		if(generator.GetBlock(new Vector3(xPos, yPos, zPos + zDir)) >= 11 && generator.GetBlock(new Vector3(xPos, yPos, zPos + zDir)) <= 20){
			if(generator.GetBlock(new Vector3(xPos, yPos, zPos + zDir)) > height){
				height = generator.GetBlock(new Vector3(xPos, yPos, zPos + zDir));
			}
		}
		// The minus 1 means a corner next to a full neighbour (20) still sits just below the top
		// of the cell.
		return height-1;
	}
	/// <summary>
	/// Builds a mesh with vertices and triangles only. While doing so it records which empty cells
	/// the water should fill next, so each rebuild also sets the next spreading step.
	/// </summary>
	public void BuildLiquidMesh(){
		// Emptied first, because every queued target from the last build has either been written
		// by Update or is worked out again here.
		spacesToFill.Clear ();
		spreadData = new WaterSpreadData();

		int posX; int posY; int posZ; int localWater;
		ArrayList vertices = new ArrayList();
		ArrayList UV = new ArrayList();
		ArrayList triangles = new ArrayList();

		for(int xCount = 0; xCount < (int)blockSize.x; xCount ++){
			for(int yCount = 0; yCount < (int)blockSize.y; yCount ++){
				for(int zCount = 0; zCount < (int)blockSize.z; zCount ++){
					posX = (int)(position.x * (int)blockSize.x) + xCount;
					posY = (int)(position.y * (int)blockSize.y) + yCount;
					posZ = (int)(position.z * (int)blockSize.z) + zCount;
					// This cell's value, used to tell how high the surface sits and how strong any
					// sideways flow is.
					localWater = generator.GetBlock(new Vector3(posX, posY, posZ));
					if(generator.GetBlock(new Vector3(posX, posY, posZ)) >= 11 && generator.GetBlock(new Vector3(posX, posY, posZ)) <= 20){
						int vtCount = vertices.Count;
						#region Block Generation
						// The -z side is only considered when the cell is not on world z 0. The +z
						// side below uses the generator's worldSize the same way, so no face or
						// flow target lies outside the world.
						if(zCount + position.z * (int)blockSize.z > 0){
							// Sideways flow needs a value above 13, an empty cell beside it, and a
							// cell below that is not empty and not liquid (1 to 10, or above 20).
							// The target gets 2 less, so water starting at 20 spreads to 18, 16,
							// 14 and then 12, which stops because 12 is not above 13: four cells
							// out.
							if(localWater > 13 && generator.GetBlock(new Vector3(posX, posY, posZ - 1)) == 0){
								if((generator.GetBlock(new Vector3(posX, posY - 1, posZ)) > 0 && generator.GetBlock(new Vector3(posX, posY - 1, posZ)) < 11)  || generator.GetBlock(new Vector3(posX, posY - 1, posZ)) > 20){
									if(waterSpreads){
										spreadData.spaceToFill = new Vector3(posX, posY, posZ - 1);
										spreadData.waterValue = localWater - 2;
										spacesToFill.Add(spreadData);
										spreadData = new WaterSpreadData();
									}
								}
							}
							// A side face is drawn against a cell holding 0 or 4. With liquid
							// directly above, the wall is a full block high. Otherwise its top
							// corners follow the surface heights.
							if(generator.GetBlock(new Vector3(posX, posY, posZ - 1)) == 0 || generator.GetBlock(new Vector3(posX, posY, posZ - 1)) == 4){
								if(generator.GetBlock(new Vector3(posX, posY + 1, posZ)) >= 11 && generator.GetBlock(new Vector3(posX, posY + 1, posZ)) <= 20){
									vertices.Add(new Vector3(xCount, yCount, zCount));
									vertices.Add(new Vector3(xCount + 1, yCount + 1, zCount));
									vertices.Add(new Vector3(xCount + 1, yCount, zCount));
									vertices.Add(new Vector3(xCount, yCount + 1, zCount));
								}
								else{
									vertices.Add(new Vector3(xCount, yCount, zCount));
									// Probing with 10 at the layer above returns 11 or more only
									// when one of the three cells up there holds 12 or more. In
									// that case the corner is raised to the full block so it meets
									// the water above. Otherwise the corner height comes from this
									// layer.
									if(TestWaterHeight(10, posX, posY + 1, posZ, 1, -1) >= 11 && TestWaterHeight(10, posX, posY + 1, posZ, 1, -1) <= 20){
										vertices.Add(new Vector3(xCount + 1, yCount + 1, zCount));
									}
									else{
										// The corner height is (TestWaterHeight - waterLevels) /
										// waterLevels: 15 gives 0.5 of a block.
										vertices.Add(new Vector3(xCount + 1, yCount + 1f * (TestWaterHeight(localWater, posX, posY, posZ, 1, -1) - waterLevels) / waterLevels, zCount));
									}
									vertices.Add(new Vector3(xCount + 1, yCount, zCount));
									if(TestWaterHeight(10, posX, posY + 1, posZ, -1, -1) >= 11 && TestWaterHeight(10, posX, posY + 1, posZ, -1, -1) <= 20){
										vertices.Add(new Vector3(xCount, yCount + 1, zCount));
									}
									else{
										vertices.Add(new Vector3(xCount, yCount + 1f * (TestWaterHeight(localWater, posX, posY, posZ, -1, -1) - waterLevels) / waterLevels, zCount));
									}
								}
								
								triangles.Add(vtCount);
								triangles.Add(vtCount + 1);
								triangles.Add(vtCount + 2);
								triangles.Add(vtCount);
								triangles.Add(vtCount + 3);
								triangles.Add(vtCount + 1);
								vtCount += 4;
							}
						}
						// worldSize.z - 1 is the last cell along z, so cells on that layer draw no
						// +z face and queue no +z flow.
						if(posZ < generator.worldSize.z - 1){
							if(localWater > 13 && generator.GetBlock(new Vector3(posX, posY, posZ + 1)) == 0){
								if((generator.GetBlock(new Vector3(posX, posY - 1, posZ)) > 0 && generator.GetBlock(new Vector3(posX, posY - 1, posZ)) < 11 ) || generator.GetBlock(new Vector3(posX, posY - 1, posZ)) > 20){
									if(waterSpreads){
										spreadData.spaceToFill = new Vector3(posX, posY, posZ + 1);
										spreadData.waterValue = localWater - 2;
										spacesToFill.Add(spreadData);
										spreadData = new WaterSpreadData();
									}
								}
							}
							if(generator.GetBlock(new Vector3(posX, posY, posZ + 1)) == 0 || generator.GetBlock(new Vector3(posX, posY, posZ + 1)) == 4){
								if(generator.GetBlock(new Vector3(posX, posY + 1, posZ)) >= 11 && generator.GetBlock(new Vector3(posX, posY + 1, posZ)) <= 20){
									vertices.Add(new Vector3(xCount, yCount, zCount + 1));
									vertices.Add(new Vector3(xCount + 1, yCount + 1, zCount + 1));
									vertices.Add(new Vector3(xCount + 1, yCount, zCount + 1));
									vertices.Add(new Vector3(xCount, yCount + 1, zCount + 1));
								}
								else{
									vertices.Add(new Vector3(xCount, yCount, zCount + 1));
									if(TestWaterHeight(10, posX, posY + 1, posZ, 1, 1) >= 11 && TestWaterHeight(10, posX, posY + 1, posZ, 1, 1) <= 20){
										vertices.Add(new Vector3(xCount + 1, yCount + 1, zCount + 1));
									}
									else{
										vertices.Add(new Vector3(xCount + 1, yCount + 1f * (TestWaterHeight(localWater, posX, posY, posZ, 1, 1) - waterLevels) / waterLevels, zCount + 1));
									}
									vertices.Add(new Vector3(xCount + 1, yCount, zCount + 1));
									if(TestWaterHeight(10, posX, posY + 1, posZ, -1, 1) >= 11 && TestWaterHeight(10, posX, posY + 1, posZ, -1, 1) <= 20){
										vertices.Add(new Vector3(xCount, yCount + 1, zCount + 1));
									}
									else{
										vertices.Add(new Vector3(xCount, yCount + 1f * (TestWaterHeight(localWater, posX, posY, posZ, -1, 1) - waterLevels) / waterLevels, zCount + 1));
									}
								}
								
								triangles.Add(vtCount);
								triangles.Add(vtCount + 2);
								triangles.Add(vtCount + 1);
								triangles.Add(vtCount);
								triangles.Add(vtCount + 1);
								triangles.Add(vtCount + 3);
								vtCount += 4;
							}
						}
						// The bottom face and downward flow need a cell below world y 0. An empty
						// cell, or one holding 4, below gets a bottom face and is queued at 20, so
						// falling water arrives at the full value and can then spread sideways
						// again.
						if(yCount + position.y * (int)blockSize.y > 0){
							if(generator.GetBlock(new Vector3(posX, posY - 1, posZ)) == 0 || generator.GetBlock(new Vector3(posX, posY - 1, posZ)) == 4){
								vertices.Add(new Vector3(xCount, yCount, zCount));
								vertices.Add(new Vector3(xCount + 1, yCount, zCount + 1));
								vertices.Add(new Vector3(xCount + 1, yCount, zCount));
								vertices.Add(new Vector3(xCount, yCount, zCount + 1));
								
								triangles.Add(vtCount);
								triangles.Add(vtCount + 2);
								triangles.Add(vtCount + 1);
								triangles.Add(vtCount);
								triangles.Add(vtCount + 1);
								triangles.Add(vtCount + 3);
								vtCount += 4;

								if(waterSpreads){
									spreadData.spaceToFill = new Vector3(posX, posY - 1, posZ);
									spreadData.waterValue = 20;
									spacesToFill.Add(spreadData);
									spreadData = new WaterSpreadData();
								}
							}
							// Below the top layer of the world, the surface is drawn only when the
							// cell above is not a value from 10 to 20. Each of the four corners
							// takes its own height from the three neighbours around that corner,
							// so surfaces slope toward lower water.
							if(posY < generator.worldSize.y - 1){
								if(generator.GetBlock(new Vector3(posX, posY + 1, posZ)) < 10 || generator.GetBlock(new Vector3(posX, posY + 1, posZ)) > 20){
									if(TestWaterHeight(10, posX, posY + 1, posZ, -1, -1) >= 11 && TestWaterHeight(10, posX, posY + 1, posZ, -1, -1) <= 20){
										vertices.Add(new Vector3(xCount, yCount + 1, zCount));
									}
									else{
										vertices.Add(new Vector3(xCount, yCount + 1f * (TestWaterHeight(localWater, posX, posY, posZ, -1, -1) - waterLevels) / waterLevels, zCount));
									}
									if(TestWaterHeight(10, posX, posY + 1, posZ, 1, 1) >= 11 && TestWaterHeight(10, posX, posY + 1, posZ, 1, 1) <= 20){
										vertices.Add(new Vector3(xCount + 1, yCount + 1, zCount + 1));
									}
									else{
										vertices.Add(new Vector3(xCount + 1, yCount + 1f * (TestWaterHeight(localWater, posX, posY, posZ, 1, 1) - waterLevels) / waterLevels, zCount + 1));
									}
									if(TestWaterHeight(10, posX, posY + 1, posZ, 1, -1) >= 11 && TestWaterHeight(10, posX, posY + 1, posZ, 1, -1) <= 20){
										vertices.Add(new Vector3(xCount + 1, yCount + 1, zCount));
									}
									else{
										vertices.Add(new Vector3(xCount + 1, yCount + 1f * (TestWaterHeight(localWater, posX, posY, posZ, 1, -1) - waterLevels) / waterLevels, zCount));
									}
									if(TestWaterHeight(10, posX, posY + 1, posZ, -1, 1) >= 11 && TestWaterHeight(10, posX, posY + 1, posZ, -1, 1) <= 20){
										vertices.Add(new Vector3(xCount, yCount + 1, zCount + 1));
									}
									else{
										vertices.Add(new Vector3(xCount, yCount + 1f * (TestWaterHeight(localWater, posX, posY, posZ, -1, 1) - waterLevels) / waterLevels, zCount + 1));
									}
									
									triangles.Add(vtCount);
									triangles.Add(vtCount + 1);
									triangles.Add(vtCount + 2);
									triangles.Add(vtCount);
									triangles.Add(vtCount + 3);
									triangles.Add(vtCount + 1);
									vtCount += 4;
								}
							}else{
								// On the top layer of the world the surface is flat at (localWater
								// - waterLevels) / waterLevels: 20 gives a full block and 15 gives
								// half.
								if(generator.GetBlock(new Vector3(posX, posY + 1, posZ)) >= 11 && generator.GetBlock(new Vector3(posX, posY + 1, posZ)) <= 20){
									vertices.Add(new Vector3(xCount, yCount + 1, zCount));
									vertices.Add(new Vector3(xCount + 1, yCount + 1, zCount + 1));
									vertices.Add(new Vector3(xCount + 1, yCount + 1, zCount));
									vertices.Add(new Vector3(xCount, yCount + 1, zCount + 1));
								}
								else{
									vertices.Add(new Vector3(xCount, yCount + 1f * (localWater - waterLevels) / waterLevels, zCount));
									vertices.Add(new Vector3(xCount + 1, yCount + 1f * (localWater - waterLevels) / waterLevels, zCount + 1));
									vertices.Add(new Vector3(xCount + 1, yCount + 1f * (localWater - waterLevels) / waterLevels, zCount));
									vertices.Add(new Vector3(xCount, yCount + 1f * (localWater - waterLevels) / waterLevels, zCount + 1));
								}
								
								triangles.Add(vtCount);
								triangles.Add(vtCount + 1);
								triangles.Add(vtCount + 2);
								triangles.Add(vtCount);
								triangles.Add(vtCount + 3);
								triangles.Add(vtCount + 1);
								vtCount += 4;
							}
							// The x faces and x flow follow the same rules as the z ones: draw
							// against 0 or 4, raise corners to meet liquid above, and spread
							// sideways only from values above 13 resting on a filled cell.
							if(xCount + position.x * (int)blockSize.x > 0){
								
								if(localWater > 13 && generator.GetBlock(new Vector3(posX - 1, posY, posZ)) == 0){
									if((generator.GetBlock(new Vector3(posX, posY - 1, posZ)) > 0 && generator.GetBlock(new Vector3(posX, posY - 1, posZ)) < 11) || generator.GetBlock(new Vector3(posX, posY - 1, posZ)) > 20){
										if(waterSpreads){
											spreadData.spaceToFill = new Vector3(posX - 1, posY, posZ);
											spreadData.waterValue = localWater - 2;
											spacesToFill.Add(spreadData);
											spreadData = new WaterSpreadData();
										}
									}
								}
								if(generator.GetBlock(new Vector3(posX - 1, posY, posZ)) == 0 || generator.GetBlock(new Vector3(posX - 1, posY, posZ)) == 4){
									if(generator.GetBlock(new Vector3(posX, posY + 1, posZ)) >= 11 && generator.GetBlock(new Vector3(posX, posY + 1, posZ)) <= 20){
										vertices.Add(new Vector3(xCount, yCount, zCount));
										vertices.Add(new Vector3(xCount, yCount + 1, zCount + 1));
										vertices.Add(new Vector3(xCount, yCount + 1, zCount));
										vertices.Add(new Vector3(xCount, yCount, zCount + 1));
									}
									else{
										vertices.Add(new Vector3(xCount, yCount, zCount));
										if(TestWaterHeight(10, posX, posY + 1, posZ, -1, 1) >= 11 && TestWaterHeight(10, posX, posY + 1, posZ, -1, 1) <= 20){
											vertices.Add(new Vector3(xCount, yCount + 1, zCount + 1));
										}
										else{
											vertices.Add(new Vector3(xCount, yCount + 1f * (TestWaterHeight(localWater, posX, posY, posZ, -1, 1) - waterLevels) / waterLevels, zCount + 1));
										}
										if(TestWaterHeight(10, posX, posY + 1, posZ, -1, -1) >= 11 && TestWaterHeight(10, posX, posY + 1, posZ, -1, -1) <= 20){
											vertices.Add(new Vector3(xCount, yCount + 1, zCount));
										}
										else{
											vertices.Add(new Vector3(xCount, yCount + 1f * (TestWaterHeight(localWater, posX, posY, posZ, -1, -1) - waterLevels) / waterLevels, zCount));
										}
										vertices.Add(new Vector3(xCount, yCount, zCount + 1));
									}
									
									triangles.Add(vtCount);
									triangles.Add(vtCount + 3);
									triangles.Add(vtCount + 1);
									triangles.Add(vtCount);
									triangles.Add(vtCount + 1);
									triangles.Add(vtCount + 2);
									vtCount += 4;
								}
							}
							// worldSize.x - 1 is the last cell along x, so that layer draws no +x
							// face and queues no +x flow.
							if(posX < generator.worldSize.x - 1){
								if(localWater > 13 && generator.GetBlock(new Vector3(posX + 1, posY, posZ)) == 0){
									if((generator.GetBlock(new Vector3(posX, posY - 1, posZ)) > 0 && generator.GetBlock(new Vector3(posX, posY - 1, posZ)) < 11) || generator.GetBlock(new Vector3(posX, posY - 1, posZ)) > 20){
										if(waterSpreads){
											spreadData.spaceToFill = new Vector3(posX + 1, posY, posZ);
											spreadData.waterValue = localWater - 2;
											spacesToFill.Add(spreadData);
											spreadData = new WaterSpreadData();
										}
									}
								}
								if(generator.GetBlock(new Vector3(posX + 1, posY, posZ)) == 0 || generator.GetBlock(new Vector3(posX + 1, posY, posZ)) == 4){
									if(generator.GetBlock(new Vector3(posX, posY + 1, posZ)) >= 11 && generator.GetBlock(new Vector3(posX, posY + 1, posZ)) <= 20){
										vertices.Add(new Vector3(xCount + 1, yCount, zCount));
										vertices.Add(new Vector3(xCount + 1, yCount + 1, zCount + 1));
										vertices.Add(new Vector3(xCount + 1, yCount + 1, zCount));
										vertices.Add(new Vector3(xCount + 1, yCount, zCount + 1));
									}
									else{
										vertices.Add(new Vector3(xCount + 1, yCount, zCount));
										if(TestWaterHeight(10, posX, posY + 1, posZ, 1, 1) >= 11 && TestWaterHeight(10, posX, posY + 1, posZ, 1, 1) <= 20){
											vertices.Add(new Vector3(xCount + 1, yCount + 1, zCount + 1));
										}
										else{
											vertices.Add(new Vector3(xCount + 1, yCount + 1f * (TestWaterHeight(localWater, posX, posY, posZ, 1, 1) - waterLevels) / waterLevels, zCount + 1));
										}
										if(TestWaterHeight(10, posX, posY + 1, posZ, 1, -1) >= 11 && TestWaterHeight(10, posX, posY + 1, posZ, 1, -1) <= 20){
											vertices.Add(new Vector3(xCount + 1, yCount + 1, zCount));
										}
										else{
											vertices.Add(new Vector3(xCount + 1, yCount + 1f * (TestWaterHeight(localWater, posX, posY, posZ, 1, -1) - waterLevels) / waterLevels, zCount));
										}
										vertices.Add(new Vector3(xCount + 1, yCount, zCount + 1));
									}
									
									triangles.Add(vtCount);
									triangles.Add(vtCount + 1);
									triangles.Add(vtCount + 3);
									triangles.Add(vtCount );
									triangles.Add(vtCount + 2);
									triangles.Add(vtCount + 1);
								}
							}
						}
                        #endregion
                    }
				}
			}
		}
		// Nothing is ever added to UV in this method, so the liquid mesh is built with no texture
		// coordinates.
		AssignLiquidMesh(vertices, triangles, UV);
	}
	/// <summary>
	/// Works like AssignLandMesh, including destroying the previous mesh, but no collider is
	/// updated: only the rendered liquid mesh changes.
	/// </summary>
	void AssignLiquidMesh(ArrayList vertices, ArrayList triangles, ArrayList uv){
		Destroy(liquid_mf.sharedMesh);
		Mesh mesh = new Mesh();
		liquid_mf.mesh = mesh;
		
		Vector3[] vertexArrayBlocks = (Vector3[])vertices.ToArray(typeof(Vector3));
		int[] triangleArrayBlocks = (int[])triangles.ToArray(typeof(int));
		Vector2[] uvArrayBlocks = (Vector2[])uv.ToArray(typeof(Vector2));
		
		mesh.vertices = vertexArrayBlocks;
		mesh.triangles = triangleArrayBlocks;
		mesh.uv = uvArrayBlocks;
		mesh.RecalculateNormals();
		mesh.Optimize();
	}
	/// <summary>
	/// One empty mesh, shared by both filters and the collider, replaces the meshes it destroys.
	/// generated is cleared so the section can be built again later.
	/// </summary>
	public void Degenerate(){
		// Both old meshes are destroyed before the shared empty mesh replaces them. This is the
		// same cleanup the Assign methods do, so no mesh is left behind.
		Destroy(land_mf.sharedMesh);
		Destroy(liquid_mf.sharedMesh);
		Mesh removeMesh = new Mesh();
		liquid_mf.mesh = removeMesh;
		land_mf.mesh = removeMesh;
		land_mc.sharedMesh = removeMesh;
		// An inactive GameObject gets no Update calls, so water stops spreading here until the
		// object is activated again.
		gameObject.SetActive(false);
		generated = false;
	}
}
