/// <summary>
/// 3D simplex noise: smooth, about -1 to 1, and always the same value for the same point.
/// </summary>
public static class PerlinSimplexNoise {
	// Gradients toward the edges of a cube.
	static readonly int[,] gradients = {
		{1, 1, 0}, {-1, 1, 0}, {1, -1, 0}, {-1, -1, 0},
		{1, 0, 1}, {-1, 0, 1}, {1, 0, -1}, {-1, 0, -1},
		{0, 1, 1}, {0, -1, 1}, {0, 1, -1}, {0, -1, -1}
	};
	const float Skew = 1f / 3f;
	const float Unskew = 1f / 6f;

	public static float noise(float x, float y, float z) {
		// Skew space so the simplex cell holding the point falls on whole coordinates.
		float s = (x + y + z) * Skew;
		int i = (int)System.Math.Floor(x + s);
		int j = (int)System.Math.Floor(y + s);
		int k = (int)System.Math.Floor(z + s);
		float t = (i + j + k) * Unskew;
		float x0 = x - (i - t), y0 = y - (j - t), z0 = z - (k - t);

		// The order of the offsets picks which of the cube's six tetrahedra holds the point.
		int i1, j1, k1, i2, j2, k2;
		if (x0 >= y0) {
			if (y0 >= z0) { i1 = 1; j1 = 0; k1 = 0; i2 = 1; j2 = 1; k2 = 0; }
			else if (x0 >= z0) { i1 = 1; j1 = 0; k1 = 0; i2 = 1; j2 = 0; k2 = 1; }
			else { i1 = 0; j1 = 0; k1 = 1; i2 = 1; j2 = 0; k2 = 1; }
		} else {
			if (y0 < z0) { i1 = 0; j1 = 0; k1 = 1; i2 = 0; j2 = 1; k2 = 1; }
			else if (x0 < z0) { i1 = 0; j1 = 1; k1 = 0; i2 = 0; j2 = 1; k2 = 1; }
			else { i1 = 0; j1 = 1; k1 = 0; i2 = 1; j2 = 1; k2 = 0; }
		}

		float n = Corner(i, j, k, x0, y0, z0);
		n += Corner(i + i1, j + j1, k + k1, x0 - i1 + Unskew, y0 - j1 + Unskew, z0 - k1 + Unskew);
		n += Corner(i + i2, j + j2, k + k2, x0 - i2 + 2 * Unskew, y0 - j2 + 2 * Unskew, z0 - k2 + 2 * Unskew);
		n += Corner(i + 1, j + 1, k + 1, x0 - 1 + 3 * Unskew, y0 - 1 + 3 * Unskew, z0 - 1 + 3 * Unskew);
		// Scaled so the sum spans about -1 to 1.
		return 32f * n;
	}

	// One corner's share: its gradient's ramp, faded out at distance sqrt(0.6).
	static float Corner(int i, int j, int k, float x, float y, float z) {
		float t = 0.6f - x * x - y * y - z * z;
		if (t < 0) return 0;
		int g = Hash(i, j, k) % 12;
		t *= t;
		return t * t * (gradients[g, 0] * x + gradients[g, 1] * y + gradients[g, 2] * z);
	}

	static int Hash(int i, int j, int k) {
		unchecked {
			uint h = (uint)i * 73856093u ^ (uint)j * 19349663u ^ (uint)k * 83492791u;
			h = (h ^ (h >> 16)) * 0x45d9f3bu;
			return (int)((h ^ (h >> 16)) & 0x7fffffff);
		}
	}
}
