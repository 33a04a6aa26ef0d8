using System;
using UnityEngine;

[Serializable]
public class TakeDWG : MonoBehaviour {
	/// <summary>
	/// Removes the block without touching any counter.
	/// </summary>
	public virtual void OnMouseDown() => Destroy(gameObject);
}
