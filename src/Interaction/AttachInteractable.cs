/*
 * Gives an interactable a physics body and an attach point, and, when a VariableAttach child
 * exists, lets that child supply the attach point and decide which colliders take part in
 * interaction. On every select it asks the VariableAttach to align to the selecting hand.
 * AlignGlobal marks one interactor whose next select is then re-aligned to the default pose
 * instead.
 */
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;

namespace Interaction
{
  [DisallowMultipleComponent]
  [RequireComponent(typeof(Rigidbody))]
  public class AttachInteractable : XRBaseInteractable
  {
    #region Fields

    [Tooltip("If Variable Attach is found in children, this will be overwritten.")]
    [SerializeField]
    Transform attachTransform;
    Attach.VariableAttach variableAttach;
    XRBaseInteractor globalInteractor;

    public Rigidbody Rigidbody { get; private set; }
    public Transform AttachTransform => attachTransform;

    #endregion
    #region Methods

    protected override void Awake()
    {
      base.Awake();
      Rigidbody = GetComponent<Rigidbody>();
      variableAttach = GetComponentInChildren<Attach.VariableAttach>();
      if (variableAttach)
      {
        variableAttach.InitializeTransform();
        attachTransform = variableAttach.Transform;
        // The interaction colliders are replaced, so only colliders under the VariableAttach
        // register hovers and selects.
        colliders.Clear();
        colliders.AddRange(variableAttach.GetComponentsInChildren<Collider>());
      }
    }

    protected override void OnSelectEntering(SelectEnterEventArgs args)
    {
      base.OnSelectEntering(args);
      Align(args.interactor);
      // One-shot: the marked interactor is cleared after its first select, so later selects by it
      // align normally.
      if (args.interactor != globalInteractor) return;
      globalInteractor = null;
      if (variableAttach && args.interactor is HandInteractor hand) variableAttach.AlignDefault(hand);
    }

    // The next select by this interactor attaches at the default pose.
    public void AlignGlobal(XRBaseInteractor interactor)
    {
      globalInteractor = interactor;
    }

    protected void Align(XRBaseInteractor interactor)
    {
      if (variableAttach && interactor is HandInteractor hand) variableAttach.Align(hand);
    }

    #endregion
  }
}
