using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.XR.Interaction.Toolkit;

/// <summary>
/// Player movement based on Velocity (Player responds to Input as if it had increased weight)
/// </summary>
public class VelocityMoveProvider : LocomotionProvider
{
  [SerializeField]
  [Tooltip("In m/s")]
  private float walkSpeed = 1f;
  [SerializeField]
  [Tooltip("In m/s")]
  private float sprintSpeed = 1.5f;
  [SerializeField]
  [Tooltip("In Degree/s")]
  private float turnSpeed = 45f;

  [SerializeField]
  private Transform forwardSource;

  [SerializeField]
  private InputActionReference moveAction;
  [SerializeField]
  private InputActionReference sprintAction;
  [SerializeField]
  private InputActionReference turnAction;

  //used to check which input is used to decide speed
  public bool CanSprint { get; private set; }

  protected override void Awake()
  {
    base.Awake();

    //detect if sprint action occurs
    sprintAction.action.started += (ctx) => CanSprint = true;
    sprintAction.action.canceled += (ctx) => CanSprint = false;
  }

  private void OnEnable()
  {
    moveAction.action.Enable();
    sprintAction.action.Enable();
    turnAction.action.Enable();
  }

  private void OnDisable()
  {
    moveAction.action.Disable();
    sprintAction.action.Disable();
    turnAction.action.Disable();
  }

  //direct move for velocity-based movement
  public Vector3 CalculateTranslation()
  {
    var inputMove = ReadMovementInput();

    if (inputMove.sqrMagnitude < Mathf.Epsilon)
      return Vector3.zero;

    return CalculateDesiredMove(inputMove);
  }

  //direct rotation for velocity-based movement
  public Vector3 CalculateRotation()
  {
    var inputTurn = ReadTurnInput();
    if (Mathf.Abs(inputTurn) < Mathf.Epsilon)
      return Vector3.zero;

    return CalculateDesiredTurn(inputTurn);
  }

  //Movement Inputs Read
  #region Inputs

  /// <summary>
  /// Gets input from the movement action
  /// </summary>
  private Vector2 ReadMovementInput()
  {
    return moveAction.action.ReadValue<Vector2>();
  }

  /// <summary>
  /// Normalises movement input (no input weighting)
  /// </summary>
  private Vector3 CalculateDesiredMove(Vector2 input)
  {
    //forward of player is equal against to helmet wearer's forward
    var inputMoveAsWorld = new Vector3(input.x, 0f, input.y);
    var inputMoveNormalized = Vector3.ClampMagnitude(inputMoveAsWorld, 1f); //clamp movement to be ontop of player (regardless of dir)

    var rigTransform = system.xrRig.rig.transform;

    var up = rigTransform.up;
    var cameraTransform = forwardSource != null ? forwardSource : system.xrRig.cameraGameObject.transform;
    var forward = cameraTransform.forward;

    if (Mathf.Approximately(Mathf.Abs(Vector3.Dot(forward, up)), 1.0f))
      forward = -cameraTransform.up; //looking straight up or down
     
    var cameraForward = Vector3.ProjectOnPlane(forward, up);

    //perform rotation around current player direction 
    var rotation = Quaternion.FromToRotation(rigTransform.forward, cameraForward);
    var speed = CanSprint ? sprintSpeed : walkSpeed;
    var translation = rotation * inputMoveNormalized * (speed * Time.deltaTime);

    return rigTransform.TransformDirection(translation);
  }

  /// <summary>
  /// Gets input froom the left or right horizontal axis
  /// </summary>
  private float ReadTurnInput()
  {
    return turnAction.action.ReadValue<Vector2>().x;
  }

  /// <summary>
  /// Calculates the desired turn
  /// </summary>
  private Vector3 CalculateDesiredTurn(float input)
  {
    return input * turnSpeed * Vector3.up;
  }

  #endregion
}
