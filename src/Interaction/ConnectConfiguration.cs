/*
 * Stores joint settings as a ScriptableObject asset and copies them onto ConfigurableJoints. An
 * asset becomes the shared static Default through SetAsDefault. ApplyDefault always locks all six
 * linear and angular motions, and it also copies projection, body swapping, collision and
 * preprocessing settings only once a Default has been set.
 */
using UnityEngine;

namespace Interaction
{
  [CreateAssetMenu(menuName = "Configuration/Connection")]
  public class ConnectConfiguration : ScriptableObject
  {
    #region Fields

    [Header("Joint")]
    [SerializeField]
    float linearSpring;
    [SerializeField]
    float linearDamper;
    [SerializeField]
    float linearMaxForce = Mathf.Infinity;
    [Space]
    [SerializeField]
    float slerpSpring;
    [SerializeField]
    float slerpDamper;
    [SerializeField]
    float slerpMaxForce = Mathf.Infinity;
    [Space]
    [SerializeField]
    bool useProjection;
    [SerializeField]
    float projectionDistance = .1f;
    [SerializeField]
    float projectionAngle = 180;
    [Space]
    [SerializeField]
    bool swapBodies = false;
    [SerializeField]
    bool enableCollision = false;
    [SerializeField]
    bool enablePreprocessing;

    /// <summary>
    /// Static and assigned only by SetAsDefault, so it stays null until some asset calls it, and
    /// the last caller wins.
    /// </summary>
    public static ConnectConfiguration Default;

    #endregion
    #region Methods

    public void SetAsDefault() => Default = this;

    public static void ApplyDefault(ConfigurableJoint joint)
    {
      if (Default) Default.Apply(joint);
      else ApplyMotion(joint);
    }

    public void Apply(ConfigurableJoint joint)
    {
      ApplyMotion(joint);
      // Projection covers both position and rotation when enabled; projectionDistance and
      // projectionAngle are still copied when it is off.
      joint.projectionMode = useProjection ? JointProjectionMode.PositionAndRotation : JointProjectionMode.None;
      joint.projectionDistance = projectionDistance;
      joint.projectionAngle = projectionAngle;
      joint.swapBodies = swapBodies;
      joint.enableCollision = enableCollision;
      joint.enablePreprocessing = enablePreprocessing;
    }

    static void ApplyMotion(ConfigurableJoint joint)
    {
      joint.xMotion = ConfigurableJointMotion.Locked;
      joint.yMotion = ConfigurableJointMotion.Locked;
      joint.zMotion = ConfigurableJointMotion.Locked;
      joint.angularXMotion = ConfigurableJointMotion.Locked;
      joint.angularYMotion = ConfigurableJointMotion.Locked;
      joint.angularZMotion = ConfigurableJointMotion.Locked;
    }

    #endregion
  }
}
