/*
 * Each frame, asks the generator whether the cell 0.2 units below the camera holds a liquid block,
 * and enables the blur and fog components only while it does.
 */
using UnityEngine;

public class CameraUnderwaterEffects : MonoBehaviour {

	public Generator gen;

	public MonoBehaviour blur;
	public MonoBehaviour fog;

	private Transform thisTransform;

	void Start () {
		thisTransform = transform;
	}

	void Update() {
		if (gen.CameraWater(new Vector3(thisTransform.position.x, thisTransform.position.y - 0.2f, thisTransform.position.z))) {
			blur.enabled = true;
			fog.enabled = true;
		} else {
			blur.enabled = false;
			fog.enabled = false;
		}
	}


}
