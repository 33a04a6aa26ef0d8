/*
 * Static tallies of blocks taken by the click scripts, drawn each GUI pass as three stacked labels
 * in the top-left corner.
 */
using System;
using UnityEngine;

[Serializable]
public class MasterBlockCounter : MonoBehaviour {
	[NonSerialized]
	public static int dirtblock;
	[NonSerialized]
	public static int grassblock;
	[NonSerialized]
	public static int dirtgrassblock;

	public virtual void OnGUI() {
		GUI.Label(new Rect(10, 10, 150, 20), "Dirt Blocks: " + dirtblock);
		GUI.Label(new Rect(10, 25, 150, 20), "Grass Blocks: " + grassblock);
		GUI.Label(new Rect(10, 40, 150, 20), "Dirt & Grass Blocks: " + dirtgrassblock);
	}
}
