/*
 * Adds upward velocity to the rigidbody when Jump is called, sized to reach jumpHeight under the
 * scene gravity. The input action is enabled only while this component is.
 */
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(Rigidbody))]
public class JumpProvider : MonoBehaviour
{
    [SerializeField] private InputActionProperty jumpActionProperty;
    [SerializeField] private float jumpHeight = 2f;

    public InputAction Action => jumpActionProperty.action;

    private Rigidbody rigidbody;
    
    private void Awake()
    {
        rigidbody = GetComponent<Rigidbody>();
    }

    private void OnEnable()
    {
        jumpActionProperty.action?.Enable();
    }
    
    private void OnDisable()
    {
        jumpActionProperty.action?.Disable();
    }

    public void Jump()
    {
        Vector3 jumpVelocity = CalculateVelocity();

        if (jumpVelocity.IsValidVelocity())
        {
            rigidbody.velocity += jumpVelocity;
        }
    }

    private Vector3 CalculateVelocity()
    {
        Vector3 direction = Vector3.up;
        // From v squared equals 2gh: a height of 2 with gravity 9.81 gives about 6.26. The result
        // is added to the current velocity, so a falling body rises less.
        float velocity = Mathf.Sqrt(2 * jumpHeight * Physics.gravity.magnitude);
        return direction * velocity;
    }
}
