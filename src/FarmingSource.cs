/*
 * Base for harvestable objects whose wear is a stock starting at Durability. Tools remove from it,
 * and depletion fires onDepleted. One of the Init methods must create Wear before Start subscribes
 * to its events. The current wear is saved and restored.
 */
using LiteDB;
using Persistence;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(PersistentObject))]
public abstract class FarmingSource : MonoBehaviour, IPersistableComponent
{
	[SerializeField]
	protected float Durability = 100;
	[SerializeField]
	private UnityEvent onDepleted;

	public Stock Wear { get; private set; }

	protected virtual void Start()
	{
		Wear.Changed += OnChanged;
		Wear.Depleted += OnDepleted;
	}

	protected virtual void OnChanged() { }

	protected virtual void OnDepleted()
	{
		onDepleted?.Invoke();
	}

	public virtual void InitWithoutPersistableData()
	{
		Wear = new Stock(Durability);
	}

	public virtual void ToPersistableData(ref BsonDocument data)
	{
		data["wear"] = Wear.Current;
	}

	public virtual void InitFromPersistableData(in BsonDocument data)
	{
		Wear = new Stock(Durability, (float)data["wear"].AsDouble);
	}
}
