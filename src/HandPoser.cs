/*
 * Drives a physics hand toward the tracked controller pose through a ConfigurableJoint instead of
 * setting its transform directly. Update reads the pose through ReadPose and writes it into the
 * joint's connected anchor and target rotation, and FixedUpdate can teleport the body when it
 * falls too far behind that target. EnterClimb and ExitClimb swap the hand's mass and rebalance
 * the joint's mass scale to match. Awake must run first, since every later method uses the cached
 * components.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;

public class HandPoser : MonoBehaviour {
	public ConfigurableJoint Joint { get; private set; }
	public Rigidbody Rigidbody { get; private set; }
	public Movement Movement { get; private set; }
	public float DefaultMass { get; private set; }

	[SerializeField] private InputActionProperty positionAction;
	[SerializeField] private InputActionProperty rotationAction;
	[SerializeField] private InputActionProperty isTrackedAction;
	[Space]
	[SerializeField] private GameObject model;
	[Space]
	[SerializeField] private bool snapPosition;
	[SerializeField] private float snapPositionThresholdSquared;

	private void OnValidate() {
		// The floor keeps the snap distance at least 0.5 units, because a squared threshold of
		// 0.25 is 0.5 squared.
		if (snapPositionThresholdSquared < 0.25f) snapPositionThresholdSquared = 0.25f;
	}

	private void Awake() {
		Joint = this.GetComponent<ConfigurableJoint>();
		Rigidbody = this.GetComponent<Rigidbody>();
		Movement = GetComponentInParent<Movement>();
		DefaultMass = Rigidbody.mass;

		// Tell UnityEngine.XR.Interaction.Toolkit not to handle the hand tracking
		var controller = this.GetComponent<UnityEngine.XR.Interaction.Toolkit.XRBaseController>();
		if (controller) {
			controller.GetControllerState( out var state );
			// Clearing the flags stops the toolkit controller from applying the pose itself, so
			// the joint is the only thing moving the hand.
			state.poseDataFlags = 0;
			controller.SetControllerState( state );
		}
	}

	private void OnEnable() {
		// Actions have to be enabled before they report values, and OnDisable turns them off
		// again.
		positionAction.action.Enable();
		rotationAction.action.Enable();
		isTrackedAction.action.Enable();
	}

	private void OnDisable() {
		positionAction.action.Disable();
		rotationAction.action.Disable();
		isTrackedAction.action.Disable();
	}

	private void Update() {
		var (position, rotation) = ReadPose();

		if (Joint) {
			// Pose the hands using the joint
			if (position.HasValue) Joint.connectedAnchor = position.Value;
			// The inverse is assigned so the joint drives the hand toward the tracked rotation
			// rather than away from it.
			if (rotation.HasValue) Joint.targetRotation = Quaternion.Inverse( rotation.Value );
		} else Debug.LogWarning( "HandInteractor needs ConfigurableJoint to pose hands." );
	}

	private void FixedUpdate() {
		// Snap to the target position if the joint targets are outside the snap threshold
		if (snapPosition) {
			var anchor = this.transform.TransformPoint( Joint.anchor ); // Get hand world position
			var hand = Joint.connectedBody.transform.TransformPoint( Joint.connectedAnchor ); // Find target world position
			// The comparison uses squared lengths, so no square root is taken; with the floor of
			// 0.25, a gap of 0.6 units squares to 0.36 and snaps.
			if ((anchor - hand).sqrMagnitude > snapPositionThresholdSquared)
				Rigidbody.position = hand - Joint.anchor;
		}
	}

	public void EnterClimb() {
		AdjustMass( Movement.DefaultMass );
	}

	public void ExitClimb() {
		AdjustMass( DefaultMass );
	}

	private (Vector3?, Quaternion?) ReadPose() { // Read a tracked position and rotation from inputs
		Vector3? position = null;
		Quaternion? rotation = null;

		if (positionAction.action?.activeControl?.device is TrackedDevice positionDevice) { // If we've got a tracked device
			// Position is read only when the device's tracking state has the Position bit set;
			// otherwise it stays null.
			var isPosition = ((UnityEngine.XR.InputTrackingState)positionDevice.trackingState.ReadValue() & UnityEngine.XR.InputTrackingState.Position) != 0;
			if (isPosition)
				position = positionAction.action.ReadValue<Vector3>();
		}

		if (rotationAction.action?.activeControl?.device is TrackedDevice rotationDevice) {
			var isRotation = ((UnityEngine.XR.InputTrackingState)rotationDevice.trackingState.ReadValue() & UnityEngine.XR.InputTrackingState.Rotation) != 0;
			if (isRotation)
				rotation = rotationAction.action.ReadValue<Quaternion>();
		}

		// A degenerate reading with zero angles and w near zero becomes identity, so the inverse
		// in Update always gets a usable rotation.
		if (rotation?.eulerAngles == Vector3.zero && Mathf.Approximately( rotation?.w ?? 0f, 0f )) rotation = Quaternion.identity;

		return (position, rotation);
	}

	private void AdjustMass( float mass ) {
		Rigidbody.mass = mass;
		// The scale is the connected body's mass over the new hand mass, so a connected mass of 70
		// and a hand mass of 1 gives 70.
		Joint.massScale = Joint.connectedBody.mass / mass;
	}
}
