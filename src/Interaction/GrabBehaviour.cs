using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;

namespace Interaction
{
  /// <summary>
  /// The item behaviour changes how the item handles grab interactions. Each item has exactly one item behaviour.
  /// New behaviours can be developed by inheriting from <see cref="GrabBehaviour"/>, which has access to
  /// the <see cref="GrabInteractable"/> that owns it.
  /// </summary>
  [RequireComponent(typeof(GrabInteractable))]
  public abstract class GrabBehaviour : MonoBehaviour
  {
    #region Properties

    public GrabInteractable GrabInteractable { get; private set; }
    public Rigidbody Rigidbody => GrabInteractable ? GrabInteractable.Rigidbody : GetComponent<Rigidbody>();
    public string AssetGuid => GrabInteractable ? GrabInteractable.AssetGuid : GetComponent<Persistence.PersistentObject>().AssetGuid;
    public LiteDB.ObjectId Id => GrabInteractable ? GrabInteractable.Id : GetComponent<Persistence.PersistentObject>().Id;
    public XRInteractionManager InteractionManager => GrabInteractable.interactionManager;

    #endregion
    #region Methods

    protected virtual void Awake()
    {
      GrabInteractable = GetComponent<GrabInteractable>();
    }

    /// <summary> Can this behaviour be hovered by the interactor? </summary>
    public virtual bool IsHoverableBy(XRBaseInteractor interactor) => true;

    /// <summary> Can this behaviour be selected by the interactor? </summary>
    public virtual bool IsSelectableBy(XRBaseInteractor interactor) => true;

    public static implicit operator GrabInteractable(GrabBehaviour b) => b.GrabInteractable;

    #endregion
  }

  public static class GrabItemBehaviourExtensions
  {
    public static GrabBehaviour Behaviour(this XRBaseInteractable interactable) => (interactable as GrabInteractable)?.Behaviour;
    public static T Behaviour<T>(this XRBaseInteractable interactable) where T : GrabBehaviour => (interactable as GrabInteractable)?.Behaviour as T;
  }
}
