/*
 * Turns an object into a fixed climbing hold: its body is made kinematic, fully frozen and given
 * mass 10000, and a selecting hand is welded to it by a FixedJoint that is destroyed on release.
 */
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;

namespace Interaction
{
  [RequireComponent(typeof(Rigidbody))]
  public class ClimbInteractable : AttachInteractable
  {
    #region Fields

    FixedJoint joint;

    #endregion
    #region Methods

    /// <summary>
    /// Reset runs in the editor when the component is added or reset, so the body is configured
    /// before play as well as in Awake.
    /// </summary>
    protected override void Reset()
    {
      SetupRigidbody();
    }

    protected override void Awake()
    {
      base.Awake();
      SetupRigidbody();
    }

    protected override void OnSelectEntered(SelectEnterEventArgs args)
    {
      base.OnSelectEntered(args);
      if (args.interactor is HandInteractor hand) Connect(hand);
    }

    protected override void OnSelectExited(SelectExitEventArgs args)
    {
      base.OnSelectExited(args);
      Disconnect();
    }

    private void SetupRigidbody()
    {
      var rigidbody = GetComponent<Rigidbody>();
      rigidbody.mass = 10000;
      rigidbody.isKinematic = true;
      rigidbody.constraints = RigidbodyConstraints.FreezeAll;
    }

    private void Connect(HandInteractor interactor)
    {
      // An existing joint is reused, so a later hand only replaces the connected body and mass
      // scale.
      if (!joint) joint = gameObject.AddComponent<FixedJoint>();
      joint.connectedBody = interactor.GetComponent<Rigidbody>();
      joint.massScale = Rigidbody.mass / joint.connectedBody.mass;
    }

    private void Disconnect()
    {
      if (joint)
      {
        Destroy(joint);
        joint = null;
      }
    }

    #endregion
  }
}
