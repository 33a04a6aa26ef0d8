/*
 * A click removes the block and counts one dirt-and-grass block.
 */
using System;
using UnityEngine;

[Serializable]
public class TakeDWG : MonoBehaviour {
	public virtual void OnMouseDown() {
		Destroy(gameObject);
		MasterBlockCounter.dirtgrassblock++;
	}
}
