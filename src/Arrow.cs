/*
 * Drives a nockable arrow from launch to impact and saves that state. Release pushes the rigidbody
 * forward with a force scaled by pull, then Fly runs once per physics step. Each step it sweeps
 * from the tip's last position to its current one, until it strikes something other than the bow.
 * On impact it damages any Health on the struck rigidbody and pins itself there with a FixedJoint,
 * or turns physics off if the hit has no rigidbody, then raises Hit and may start a timed
 * deactivation. The flight, trail and despawn flags are written to a BSON document and restarted
 * from it.
 */
using System;
using System.Collections;
using Interaction;
using LiteDB;
using Persistence;
using UnityEngine;
using UnityEngine.Events;
using XRInteractable = UnityEngine.XR.Interaction.Toolkit.XRBaseInteractable;
using XRInteractor = UnityEngine.XR.Interaction.Toolkit.XRBaseInteractor;

public class Arrow : GrabBehaviour, IPersistableComponent
{
    [SerializeField]
    private Transform tip;
    [SerializeField]
    private Transform nock;
    [SerializeField]
    private bool despawn;
    [SerializeField]
    private float despawnDelay;

    [Header("Events")]
    [SerializeField]
    private UnityEvent onRelease;
    [SerializeField]
    private UnityEvent onHit;

    [SerializeField] private float speed = 2000.0f;
    [SerializeField] private float damage = 50.0f;
    private bool isFlying;
    private bool willDespawn;
    private bool trailRenderersEnabled;
    private TrailRenderer[] trailRenderers;
    public Transform Nock => nock;
    public event Action Released;
    public event Action Hit;

    protected override void Awake()
    {
        base.Awake();
        trailRenderersEnabled = true;
        trailRenderers = GetComponentsInChildren<TrailRenderer>();
        // Trails stay hidden until Release turns them on.
        EnableTrailRenderers(false);

        // Chaining the inspector events onto the C# events means that raising Released or Hit also
        // fires the matching UnityEvent.
        Released += () => { onRelease?.Invoke(); };
        Hit += () => { onHit?.Invoke(); };
    }

    public override bool IsSelectableBy(XRInteractor interactor)
    {
        // A flying arrow cannot be grabbed back, and only the bow's ArrowSocket may select a
        // resting arrow.
        if (isFlying)
        {
            return false;
        }

        return interactor is GrabBehaviours.Bow.ArrowSocket && base.IsSelectableBy(interactor);
    }

    public void Release(float pullValue)
    {
        EnableTrailRenderers(true);
        // Force grows linearly with pull: a pull of 0.5 at the default speed of 2000 gives a force
        // of 1000 along the arrow's forward axis.
        GrabInteractable.Rigidbody.AddForce(transform.forward * (pullValue * speed));
        // Collision, hover and selection are switched off for the flight, so hits are found by the
        // linecast in Fly rather than by contact.
        GrabInteractable.SetCollision(false);
        GrabInteractable.IsHoverable = false;
        GrabInteractable.IsSelectable = false;

        Released?.Invoke();

        StartCoroutine(Fly());
    }

    /// <remarks>
    ///     Tightly coupled with <see cref="Bow" /> and <see cref="GrabBehaviours.Bow.ArrowSocket" />.
    /// </remarks>
    private IEnumerator Fly()
    {
        isFlying = true;

        var lastPosition = tip.position;

        RaycastHit hitInfo;
        // The linecast covers the segment the tip travelled since the last step and ignores the
        // Arrow layer. A hit on a rigidbody carrying a Bow does not end the loop, so the launching
        // bow is passed over.
        while (!Physics.Linecast(lastPosition, tip.position, out hitInfo, ~LayerMask.GetMask("Arrow"))
               || (hitInfo.rigidbody && hitInfo.rigidbody.GetComponent<Bow>()))
        {
            var velocity = Rigidbody.velocity;
            // Facing follows velocity so the arrow pitches along its arc; at zero velocity the
            // current forward is kept, so LookRotation never gets a zero vector.
            var forward = velocity != Vector3.zero ? velocity : transform.forward;
            transform.rotation = Quaternion.LookRotation(forward, transform.up);
            lastPosition = tip.position;
            yield return new WaitForFixedUpdate();
        }

        // hitInfo holds the hit that ended the loop.
        var rb = hitInfo.rigidbody;
        if (rb)
        {
            var health = rb.GetComponent<Health>();
            if (health)
            {
                health.Damage(damage);
            }

            // The FixedJoint sticks the arrow to the struck body so it moves with it;
            // InitWithoutPersistableData removes it again.
            var joint = gameObject.AddComponent<FixedJoint>();
            joint.connectedBody = rb;
        }
        else
        {
            // With no rigidbody to attach to, physics is turned off so the arrow stays where it
            // struck.
            GrabInteractable.SetPhysics(false);
        }

        Hit?.Invoke();

        EnableTrailRenderers(false);
        isFlying = false;
        if (despawn)
        {
            StartCoroutine(DespawnAfterDelay());
        }
    }

    private void EnableTrailRenderers(bool enabled)
    {
        trailRenderersEnabled = enabled;
        foreach (var trailRenderer in trailRenderers) trailRenderer.enabled = enabled;
    }

    private IEnumerator DespawnAfterDelay()
    {
        willDespawn = true;
        yield return new WaitForSeconds(despawnDelay);
        gameObject.SetActive(false);
    }

    public void InitWithoutPersistableData()
    {
        // Undoes what a hit leaves behind: physics goes back on, the joint is removed and no
        // despawn is pending.
        GrabInteractable.SetPhysics(true);
        if (TryGetComponent(out FixedJoint joint))
        {
            Destroy(joint);
        }

        willDespawn = false;
    }

    public void ToPersistableData(ref BsonDocument data)
    {
        data["isFlying"] = isFlying;
        data["trailRenderersEnabled"] = trailRenderersEnabled;
        data["willDespawn"] = willDespawn;
    }

    public void InitFromPersistableData(in BsonDocument data)
    {
        // A saved arrow in flight resumes its sweep from the tip's current position.
        if (data["isFlying"])
        {
            StartCoroutine(Fly());
        }

        EnableTrailRenderers(data["trailRenderersEnabled"]);

        // The despawn wait restarts with the full delay, not the time that was left when the state
        // was saved.
        if (data["willDespawn"])
        {
            StartCoroutine(DespawnAfterDelay());
        }
    }
}
