// Stand-in for the Unity engine: ray casts against the scene's mesh and box colliders.
using System;

namespace UnityEngine {
	public struct RaycastHit {
		public Vector3 point;
		public Vector3 normal;
		public Transform transform;
	}

	public static class Physics {
		/// <summary>
		/// The nearest hit among the colliders of active objects whose layer is in the mask. A mesh
		/// is hit only on the front of its triangles, where the ray meets cross(b - a, c - a).
		/// </summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) {
			hitInfo = default;
			direction = direction.normalized;
			float nearest = maxDistance;
			foreach (var go in Engine.objects) {
				if ((layerMask & (1 << go.layer)) == 0 || !go.activeInHierarchy) continue;
				foreach (var component in go.components) {
					if (!(component is Collider collider)) continue;
					// Work in the collider's own space: a hit at t there is at origin + t * direction.
					Transform t = go.transform;
					Vector3 o = t.InverseTransformPoint(origin), d = t.InverseTransformVector(direction);
					Vector3 normal;
					float distance;
					if (collider is BoxCollider box) {
						Vector3 half = box.size / 2;
						// A ray that starts inside the box does not hit it.
						if (!Slab(o, d, -half, half, nearest, out distance, out normal) || normal == Vector3.zero) continue;
					} else if (collider is MeshCollider meshCollider && meshCollider.sharedMesh != null) {
						if (!HitMesh(meshCollider.sharedMesh, o, d, nearest, out distance, out normal)) continue;
					} else continue;
					nearest = distance;
					hitInfo = new RaycastHit { point = origin + direction * distance, normal = t.TransformDirection(normal).normalized, transform = t };
				}
			}
			return hitInfo.transform != null;
		}

		// Whether the ray meets an axis-aligned box within maxDistance; entering from outside gives
		// the entry distance and the face's normal, else the normal stays zero.
		static bool Slab(Vector3 o, Vector3 d, Vector3 min, Vector3 max, float maxDistance, out float entry, out Vector3 normal) {
			entry = 0;
			float exit = maxDistance;
			normal = Vector3.zero;
			for (int axis = 0; axis < 3; axis++) {
				if (Math.Abs(d[axis]) < 1e-9f) {
					if (o[axis] < min[axis] || o[axis] > max[axis]) return false;
					continue;
				}
				float t1 = (min[axis] - o[axis]) / d[axis], t2 = (max[axis] - o[axis]) / d[axis];
				if (t1 > t2) (t1, t2) = (t2, t1);
				if (t1 > entry) {
					entry = t1;
					normal = new Vector3(axis == 0 ? -Math.Sign(d.x) : 0, axis == 1 ? -Math.Sign(d.y) : 0, axis == 2 ? -Math.Sign(d.z) : 0);
				}
				exit = Math.Min(exit, t2);
				if (entry > exit) return false;
			}
			return true;
		}

		static bool HitMesh(Mesh mesh, Vector3 o, Vector3 d, float maxDistance, out float nearest, out Vector3 normal) {
			nearest = maxDistance;
			normal = Vector3.zero;
			if (!Slab(o, d, mesh.min - new Vector3(1, 1, 1), mesh.max + new Vector3(1, 1, 1), maxDistance, out _, out _)) return false;
			Vector3[] v = mesh.vertexData;
			int[] tris = mesh.triangleData;
			for (int i = 0; i + 2 < tris.Length; i += 3) {
				Vector3 a = v[tris[i]], e1 = v[tris[i + 1]] - a, e2 = v[tris[i + 2]] - a;
				Vector3 n = Vector3.Cross(e1, e2);
				if (Vector3.Dot(d, n) >= 0) continue;
				// Möller-Trumbore: solve o + t d = a + u e1 + w e2.
				Vector3 p = Vector3.Cross(d, e2);
				float det = Vector3.Dot(e1, p);
				Vector3 s = o - a;
				float u = Vector3.Dot(s, p) / det;
				if (u < 0 || u > 1) continue;
				Vector3 q = Vector3.Cross(s, e1);
				float w = Vector3.Dot(d, q) / det;
				if (w < 0 || u + w > 1) continue;
				float t = Vector3.Dot(e2, q) / det;
				if (t < 0 || t >= nearest) continue;
				nearest = t;
				normal = n;
			}
			return normal != Vector3.zero;
		}
	}
}
