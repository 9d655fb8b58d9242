using System;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.XR.Interaction.Toolkit;

/// <summary>
/// Allows for "Grabitation VR" movement
/// Repeatedly applies velocity to the parent rigidbody of its transform
/// </summary>
[RequireComponent(typeof(VelocityMoveProvider))]
[RequireComponent(typeof(JumpProvider))]
[RequireComponent(typeof(CapsuleCollider))]
[RequireComponent(typeof(Rigidbody))]
public class Movement : MonoBehaviour
{
  public Rigidbody Rigidbody { get; private set; }
  public float DefaultMass { get; private set; }

  #region Events

  public event Action DidFixedUpdate;
  public event Action Jumping;

  #endregion

  #region Inspector

  [SerializeField]
  private HingeJoint hinge;
  [SerializeField]
  [Range(0f, 1f)]
  private float velocityDamp = 0.75f;
  [SerializeField]
  private float maxPositionChange = 75f;
  [SerializeField]
  private float headHeight = 0.15f;
  [SerializeField]
  private HeadPoser head;
  [SerializeField]
  private Transform body;
  [SerializeField]
  private PlaySpace playSpace;

  #endregion

  /// <summary>
  /// Specifies the character movement state.
  /// </summary>
  public MovementState State { get; private set; }

  //lists used to hold movement provider and colliders used for climbing
  private XRRig rig;
  private VelocityMoveProvider moveProvider;
  private JumpProvider jumpProvider;
  private CapsuleCollider collider;

  //used to count if the xr rig is climbing or not
  private int climbingHandCount;

  //used for play space
  private Vector3 lastStablePosition;

  private void Awake()
  {
    transform.SetParent(null); //detach from playspace to prevent rotation

    rig = GetComponentInChildren<XRRig>();
    Rigidbody = GetComponent<Rigidbody>();
    moveProvider = GetComponent<VelocityMoveProvider>();
    jumpProvider = GetComponent<JumpProvider>();
    collider = GetComponent<CapsuleCollider>();

    //input for jumping action
    jumpProvider.Action.performed += (_) => TryJump();

    //detecting if a climb has occured by either hand
    foreach(Interaction.HandInteractor hand in GetComponentsInChildren<Interaction.HandInteractor>())
    {
      hand.EnteredClimb += OnClimbEntered;
      hand.ExitedClimb += OnClimbExited;
    }

    State = MovementState.Idle;
    DefaultMass = Rigidbody.mass;

  }

  private void FixedUpdate()
  {
    if (IsGrounded() && State != MovementState.Climbing)
    {
      Vector3 translation = moveProvider.CalculateTranslation();
      Vector3 rotation = moveProvider.CalculateRotation();

      State = translation.sqrMagnitude > Mathf.Epsilon ? (moveProvider.CanSprint ? MovementState.Sprinting : MovementState.Walking) : MovementState.Idle;
      MoveRig(translation);
      TurnRig(rotation);
    }
    UpdateColliderAndBody();

    if (playSpace && playSpace.IsOutOfBounds(transform.position))
      transform.position = lastStablePosition;

    DidFixedUpdate?.Invoke();
  }

  /// <summary>
  /// Checks if the player is grounded by searching for a collider within <see cref="CapsuleCollider.radius"/> below the player
  /// </summary>
  public bool IsGrounded()
  {
    var centerInWorld = Vector3.Scale(collider.center, new Vector3(1f, 0f, 1f));
    var radius = collider.radius * 0.95f;
    Collider[] cols = Physics.OverlapSphere(transform.position + centerInWorld + Vector3.up * (radius - 0.01f), radius);
    if (cols.Any(col => col.gameObject.layer == 3))
    {
      lastStablePosition = transform.position;
      return true;
    }
    else
      return cols.Any(col => col.transform.root != this.transform);
  }

  /// <summary>
  /// Uses velocity to move the rigidbody of the transform (reaches the target from current position in 1 frame)
  /// </summary>
  private void MoveRig(Vector3 translationInWorldSpace)
  {
    if (translationInWorldSpace.sqrMagnitude < Mathf.Epsilon)
      return;

    var currentVelocity = Rigidbody.velocity;
    var currentYVelocity = Vector3.up * currentVelocity.y; //preserves gravacc
    currentVelocity *= velocityDamp;

    var targetPosition = transform.position + translationInWorldSpace;
    var targetVelocity = (targetPosition - Rigidbody.position) / Time.deltaTime;
    if (targetVelocity.IsValidVelocity())
      Rigidbody.velocity = Vector3.MoveTowards(currentVelocity,  //moves velocity to target for smooth movement
            targetVelocity + currentYVelocity,
            maxPositionChange * Time.deltaTime);  //clamp max change
  }

  /// <summary>
  /// Changes target velocity of the Y axis rotational joint
  /// </summary>
  private void TurnRig(Vector3 rotation)
  {
    var headHeightFactor = new Vector3(1f, 0f, 1f);
    hinge.anchor = Vector3.Scale(head.transform.localPosition, headHeightFactor);
    hinge.connectedAnchor = Vector3.Scale(transform.InverseTransformPoint(head.transform.position), headHeightFactor);

    var targetVelocity = rotation == Vector3.zero ? 0f : rotation.y;
    var motor = hinge.motor;
    motor.targetVelocity = targetVelocity;
    hinge.motor = motor;
  }

  /// <summary>
  /// Adjusts the collider height/center according to VRCamera's position
  /// </summary>
  private void UpdateColliderAndBody()
  {
    var targetHeadPosition = head.transform.position;
    var headPositionInBody = transform.InverseTransformPoint(targetHeadPosition);
    var colliderHeight = headPositionInBody.y + headHeight;
    var colliderCenter = new Vector3(headPositionInBody.x, colliderHeight * 0.5f, headPositionInBody.z);

    collider.height = colliderHeight;
    collider.center = colliderCenter;

    body.position = head.transform.position;
    body.rotation = Quaternion.LookRotation(Vector3.ProjectOnPlane(head.transform.forward, Vector3.up));
  }

  /// <summary>
  /// Attempts to jump if <see cref="MovementState"/> is not <see cref="MovementState.Climbing"/> 
  /// </summary>
  private void TryJump()
  {
    if (!IsGrounded() || State == MovementState.Climbing)
      return;

    jumpProvider.Jump();
    State = MovementState.Idle;
    Jumping?.Invoke();
  }

  /// <summary>
  /// Enables climbing movement
  /// </summary>
  private void OnClimbEntered(Interaction.HandInteractor interactor)
  {
    climbingHandCount++;
    Debug.Assert(climbingHandCount < 3 && climbingHandCount > -1, climbingHandCount);

    if(climbingHandCount == 1)
    {
      Rigidbody.useGravity = false;
      State = MovementState.Climbing;
    }

    AdjustMass(interactor.Poser.DefaultMass);
  }

  /// <summary>
  /// Disables climbin movement
  /// </summary>
  private void OnClimbExited(Interaction.HandInteractor interactor)
  {
    climbingHandCount--;
    Debug.Assert(climbingHandCount < 3 && climbingHandCount > -1, climbingHandCount);

    if(climbingHandCount == 0)
    {
      Rigidbody.useGravity = true;
      State = MovementState.Idle;
      AdjustMass(DefaultMass);
    }
  }

  /// <summary>
  /// Changes mass of the rigidbody
  /// </summary>
  private void AdjustMass(float mass)
  {
    Rigidbody.mass = mass;
    hinge.massScale = Rigidbody.mass;
  }

  #region Gizmos

  private void OnDrawGizmosSelected()
  {
    if (!Application.isPlaying)
    {
      collider = GetComponent<CapsuleCollider>();
      Gizmos.color = Color.yellow;
      Gizmos.DrawWireSphere(transform.position + Vector3.up * (collider.radius * 0.95f - 0.01f), collider.radius * 0.95f);
    }
  }

  #endregion
}
