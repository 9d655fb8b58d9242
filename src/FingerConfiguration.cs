/*
 * Holds one shared set of joint and rigidbody settings for finger chains and writes them onto
 * joints. ApplyToTargets finds every FingerPoser under each stored target and applies the settings
 * to each finger chain and to the thumb chain. Every joint in a chain gets the same limits, drive
 * and flags, while its rigidbody mass scales geometrically with its depth in the chain.
 */
using UnityEngine;

/// <summary>
/// Houses configuration for the fingers
/// </summary>
[CreateAssetMenu(menuName = "Configuration/Finger")]
public class FingerConfiguration : ScriptableObject
{
  [Header("Joint")]
  [SerializeField]
  private float limitSpring;
  [SerializeField]
  private float limitDamper;
  [SerializeField]
  private float lowLimit;
  [SerializeField]
  private float lowLimitBounciness;
  [SerializeField]
  private float lowLimitContactDistance;
  [SerializeField]
  private float highLimit;
  [SerializeField]
  private float highLimitBounciness;
  [SerializeField]
  private float highLimitContactDistance;
  [Space]
  [SerializeField]
  private float spring;
  [SerializeField]
  private float damper;
  /// <summary>
  /// The default of infinity leaves the angular X drive's force uncapped.
  /// </summary>
  [SerializeField]
  private float maxForce = float.PositiveInfinity;
  [Space]
  [SerializeField]
  private bool useProjection;
  [SerializeField]
  private float projectionDistance = 0.1f;
  [SerializeField]
  private float projectionAngle = 180f;
  [Space]
  [SerializeField]
  private bool swapBodies;
  [SerializeField]
  private bool enableCollision;
  [SerializeField]
  private bool enablePreprocessing;
  [Header("Rigidbody")]
  [SerializeField]
  private float startMass = 1f;
  [SerializeField]
  private float massFactor = 1f;
  [SerializeField]
  private float drag;
  [SerializeField]
  private float angularDrag;
  [SerializeField]
  private bool useGravity = true;
  [SerializeField]
  private bool isKinematic;
  /// <summary>
  /// Not drawn in the inspector; ApplyToTargets searches each of these objects and its children for
  /// FingerPoser components.
  /// </summary>
  [SerializeField, HideInInspector]
  private GameObject[] targets;

  public void ApplyToTargets()
  {
    foreach (var target in targets)
      foreach (var poser in target.GetComponentsInChildren<FingerPoser>())
      {
        foreach (var root in poser.FingerRoots)
          Apply(root, false);
        Apply(poser.ThumbRoot, true);
      }
  }

  public void Apply(ConfigurableJoint root, bool isThumb)
  {
    //the chain runs from the root joint down through its child joints (root, middle, tip)
    var chain = root.GetComponentsInChildren<ConfigurableJoint>();
    // GetComponentsInChildren includes the root itself, so index 0 is the root joint and higher
    // indices lie further down the chain.
    for (var i = 0; i < chain.Length; i++)
      Apply(chain[i], isThumb, i);
  }

  private void Apply(ConfigurableJoint joint, bool isThumb, int chainIndex)
  {
    joint.lowAngularXLimit = new SoftJointLimit { limit = lowLimit, bounciness = lowLimitBounciness, contactDistance = lowLimitContactDistance };
    // These limits also bound FingerPoser.ApplyTarget, which clamps every target rotation between
    // lowLimit and highLimit.
    joint.highAngularXLimit = new SoftJointLimit { limit = highLimit, bounciness = highLimitBounciness, contactDistance = highLimitContactDistance };
    joint.angularXLimitSpring = new SoftJointLimitSpring { spring = limitSpring, damper = limitDamper };
    // Only the angular X drive is set, matching FingerPoser's rotations about local X.
    joint.angularXDrive = new JointDrive { positionSpring = spring, positionDamper = damper, maximumForce = maxForce };
    joint.projectionMode = useProjection ? JointProjectionMode.PositionAndRotation : JointProjectionMode.None;
    joint.projectionDistance = projectionDistance;
    joint.projectionAngle = projectionAngle;
    joint.swapBodies = swapBodies;
    joint.enableCollision = enableCollision;
    joint.enablePreprocessing = enablePreprocessing;

    //each link down the chain is massFactor times the mass of the one above
    var body = joint.GetComponent<Rigidbody>();
    // Example: startMass 1 and massFactor 0.5 give masses of 1, 0.5 and 0.25 for indices 0, 1 and
    // 2. A factor of 1 keeps every link at startMass.
    body.mass = startMass * Mathf.Pow(massFactor, chainIndex);
    body.drag = drag;
    body.angularDrag = angularDrag;
    body.useGravity = useGravity;
    body.isKinematic = isKinematic;
  }
}
