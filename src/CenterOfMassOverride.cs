/*
 * At startup, sets the rigidbody's centre of mass to a local-space point, and draws that point as
 * a yellow sphere while the object is selected.
 */
using UnityEngine;

public class CenterOfMassOverride : MonoBehaviour
{
	[SerializeField]
	private Vector3 centerOfMass;

	private void Awake()
	{
		Rigidbody body = GetComponent<Rigidbody>();
		if (body)
			body.centerOfMass = centerOfMass;
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireSphere(transform.TransformPoint(centerOfMass), .1f);
	}
}
