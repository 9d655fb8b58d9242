/*
 * Bends hand joints each frame by setting target rotations about local X. Each finger follows its
 * own input action, scaled to at most 75 degrees per joint. The thumb has three states: open, half
 * or full. Half is chosen while the parent hand interactor holds a selection or the thumb input
 * passes 0.5. The force-grab flag overrides input and bends everything fully. Targets are clamped
 * to each joint's angular limits, which FingerConfiguration writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;
using UnityEngine.InputSystem;

public class FingerPoser : MonoBehaviour
{
  [SerializeField]
  private Finger[] fingers;

  [Header("Thumb")]
  [SerializeField]
  private InputActionReference thumbHalfAction;
  [SerializeField]
  private ConfigurableJoint thumbRoot;
  [SerializeField]
  private ConfigurableJoint thumbMiddle;
  [SerializeField]
  private ConfigurableJoint thumbTip;
  [SerializeField]
  private bool forceGrab;

  /// <summary>
  /// The LINQ projection is evaluated each time it is enumerated, so it reflects the current
  /// fingers array.
  /// </summary>
  public IEnumerable<ConfigurableJoint> FingerRoots => fingers.Select(finger => finger.Root);
  public ConfigurableJoint ThumbRoot => thumbRoot;

  //value of 1 if left, -1 if right
  private float interactorSign;
  /// <summary>
  /// Set and cleared by the interactor's select events hooked in Awake, and read in Update to
  /// half-bend the thumb.
  /// </summary>
  private bool isGrabbing;

  [Serializable]
  public class Finger
  {
    [SerializeField]
    private InputActionReference bendAction;

    [Space]
    [SerializeField]
    private ConfigurableJoint root;
    [SerializeField]
    private ConfigurableJoint middle;
    [SerializeField]
    private ConfigurableJoint tip;

    public InputAction BendAction => bendAction.action;

    public ConfigurableJoint Root => root;

    public ConfigurableJoint Middle => middle;

    public ConfigurableJoint Tip => tip;
  }

  private void Reset()
  {
    // On editor reset, starts the array with four finger slots.
    fingers = new Finger[4];
  }

  private void Awake()
  {
    var interactor = GetComponentInParent<Interaction.HandInteractor>();
    //works out which direction to bend hand
    interactorSign = interactor.Sign; 
    interactor.selectEntered.AddListener(_ => EnterGrab());
    interactor.selectExited.AddListener(_ => ExitGrab());
  }

  private void OnEnable()
  {
    //detect which part of the hand bends
    foreach (var finger in fingers)
      finger.BendAction.Enable();
    thumbHalfAction.action.Enable();
  }

  private void OnDisable()
  {
    foreach (var finger in fingers)
      finger.BendAction.Disable();

    thumbHalfAction.action.Disable();
  }

  private void Update()
  {
    //forceGrab - hand is fully bent regardless of input
    if (forceGrab)
    {
      BendThumb(1f);

      foreach (var finger in fingers)
        BendFinger(finger.Root, finger.Middle, finger.Tip, 1f); //all the way in grabbing
    }
    else
    {
      //fingers follow their bend inputs
      foreach (var finger in fingers)
        BendFinger(finger);

      //thumb half bends while grabbing or on input
      if (isGrabbing || thumbHalfAction.action.ReadValue<float>() > 0.5f)
        BendThumb(0.5f);
      else
        BendThumb(0f);
    }
  }

  public void EnterGrab() => isGrabbing = true;

  public void ExitGrab() => isGrabbing = false;

  private void BendThumb(float bend)
  {
    const float maxRotation = 90f; //bend is from 0 to 1 (0 being not grabbing)
    var target = bend * maxRotation;

    // The root and middle joints get half the target and the tip gets all of it. For example, bend
    // 0.5 gives 45, so the joints get 22.5, 22.5 and 45 degrees.
    ApplyTarget(thumbRoot, target * 0.5f);
    ApplyTarget(thumbMiddle, target * 0.5f);
    ApplyTarget(thumbTip, target);
  }

  private void BendFinger(Finger finger)
  {
    var bend = finger.BendAction.ReadValue<float>();
    BendFinger(finger.Root, finger.Middle, finger.Tip, bend);
  }

  private void BendFinger(ConfigurableJoint root, ConfigurableJoint middle, ConfigurableJoint tip, float bend)
  {
    const float maxRotation = 75f;
    // All three joints take the same angle; a bend input of 0.4 gives 30 degrees each before
    // clamping.
    var target = bend * maxRotation;

    ApplyTarget(root, target);
    ApplyTarget(middle, target);
    ApplyTarget(tip, target);
  }

  //anchor target
  private void ApplyTarget(ConfigurableJoint joint, float target)
  {
    //clamp between limits of hinge on local X axis
    target = Mathf.Clamp(target, joint.lowAngularXLimit.limit, joint.highAngularXLimit.limit);
    
    // Rotates only about Vector3.right, so the target acts as a hinge angle in degrees. For
    // example, limits of -10 and 60 turn a target of 75 into 60 before this line.
    joint.targetRotation = Quaternion.Euler(Vector3.right * target);
  }
}
