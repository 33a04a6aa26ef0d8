/*
 * Each frame, turns the sideways and forward values from Globals into a local move direction,
 * rotates it into world space, and passes it to the CharacterMotor along with the jump button.
 */
using UnityEngine;

public class FPSControllerInput : MonoBehaviour
{
	private CharacterMotor motor;

	void Awake()
	{
		motor = GetComponent<CharacterMotor>();
	} // End void Awake

	void Update()
	{
		Vector3 directionVector = new Vector3(Globals.MoveSideways, 0, Globals.MoveForwards);
		
		if(directionVector != Vector3.zero) 
		{
			float directionLength = directionVector.magnitude;
			directionVector = directionVector / directionLength;
			directionLength = Mathf.Min(1, directionLength);
			// Squaring shapes the response, so small inputs move slowly: a length of 0.5 becomes
			// 0.25, and lengths above 1 are capped at 1 first.
			directionLength = directionLength * directionLength;
			directionVector = directionVector * directionLength;
		} // Endif
		
		motor.inputMoveDirection = transform.rotation * directionVector;
		motor.inputJump = Input.GetButton("Jump");
	} // End void Update()

} // End Class FPSControllerInput
