/*
 * A weapon that wears down one kind of farming source. It deals no weapon damage to those sources
 * and instead removes Strength from their wear on every hit.
 */
using UnityEngine;
using UnityEngine.Events;

public abstract class FarmingTool<T> : Weapon where T : FarmingSource
{
	[SerializeField, Space]
	protected float Strength;
	[SerializeField]
	private UnityEvent onFarm;

	protected override bool CanDamage(Collision collision)
	{
		return !collision.transform.GetComponent<T>() && base.CanDamage(collision);
	}

	protected override void OnHit(Collision collision)
	{
		base.OnHit(collision);
		T source = collision.transform.GetComponent<T>();
		if (source)
		{
			source.Wear.Remove(Strength);
			onFarm?.Invoke();
		}
	}
}
