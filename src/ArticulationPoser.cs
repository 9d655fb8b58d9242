/*
 * Poses an articulation hierarchy using targets that a subclass computes. Awake sizes a target
 * buffer from the root's degrees of freedom and gives every child joint the same stiffness and
 * damping. On each physics step, while the tracking action reads as held, the subclass refills the
 * buffer and the buffer is pushed to the body.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Applies inputs to the articulation drives accordingly
/// </summary>
[RequireComponent(typeof(ArticulationBody))]
public abstract class ArticulationPoser : MonoBehaviour
{
  [SerializeField]
  private InputActionProperty isTracked;
  [SerializeField]
  private float stiffness;
  [SerializeField]
  private float damping;

  private ArticulationBody body;
  private List<int> startIndices;
  private List<float> driveTargets;

  protected abstract void UpdateDriveTargets(IReadOnlyList<int> indices, List<float> driveTargets);

  protected virtual void Awake()
  {
    body = GetComponent<ArticulationBody>();

    startIndices = new List<int>();
    // GetDofStartIndices fills startIndices with each link's offset and returns the total
    // degree-of-freedom count. The buffer therefore starts as that many zeros and matches the
    // length SetDriveTargets expects.
    driveTargets = new List<float>(new float[body.GetDofStartIndices(startIndices)]);

    foreach (var joint in GetComponentsInChildren<ArticulationBody>())
      SetupBody(joint, stiffness, damping);

    if(isTracked.action is not null)
    {
      isTracked.action.started += _ => OnTrackingEntered();
      isTracked.action.canceled += _ => OnTrackingExited();
    }
  }

  protected virtual void OnEnable()
  {
    isTracked.action?.Enable();
  }

  protected virtual void OnDisable()
  {
    isTracked.action?.Disable();
  }

  private void FixedUpdate()
  {
    // When no action is bound, the lifted comparison null < 0.5f is false, so targets are still
    // applied on every step.
    if (isTracked.action?.ReadValue<float>() < 0.5f)
      return;

    UpdateDriveTargets(startIndices, driveTargets);
    body.SetDriveTargets(driveTargets);
  }

  protected virtual void OnTrackingEntered()
  {
    UpdateDriveTargets(startIndices, driveTargets);
    body.SetDriveTargets(driveTargets);

    // Builds one zero per entry, so the velocity list has the same length as the target list.
    body.SetDriveTargetVelocities(driveTargets.Select(a => 0.0f).ToList());
  }

  protected virtual void OnTrackingExited()
  {
  }

  protected void SetDriveTarget(ArticulationBody body, float target)
  {
    // Drives are structs, so each one is copied, edited and assigned back; otherwise the change
    // would not reach the body.
    var xDrive = body.xDrive;
    xDrive.target = target;
    body.xDrive = xDrive;

    var yDrive = body.yDrive;
    yDrive.target = target;
    body.yDrive = yDrive;

    var zDrive = body.zDrive;
    zDrive.target = target;
    body.zDrive = zDrive;
  }

  private void SetupBody(ArticulationBody body, float stiffness, float damping)
  {
    var xDrive = body.xDrive;
    xDrive.stiffness = stiffness;
    xDrive.damping = damping;
    body.xDrive = xDrive;

    var yDrive = body.yDrive;
    yDrive.stiffness = stiffness;
    yDrive.damping = damping;
    body.yDrive = yDrive;

    var zDrive = body.zDrive;
    zDrive.stiffness = stiffness;
    zDrive.damping = damping;
    body.zDrive = zDrive;
  }
}
