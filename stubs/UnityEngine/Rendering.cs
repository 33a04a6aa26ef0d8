// Stand-in for the Unity engine: meshes, colliders, renderers, textures and resources. Nothing is
// drawn; these hold the data that the game's scripts build and read.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class Mesh : Object {
		internal Vector3[] vertexData = new Vector3[0];
		internal int[] triangleData = new int[0];
		Vector2[] uvData = new Vector2[0];
		internal Vector3 min, max;

		// The getters hand out copies, as Unity's do.
		public Vector3[] vertices {
			get => (Vector3[])vertexData.Clone();
			set {
				vertexData = (Vector3[])value.Clone();
				min = max = value.Length > 0 ? value[0] : Vector3.zero;
				foreach (var v in value) {
					min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
					max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
				}
			}
		}
		public int[] triangles { get => (int[])triangleData.Clone(); set => triangleData = (int[])value.Clone(); }
		public Vector2[] uv { get => (Vector2[])uvData.Clone(); set => uvData = (Vector2[])value.Clone(); }
		public Vector3[] normals { get; private set; } = new Vector3[0];

		/// <summary>Each vertex gets the normalized sum of its triangles' cross(b - a, c - a).</summary>
		public void RecalculateNormals() {
			var sums = new Vector3[vertexData.Length];
			for (int i = 0; i + 2 < triangleData.Length; i += 3) {
				Vector3 a = vertexData[triangleData[i]], b = vertexData[triangleData[i + 1]], c = vertexData[triangleData[i + 2]];
				Vector3 n = Vector3.Cross(b - a, c - a);
				for (int k = 0; k < 3; k++) sums[triangleData[i + k]] += n;
			}
			for (int i = 0; i < sums.Length; i++) sums[i] = sums[i].normalized;
			normals = sums;
		}

		public void Optimize() { }
	}

	public class MeshFilter : Component {
		public Mesh mesh { get; set; }
		public Mesh sharedMesh { get => mesh; set => mesh = value; }
	}

	public class Renderer : Component {
		public bool enabled { get; set; } = true;
	}

	public class Collider : Component { }

	public class MeshCollider : Collider {
		public Mesh sharedMesh { get; set; }
	}

	/// <summary>A box of the given size centred on its transform.</summary>
	public class BoxCollider : Collider {
		public Vector3 size { get; set; } = new Vector3(1, 1, 1);
	}

	public class Material : Object {
		public Texture mainTexture { get; set; }
	}

	public class Texture : Object { }

	public class Texture2D : Texture {
		readonly int width;
		readonly Color[] pixels;

		public Texture2D(int width, int height) {
			this.width = width;
			pixels = new Color[width * height];
		}

		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight) {
			var block = new Color[blockWidth * blockHeight];
			for (int row = 0; row < blockHeight; row++) Array.Copy(pixels, (y + row) * width + x, block, row * blockWidth, blockWidth);
			return block;
		}

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors) {
			for (int row = 0; row < blockHeight; row++) Array.Copy(colors, row * blockWidth, pixels, (y + row) * width + x, blockWidth);
		}

		public void Apply() { }
	}

	public static class Resources {
		static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
		public static Object Load(string path) => assets.TryGetValue(path, out var asset) ? asset : null;
		/// <summary>Host side: keeps an asset under a path, as the project's Resources folder would.</summary>
		public static void Store(string path, Object asset) => assets[path] = asset;
		public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.loaded.OfType<T>().ToArray();
	}

	public class RectTransform : Component {
		public Vector2 sizeDelta;
	}
}
