/*
 * Lowers a chain of joints' bend limit and moves them onto another layer while the parent
 * HandInteractor holds something. Awake collects the chain, records the starting limit and layer,
 * and subscribes to select events. The two handlers then apply or restore those values.
 */
using System.Collections.Generic;
using Interaction;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;

[RequireComponent(typeof(ConfigurableJoint))]
public class JointCollisionLimiter : MonoBehaviour {
	private HandInteractor interactor;
	private ConfigurableJoint[] joints;

	private float defaultLimit;
	private int defaultLayer;

	private void Awake() {
		InitializeJoints();
		this.interactor = GetComponentInParent<HandInteractor>(); // Find the interactor
		// The first joint's limit is used as the default for every joint in the chain.
		this.defaultLimit = this.joints[0].highAngularXLimit.limit;
		this.defaultLayer = this.gameObject.layer;
		this.interactor.selectEntered.AddListener( _ => OnGrabEntered() );
		this.interactor.selectExited.AddListener( _ => OnGrabExited() );
	}

	private void InitializeJoints() {
		var joints = new List<ConfigurableJoint>();
		// The walk goes up through the parents and stops at the first one without a
		// ConfigurableJoint, so index 0 is always this object's own joint.
		for (var joint = this.GetComponent<ConfigurableJoint>(); joint; joint = joint.transform.parent.GetComponent<ConfigurableJoint>()) {
			joints.Add( joint );
		}

		this.joints = joints.ToArray();
	}

	private void OnGrabEntered() { // Decrease the theta limit of the joint, change collision layer
		// Grabbing halves the limit, so a default of 60 degrees becomes 30.
		ApplyLimit( defaultLimit * 0.5f );
		this.SetCollision( false );
	}
	private void OnGrabExited() { // Restore default state
		ApplyLimit( defaultLimit );
		this.SetCollision( true );
	}

	private void ApplyLimit( float limit ) { // Change the high angular X limit for all joints
		foreach (var joint in this.joints) {
			var lim = joint.highAngularXLimit;
			lim.limit = limit;
			joint.highAngularXLimit = lim;
		}
	}

	private void SetCollision( bool enabled ) {
		// Restoring puts every joint on this object's layer, not on whatever layer that joint had
		// before.
		foreach (var joint in this.joints) joint.gameObject.layer = enabled ? this.defaultLayer : LayerMask.NameToLayer( "Player" );
	}
}
