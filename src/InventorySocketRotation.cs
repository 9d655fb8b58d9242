/*
 * Each frame while the slot holds an item, turns the slot's count label to face the main camera
 * and fades it with distance.
 */
using UnityEngine;
using XRBaseInteractable = UnityEngine.XR.Interaction.Toolkit.XRBaseInteractable;

[DisallowMultipleComponent]
[RequireComponent(typeof(InventorySocket))]
public class InventorySocketRotation : MonoBehaviour
{
	[SerializeField]
	private Vector3 offset;
	[SerializeField]
	private float invisibleDistance;

	private InventorySocket socket;
	private InventorySocketCount count;
	private Transform cameraTransform;

	private void Awake()
	{
		cameraTransform = Camera.main.transform;
		socket = GetComponent<InventorySocket>();
		count = GetComponentInChildren<InventorySocketCount>();
	}

	private void Update()
	{
		XRBaseInteractable target = socket.selectTarget;
		if (target)
		{
			var direction = transform.position - cameraTransform.position;
			var rotation = Quaternion.LookRotation(direction);
			count.transform.rotation = rotation;
			// The offset is applied in camera-facing space and then converted into the slot's
			// local space, so the label stays on the viewer's side of the slot.
			count.transform.localPosition = Quaternion.Inverse(transform.rotation) * rotation * offset;
			// Alpha falls linearly with squared distance. With invisibleDistance 2, a camera 1
			// unit away gives 1 - 1/4 = 0.75, and at 2 units or more the label is invisible.
			count.SetAlpha(Mathf.Clamp01(1 - direction.sqrMagnitude / (invisibleDistance * invisibleDistance)));
		}
	}
}
