/*
 * Acts as a mouth that consumes food instead of holding it. Selection is switched off, and only
 * active grab interactables whose behaviour is Food can hover. A hover raises Eaten with that food
 * and then deactivates it.
 */
using System;
using Interaction;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;
using XRInteractable = UnityEngine.XR.Interaction.Toolkit.XRBaseInteractable;

public class MetabolismSocket : XRSocketInteractor
{
    public event Action<Food> Eaten;

    protected override void Awake()
    {
        base.Awake();
        allowSelect = false;
    }

    public override bool CanHover(XRInteractable interactable)
    {
        return interactable.gameObject.activeInHierarchy
               && interactable is Interaction.GrabInteractable { Behaviour: Food }
               && base.CanHover(interactable);
    }

    protected override void OnHoverEntered(HoverEnterEventArgs args)
    {
        base.OnHoverEntered(args);

        var food = args.interactable.Behaviour<Food>();
        Eaten?.Invoke(food);
        food.gameObject.SetActive(false);
    }
}
