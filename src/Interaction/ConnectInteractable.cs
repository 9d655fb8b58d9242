/*
 * Holds the object to an interactor by a ConfigurableJoint that is created on select and destroyed
 * on release, with every axis locked through ConnectConfiguration. The joint anchors this body at
 * its own attach point, or at the interactor's when none is set, and the scale captured in Awake
 * is restored whenever it disconnects.
 */
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;

namespace Interaction
{
  public class ConnectInteractable : AttachInteractable
  {
    #region Fields

    ConfigurableJoint joint;
    Vector3 defaultScale;

    #endregion
    #region Methods

    protected override void Awake()
    {
      base.Awake();
      defaultScale = transform.localScale;
    }

    protected override void OnSelectEntered(SelectEnterEventArgs args)
    {
      // The joint is built before the base handler runs, so select listeners already see the
      // object connected.
      Connect(args.interactor);
      base.OnSelectEntered(args);
    }

    protected override void OnSelectExited(SelectExitEventArgs args)
    {
      base.OnSelectExited(args);
      Disconnect();
    }

    private void Connect(XRBaseInteractor interactor)
    {
      if (joint) Disconnect();
      var interactionTransform = AttachTransform ? AttachTransform : interactor.attachTransform;
      var interactorRigidbody = interactor.GetComponent<Rigidbody>();

      joint = gameObject.AddComponent<ConfigurableJoint>();
      joint.connectedBody = interactorRigidbody;
      joint.anchor = transform.InverseTransformPoint(interactionTransform.position);
      joint.autoConfigureConnectedAnchor = false;
      joint.connectedAnchor = interactor.attachTransform.localPosition;
      joint.massScale = interactorRigidbody.mass / Rigidbody.mass;
      ConnectConfiguration.ApplyDefault(joint);
    }

    private void Disconnect()
    {
      transform.localScale = defaultScale;
      if (joint)
      {
        Destroy(joint);
        joint = null;
      }
    }

    #endregion
  }
}
