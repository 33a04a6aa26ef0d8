/*
 * On start, rewrites the UVs of a 24-vertex mesh so each of its six faces maps to its own cell of
 * a three-by-two grid in the texture; any other mesh only logs a message.
 */
using System;
using UnityEngine;

[Serializable]
public class MapTexture : MonoBehaviour {
	public virtual void Start() {
		var meshFilter = GetComponent<MeshFilter>();
		Mesh mesh = null;
		if (meshFilter != null) mesh = meshFilter.mesh;
		if (mesh == null || mesh.uv.Length != 24) { // Probably not a cube, or it's been modified
			Debug.Log("Attach To Cube");
		} else {
			var UVs = mesh.uv;
			
			// Bottom row, left cell (u and v from 0 to 0.333); the groups below fill the middle
			// and right cells, then the row above, leaving v above 0.666 unused.
			UVs[00] = new Vector2(0f, 0f);
			UVs[01] = new Vector2(0.333f, 0f);
			UVs[02] = new Vector2(0f, 0.333f);
			UVs[03] = new Vector2(0.333f, 0.333f);
		
			UVs[08] = new Vector2(0.334f, 0.000f);
			UVs[09] = new Vector2(0.666f, 0.000f);
			UVs[04] = new Vector2(0.334f, 0.333f);
			UVs[05] = new Vector2(0.666f, 0.333f);

			UVs[10] = new Vector2(0.667f, 0.000f);
			UVs[11] = new Vector2(1f, 0f);
			UVs[06] = new Vector2(0.667f, 0.333f);
			UVs[07] = new Vector2(1f, 0.333f);

			UVs[15] = new Vector2(0f, 0.334f);
			UVs[12] = new Vector2(0.333f, 0.334f);
			UVs[14] = new Vector2(0f, 0.666f);
			UVs[13] = new Vector2(0.333f, 0.666f);

			UVs[19] = new Vector2( 0.334f, 0.334f);
			UVs[16] = new Vector2( 0.666f, 0.334f);
			UVs[18] = new Vector2( 0.334f, 0.666f);
			UVs[17] = new Vector2( 0.666f, 0.666f);

			UVs[23] = new Vector2( 0.667f, 0.334f);
			UVs[20] = new Vector2( 1.000f, 0.334f);
			UVs[22] = new Vector2( 0.667f, 0.666f);
			UVs[21] = new Vector2( 1.000f, 0.666f);


			// The edits apply only once the array is assigned back here.
			mesh.uv = UVs;
		}
	}
}
