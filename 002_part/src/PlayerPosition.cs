/*
 * Each frame it asks Generator which cells a 1×2×1 box at the player covers, keeping them for
 * Pickaxe's placement check, and swaps CharacterMotor's speed and gravity between water values and
 * the originals.
 */
using System.Collections;
using UnityEngine;

public class PlayerPosition : MonoBehaviour
{
	public Generator gen;
	public CharacterMotor playerMovement;
	public ArrayList occupiedSpaces = new ArrayList(1);
	public float waterSpeed = 3f;
	public float waterGravity = 5f;
	private Transform thisTransform;
	private float normalSpeed;
	private float normalGravity;

	private void Start()
	{
		// The starting values are saved once so leaving water can restore them.
		this.normalSpeed = this.playerMovement.movement.maxForwardSpeed;
		this.normalGravity = this.playerMovement.movement.gravity;
		this.thisTransform = base.transform;
	}

	private void Update()
	{
		// The list is replaced each frame, not appended to.
		this.occupiedSpaces = this.gen.TestPlayerPosition(this.thisTransform.position, new Vector3(1f, 2f, 1f));
		if (this.gen.PlayerBouyancy(this.thisTransform.position, new Vector3(1f, 2f, 1f)))
		{
			this.playerMovement.movement.maxForwardSpeed = this.waterSpeed;
			this.playerMovement.movement.gravity = this.waterGravity;
		}
		else
		{
			this.playerMovement.movement.maxForwardSpeed = this.normalSpeed;
			this.playerMovement.movement.gravity = this.normalGravity;
		}
	}
}
