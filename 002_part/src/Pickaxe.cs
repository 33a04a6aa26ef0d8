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
	private int MouseOne;
	private bool canPlaceBlock = true;

	public Pickaxe()
	{
	}

	public void LeftMouse()
	{
		this.MouseOne = 1;
	}

	public void RightMouse()
	{
		this.MouseOne = 2;
	}

	private void Start()
	{
		this.thisTransform = base.transform;
		this.removeCubeRenderer = this.removeCube.GetComponent<Renderer>();
	}

	private void Update()
	{
		Vector3 vector3;
		this.fwd = base.transform.TransformDirection(Vector3.forward);
		RaycastHit raycastHit;
		if (!Physics.Raycast(this.thisTransform.position, this.fwd, out raycastHit, 5, this.mask))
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
			// Stepping 0.2 back along the surface normal lands inside the block that was hit, and
			// flooring plus 0.5 snaps to that cell's center. A hit at x = 3.0 with normal +x gives
			// 2.8, so 2.5.
			vector3 = raycastHit.point - 0.2f * raycastHit.normal;
			this.removeCube.position = new Vector3(Mathf.Floor(vector3.x) + 0.5f, Mathf.Floor(vector3.y) + 0.5f, Mathf.Floor(vector3.z) + 0.5f);
			// Stepping outward instead lands in the empty neighbour cell: 3.2 gives 3.5.
			vector3 = raycastHit.point + 0.2f * raycastHit.normal;
			this.placementCube.position = new Vector3(Mathf.Floor(vector3.x) + 0.5f, Mathf.Floor(vector3.y) + 0.5f, Mathf.Floor(vector3.z) + 0.5f);
		}
		if (Time.timeScale == 1f)
		{
			if (this.MouseOne == 1)
			{
				this.MouseOne = 0;
				this.fwd = base.transform.TransformDirection(Vector3.forward);
				RaycastHit raycastHit1;
				if (Physics.Raycast(this.thisTransform.position, this.fwd, out raycastHit1, 5, this.mask))
				{
					Vector3[] vector3Array = new Vector3[2];
					vector3Array[0] = this.removeCube.position;
					// The x of the second element carries the block index, and 0 here removes the
					// block.
					vector3Array[1] = new Vector3(0f, 0f, 0f);
					raycastHit1.transform.SendMessageUpwards("UpdateBlock", vector3Array, SendMessageOptions.DontRequireReceiver);
				}
			}
			// selection is 1-based, and a blockIndex below 0 marks an item that cannot be placed.
			if (this.MouseOne == 2 && this.inventory.itemLibrary[this.inventory.selection - 1].blockIndex > -1)
			{
				this.MouseOne = 0;
				this.fwd = base.transform.TransformDirection(Vector3.forward);
				this.canPlaceBlock = true;
				// A block is never placed in a cell the player occupies.
				for (int i = 0; i < this.playerPositionScript.occupiedSpaces.Count; i++)
				{
					if ((Vector3)this.playerPositionScript.occupiedSpaces[i] == this.placementCube.position)
					{
						this.canPlaceBlock = false;
						break;
					}
				}
				RaycastHit raycastHit2;
				if (Physics.Raycast(this.thisTransform.position, this.fwd, out raycastHit2, 5, this.mask) && this.canPlaceBlock)
				{
					Vector3[] vector3Array1 = new Vector3[2];
					vector3Array1[0] = this.placementCube.position;
					vector3Array1[1] = new Vector3((float)this.inventory.itemLibrary[this.inventory.selection - 1].blockIndex, 0f, 0f);
					raycastHit2.transform.SendMessageUpwards("UpdateBlock", vector3Array1, SendMessageOptions.DontRequireReceiver);
				}
			}
			else if (this.MouseOne == 2)
			{
				// A click with an item that cannot be placed is used up too.
				this.MouseOne = 0;
			}
		}
	}
}
