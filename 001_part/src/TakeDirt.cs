/*
 * A click removes the block and counts one dirt block.
 */
using System;
using UnityEngine;

[Serializable]
public class TakeDirt : MonoBehaviour {
	public virtual void OnMouseDown() {
		Destroy(gameObject);
		MasterBlockCounter.dirtblock++;
	}
}
