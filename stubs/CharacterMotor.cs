// Stand-in for CharacterMotor, the character controller script of Unity's standard assets: it only
// moves its transform along the input direction, with no collisions, gravity or jumping.
using UnityEngine;

public class CharacterMotor : MonoBehaviour {
	public Vector3 inputMoveDirection;
	public bool inputJump;
	public CharacterMotorMovement movement = new CharacterMotorMovement();

	[System.Serializable]
	public class CharacterMotorMovement {
		public float maxForwardSpeed = 6;
		public float gravity = 20;
	}

	void Update() {
		transform.position = transform.position + inputMoveDirection * movement.maxForwardSpeed * Time.deltaTime;
	}
}
