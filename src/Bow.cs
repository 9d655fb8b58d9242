/*
 * Runs a bow whose string is a ConfigurableJoint carrying a Notch socket. Awake records the
 * notch's rest position in bow space and the string's rest rotation. Start hooks up the notch, so
 * a seated arrow stops colliding with the bow and letting go of the string calls Release. Release
 * measures how far the notch moved from rest, as a fraction of the joint's linear limit. If that
 * pull is above 0.1, it hands the arrow off with that pull.
 */
using System.Linq;
using Interaction;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.XR.Interaction.Toolkit;
using XRInteractor = UnityEngine.XR.Interaction.Toolkit.XRBaseInteractor;
using XRInteractable = UnityEngine.XR.Interaction.Toolkit.XRBaseInteractable;

public class Bow : GrabBehaviour
{
    [SerializeField]
    private Notch notch;
    [SerializeField]
    private ConfigurableJoint stringSpring;

    [Header("Events")]
    [SerializeField]
    private UnityEvent onRelease;

    private Vector3 stringDefaultOffset;
    private Quaternion stringDefaultLocalRotation;

    protected override void Awake()
    {
        base.Awake();

        notch = GetComponentInChildren<Notch>();
        stringDefaultOffset = transform.InverseTransformPoint(notch.transform.position);
        stringDefaultLocalRotation = stringSpring.transform.localRotation;
        // Letting go of the bow snaps the string back to its rest rotation.
        GrabInteractable.selectExited.AddListener((_) =>
        {
            stringSpring.transform.localRotation = stringDefaultLocalRotation;
        });
        GrabInteractable.SubJoints.Add(stringSpring);
    }

    private void Start()
    {
        notch.Interactor.selectEntered.AddListener(args => PreventArrowCollision(args.interactable));
        notch.Interactable.selectExited.AddListener(_ => Release());
        // The string's centre of mass is moved onto the bow's, converted from bow space to world
        // space and then into string space.
        stringSpring.GetComponent<Rigidbody>().centerOfMass =
            stringSpring.transform.InverseTransformPoint(transform.TransformPoint(Rigidbody.centerOfMass));
    }

    private void PreventArrowCollision(XRInteractable interactable)
    {
        if (interactable is GrabInteractable arrowInteractable && arrowInteractable.Behaviour is Arrow arrow)
        {
            // Each pair of solid colliders between bow and arrow is ignored so the seated arrow
            // does not push against the bow; trigger colliders are left alone.
            foreach (var bowCollider in GetComponentsInChildren<Collider>().Where(c => !c.isTrigger))
            {
                foreach (var arrowCollider in interactable.GetComponentsInChildren<Collider>()
                                                         .Where(c => !c.isTrigger))
                {
                    Physics.IgnoreCollision(bowCollider, arrowCollider);
                }
            }
        }
    }

    private float CalculatePullAmount()
    {
        var pullRange = stringSpring.linearLimit.limit;
        var offset = transform.InverseTransformPoint(notch.transform.position);
        // Pull is travel divided by range: with a limit of 0.5 and the notch 0.25 from rest, the
        // result is 0.5.
        return (offset - stringDefaultOffset).magnitude / pullRange;
    }

    private void Release()
    {
        var pullValue = CalculatePullAmount();
        if (notch.Interactor.selectTarget is GrabInteractable curInteractable
            && curInteractable.Behaviour is Arrow arrow
            && pullValue > 0.1f)
        {
            // The socket lets go of the arrow before its force is applied, so the arrow is no
            // longer held when it launches.
            GrabInteractable.interactionManager.SelectExit(notch.Interactor, arrow);
            arrow.Release(pullValue);
        }

        // This fires on every string release, whether or not an arrow was launched.
        onRelease?.Invoke();
    }
}
