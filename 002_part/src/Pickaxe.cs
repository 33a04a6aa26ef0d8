/*
 * Each frame it casts a ray up to 5 units forward from this object against the mask, snaps one
 * marker cube to the grid cell just behind the hit surface and the other to the cell just in
 * front, and hides the remove marker on a miss. LeftMouse and RightMouse only record a pending
 * click, which Update handles while Time.timeScale is 1. A left click sends UpdateBlock up the hit
 * object's hierarchy with the remove cell, and a right click sends the placement cell with the
 * selected item's block index unless PlayerPosition lists that cell as occupied.
 */
using UnityEngine;

public class Pickaxe : MonoBehaviour
{
	public Generator gen;
	public PlayerPosition playerPositionScript;
	public Inventory inventory;
	public Transform removeCube;
	public Transform placementCube;
	public bool useRemoveCube = true;
	public LayerMask mask;
	private Transform thisTransform;
	private Renderer removeCubeRenderer;
	private Vector3 fwd;
	private int pendingClick;
	private bool canPlaceBlock = true;

	public void LeftMouse()
	{
		this.pendingClick = 1;
	}

	public void RightMouse()
	{
		this.pendingClick = 2;
	}

	private void Start()
	{
		this.thisTransform = base.transform;
		this.removeCubeRenderer = this.removeCube.GetComponent<Renderer>();
	}

	private void Update()
	{
		Vector3 point;
		this.fwd = base.transform.TransformDirection(Vector3.forward);
		RaycastHit hit;
		if (!Physics.Raycast(this.thisTransform.position, this.fwd, out hit, 5, this.mask))
		{
			if (this.useRemoveCube)
			{
				this.removeCubeRenderer.enabled = false;
			}
		}
		else
		{
			if (this.useRemoveCube)
			{
				this.removeCubeRenderer.enabled = true;
			}
			point = hit.point - 0.2f * hit.normal;
			this.removeCube.position = new Vector3(Mathf.Floor(point.x) + 0.5f, Mathf.Floor(point.y) + 0.5f, Mathf.Floor(point.z) + 0.5f);
			point = hit.point + 0.2f * hit.normal;
			this.placementCube.position = new Vector3(Mathf.Floor(point.x) + 0.5f, Mathf.Floor(point.y) + 0.5f, Mathf.Floor(point.z) + 0.5f);
		}
		// While timeScale differs from 1, a pending click stays stored and runs once it returns to
		// 1.
		if (Time.timeScale == 1f)
		{
			if (this.pendingClick == 1)
			{
				this.pendingClick = 0;
				this.fwd = base.transform.TransformDirection(Vector3.forward);
				RaycastHit clickHit;
				// The ray is cast again, so a click that now misses is dropped.
				if (Physics.Raycast(this.thisTransform.position, this.fwd, out clickHit, 5, this.mask))
				{
					Vector3[] placementInfo = new Vector3[2];
					placementInfo[0] = this.removeCube.position;
					// A zero second entry goes with a removal; placement puts the block index in
					// its x.
					placementInfo[1] = Vector3.zero;
					clickHit.transform.SendMessageUpwards("UpdateBlock", placementInfo, SendMessageOptions.DontRequireReceiver);
				}
			}
			// selection is read as a 1-based index into itemLibrary, and only a blockIndex of 0 or
			// more can be placed.
			if (this.pendingClick == 2 && this.inventory.itemLibrary[this.inventory.selection - 1].blockIndex > -1)
			{
				this.pendingClick = 0;
				this.fwd = base.transform.TransformDirection(Vector3.forward);
				this.canPlaceBlock = true;
				for (int i = 0; i < this.playerPositionScript.occupiedSpaces.Count; i++)
				{
					// The cell is refused if it matches any space the player's box covers.
					if ((Vector3)this.playerPositionScript.occupiedSpaces[i] == this.placementCube.position)
					{
						this.canPlaceBlock = false;
						break;
					}
				}
				RaycastHit clickHit;
				if (Physics.Raycast(this.thisTransform.position, this.fwd, out clickHit, 5, this.mask) && this.canPlaceBlock)
				{
					Vector3[] placementInfo = new Vector3[2];
					placementInfo[0] = this.placementCube.position;
					placementInfo[1] = new Vector3(this.inventory.itemLibrary[this.inventory.selection - 1].blockIndex, 0f, 0f);
					clickHit.transform.SendMessageUpwards("UpdateBlock", placementInfo, SendMessageOptions.DontRequireReceiver);
				}
			}
			else if (this.pendingClick == 2)
			{
				// A click with an item that cannot be placed is used up too.
				this.pendingClick = 0;
			}
		}
	}
}
