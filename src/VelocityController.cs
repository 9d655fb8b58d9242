using System.Collections;
using UnityEngine;
using UnityEngine.SpatialTracking;
using UnityEngine.XR.Interaction.Toolkit;

/// <summary>
/// Acts similarly to ActionBasedController, but works through velocity and torque instead of positional/rotational control
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class VelocityController : ActionBasedController
{
  [SerializeField]
  [Range(0f, 1f)]
  private float velocityDamp = 0.75f;
  [SerializeField]
  [Range(0f, 1f)]
  private float angularVelocityDamp = 0.75f;

  public Rigidbody Rigidbody { get; private set; }

  /// <summary>
  /// Velocity controlled controllers can be locked in place
  /// </summary>
  public Vector3? LockPosition { get; set; } = null;
  public Quaternion? LockRotation { get; set; } = null;

  /// <summary>
  /// Target position/rotation each frame
  /// </summary>
  public Vector3? TargetLocalPosition { get; private set; } = null;
  public Quaternion? TargetLocalRotation { get; private set; } = null;

  private Movement movement;
  private bool initialized;
  private XRControllerState controllerState = new XRControllerState();

  protected override void Awake()
  {
    base.Awake();

    Rigidbody = GetComponent<Rigidbody>();
    movement = GetComponentInParent<Movement>();
    movement.DidFixedUpdate += OnMovementUpdate;
    Rigidbody.maxAngularVelocity = 35.0f;
  }

  private void Start()
  {
    StartCoroutine(InitializeTransform()); //waits until early init has occured
  }

  private void OnMovementUpdate()
  {
    if (!initialized)
      return;

    if (enableInputTracking)
      UpdateTrackingInput(controllerState);

    ApplyControllerState(XRInteractionUpdateOrder.UpdatePhase.Fixed, controllerState);
  }

  /// <summary>
  /// Applies position and rotation of controller based on velocity and torque instead
  /// </summary>
  protected override void ApplyControllerState(XRInteractionUpdateOrder.UpdatePhase updatePhase,
    XRControllerState controllerState)
  {
    if (controllerState is null)
      return;

    if(updatePhase == XRInteractionUpdateOrder.UpdatePhase.Fixed)
    {
      //position
      if((controllerState.poseDataFlags & PoseDataFlags.Position) != 0)
      {
        TargetLocalPosition = controllerState.position;
        ApplyPosition((Vector3)TargetLocalPosition);
      }
      else
        TargetLocalPosition = null;

      //rotation
      if((controllerState.poseDataFlags & PoseDataFlags.Rotation) != 0)
      {
        TargetLocalRotation = controllerState.rotation;
        ApplyRotation((Quaternion)TargetLocalRotation);
      }
      else
        TargetLocalRotation = null;
    }

    //using velocity control, no need for the controller object to actually move
    controllerState.poseDataFlags = PoseDataFlags.NoData;
    base.ApplyControllerState(updatePhase, controllerState);
  }

  /// <summary>
  /// Sets up controller to valid initial transform
  /// </summary>
  private IEnumerator InitializeTransform()
  {
    UpdateTrackingInput(controllerState);

    while((controllerState.poseDataFlags & PoseDataFlags.Position) == 0 ||
      (controllerState.poseDataFlags & PoseDataFlags.Rotation) == 0)
    {
      yield return null; //initial position is invalid
      UpdateTrackingInput(controllerState);
    }

    Rigidbody.velocity = Vector3.zero;
    Rigidbody.angularVelocity = Vector3.zero;

    transform.localPosition = controllerState.position;
    transform.localRotation = controllerState.rotation;

    initialized = true;
  }

  /// <summary>
  /// Applies velocity to the rigidbody and moves it towards targetPosition in 1 frame
  /// </summary>
  private void ApplyPosition(Vector3 targetPosition)
  {
    if(LockPosition is not null)
    {
      Rigidbody.velocity = Vector3.zero;
      Rigidbody.position = (Vector3)LockPosition;
    }
    else
    {
      Rigidbody.velocity *= velocityDamp; //damp and slow rigidbody velocity
      var v = CalculateVelocity(targetPosition);
      if (v.IsValidVelocity())
        Rigidbody.velocity = v;
    }
  }

  /// <summary>
  /// Calculates velocity using movement position to preserve playspace momentum
  /// </summary>
  private Vector3 CalculateVelocity(Vector3 targetPosition)
  {
    var finalTargetPosition = movement.Rigidbody.position + targetPosition;
    var positionDifference = finalTargetPosition - Rigidbody.position;
    return positionDifference / Time.deltaTime;
  }

  /// <summary>
  /// Applies torque to the rigidbody and rotates it towards targetRotation in 1 frame
  /// </summary>
  private void ApplyRotation(Quaternion targetRotation)
  {
    if (LockRotation is not null)
    {
      Rigidbody.angularVelocity = Vector3.zero;
      Rigidbody.rotation = (Quaternion)LockRotation;
    }
    else
    {
      Rigidbody.angularVelocity *= angularVelocityDamp;
      var av = CalculateAngularVelocity(targetRotation);
      if (av.IsValidVelocity())
        Rigidbody.angularVelocity = av;
    }
  }

  /// <summary>
  /// Calculates angular velocity using movement rotation to preserve playspace momentum
  /// </summary>
  private Vector3 CalculateAngularVelocity(Quaternion targetRotation)
  {
    var finalTargetRotation = movement.transform.rotation * targetRotation;
    var deltaRotation = finalTargetRotation * Quaternion.Inverse(Rigidbody.rotation);
    deltaRotation.ToAngleAxis(out var angleDegrees, out var rotationAxis);
    if (angleDegrees > 180f) //angles above 180 are wrapped to the shorter, negative rotation
      angleDegrees -= 360f; //e.g. 360 -> 360 - 360 = 0

    var rotationAxisRadians = angleDegrees * Mathf.Deg2Rad * rotationAxis;
    return rotationAxisRadians / Time.deltaTime;
  }
}

public static class VelocityExtensions
{
  /// <summary>
  /// Checks if calculated velocity results are valid
  /// </summary>
  public static bool IsValidVelocity(this Vector3 velocity)
  {
    return !float.IsNaN(velocity.x) && !float.IsInfinity(velocity.x);
  }
}
