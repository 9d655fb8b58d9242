/*
 * A socket that accepts no hovering and can keep selecting only while it already holds something.
 */
using Interaction;
using Persistence;
using UnityEngine.XR.Interaction.Toolkit;

public class OutputSocket : PersistentSocket
{
    public override bool CanHover(XRBaseInteractable interactable)
    {
        return false;
    }

    public override bool CanSelect(XRBaseInteractable interactable)
    {
        return selectTarget && base.CanSelect(interactable);
    }
}
