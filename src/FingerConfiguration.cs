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
  [SerializeField, HideInInspector]
  private GameObject[] targets;

  public void ApplyToTargets()
  {
  }

  public void Apply(ConfigurableJoint root, bool isThumb)
  {
  }

  private void Apply(ConfigurableJoint joint, bool isThumb, int chainIndex)
  {
  }
}
