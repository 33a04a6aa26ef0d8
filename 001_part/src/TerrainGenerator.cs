/*
 * On start, places a 95 by 95 grid of the prefab, offset by -100 on x and z, unrotated.
 */
using System;
using UnityEngine;

[Serializable]
public class TerrainGenerator : MonoBehaviour {
	public GameObject terraincube;
	private Quaternion rot;

	public virtual void Start() {
		Main();
		for (var x = 0; x < 95; x += 1)
		{
		    for (var z = 0; z < 95; z += 1)
		    {
		        // Height is the product of two Perlin samples, one varying along x and one along
		        // z, scaled by 90.
		        var y = Mathf.PerlinNoise(x / 80.0f, 76);
				var y2 = Mathf.PerlinNoise(z / 80.0f, 22);
		        Instantiate(terraincube, new Vector3(z-100, (y*90) * y2, x-100), rot);
		    }
		}
	}
	public virtual void Main() {
		rot.eulerAngles = new Vector3(0,0,0);
	}
}
