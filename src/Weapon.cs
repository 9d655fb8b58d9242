/*
 * Turns head collisions into damage. Only contacts made by the Head collider count. A hit must
 * also reach HitThreshold, measured either as relative speed or as impulse divided by the fixed
 * step. Then a Health on the struck object is damaged if CanDamage allows it, and otherwise OnHit
 * is called.
 */
using System.Linq;
using Interaction;
using UnityEngine;
using UnityEngine.Events;

public class Weapon : GrabBehaviour
{
    [SerializeField]
    protected float Damage;
    [SerializeField]
    protected float HitThreshold = 1.0f;
    [SerializeField]
    protected Collider Head;
    [SerializeField]
    protected HitThresholdMode HitThresholdMode;

    [SerializeField]
    private UnityEvent onDamage;

    public bool HasCollidedWithHead(Collision collision)
    {
        return collision.collider == Head;
    }

    /// <returns>Whether or not to count contact.</returns>
    protected virtual bool CanDamage(Collision collision)
    {
        return true;
    }

    protected virtual void OnHit(Collision collision) { }

    private void OnCollisionEnter(Collision collision)
    {
        if (!collision.contacts.Any(contact => contact.thisCollider == Head))
        {
            return;
        }

        switch (HitThresholdMode)
        {
            case HitThresholdMode.Velocity:
                if (collision.relativeVelocity.magnitude < HitThreshold)
                {
                    return;
                }

                break;
            case HitThresholdMode.Force:
                // Impulse over the fixed timestep gives an estimated force: an impulse of 0.05
                // with a step of 0.02 gives 2.5, which passes a threshold of 1.
                if ((collision.impulse / Time.fixedDeltaTime).magnitude < HitThreshold)
                {
                    return;
                }

                break;
        }

        var health = collision.gameObject.GetComponent<Health>();
        if (health && CanDamage(collision))
        {
            health.Damage(Damage);
            onDamage?.Invoke();
        }
        else
        {
            OnHit(collision);
        }
    }
}
