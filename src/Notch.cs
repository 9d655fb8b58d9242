/*
 * Caches the socket interactor and the interactable on a bow's notch object, and checks at Awake
 * that it is set up as the bow expects.
 */
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;

[RequireComponent(typeof(XRSocketInteractor), typeof(XRBaseInteractable))]
public class Notch : MonoBehaviour
{
    public XRSocketInteractor Interactor { get; private set; }
    public XRBaseInteractable Interactable { get; private set; }

    private void Awake()
    {
        Interactor = GetComponent<XRSocketInteractor>();
        Interactable = GetComponent<XRBaseInteractable>();

        // The interaction mask must equal the Arrow layer bit exactly, so a mask that also
        // includes other layers still logs the warning.
        var arrowLayer = 1 << LayerMask.NameToLayer("Arrow");
        if (Interactor.interactionLayerMask != arrowLayer)
        {
            Debug.LogWarning(Interactor.name + " does not have 'Arrow' as LayerMask.");
        }

        if (!CompareTag("Notch"))
        {
            Debug.LogWarning(gameObject.name + " does not have 'Notch' as Tag");
        }
    }
}
