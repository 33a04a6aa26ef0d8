using UnityEngine;

/// <summary>
/// The player's items. selection is 1-based; an item's blockIndex is the block value it places,
/// and below 0 it places nothing.
/// </summary>
public class Inventory : MonoBehaviour {
	[System.Serializable]
	public class Item {
		public int blockIndex;
	}
	public Item[] itemLibrary = new Item[1];
	public int selection = 1;
}
