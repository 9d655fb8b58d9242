/*
 * Applies the tracked head pose the same way the base driver does, while also keeping the last
 * local position that tracking supplied.
 */
using UnityEngine;
using UnityEngine.InputSystem.XR;

public class HeadPoser : TrackedPoseDriver {
	public Vector3 RawLocalPosition { get; private set; }
	[SerializeField] private Transform hinge;

	protected override void SetLocalTransform( Vector3 newPosition, Quaternion newRotation ) {
		if (this.trackingType == TrackingType.RotationOnly || this.trackingType == TrackingType.RotationAndPosition) {
			this.transform.localRotation = newRotation;
		}

		if (this.trackingType == TrackingType.PositionOnly || this.trackingType == TrackingType.RotationAndPosition) {
			this.transform.localPosition = newPosition;
			// This value is updated only when tracking includes position, so with RotationOnly it
			// keeps its previous value.
			this.RawLocalPosition = newPosition;
		}
	}
}
