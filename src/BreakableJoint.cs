/*
 * Attaches this object to a rigidbody or articulation body with a fixed joint that breaks when
 * force or torque exceeds 100. When it breaks, both the joint and this component are destroyed.
 */
using UnityEngine;

public class BreakableJoint : MonoBehaviour
{
	private const float breakForce = 100, breakTorque = 100;

	private FixedJoint joint;

	public void ConnectBody(Rigidbody body)
	{
		joint = gameObject.AddComponent<FixedJoint>();
		joint.connectedBody = body;
		joint.breakForce = breakForce;
		joint.breakTorque = breakTorque;
	}

	public void ConnectBody(ArticulationBody body)
	{
		joint = gameObject.AddComponent<FixedJoint>();
		joint.connectedArticulationBody = body;
		joint.breakForce = breakForce;
		joint.breakTorque = breakTorque;
	}

	private void OnJointBreak(float breakForce)
	{
		Destroy(joint);
		Destroy(this);
	}
}
