/*
 * Keeps a health stock, forwards its changes as Changed and Depleted, and raises one-shot events
 * when health crosses a fifth of its maximum, also relayed to the inspector UnityEvents. Loading
 * saved data may build the stock before Start, which then keeps that stock instead of making a
 * full one.
 */
using System;
using LiteDB;
using Persistence;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(PersistentObject))]
public class Health : MonoBehaviour, IPersistableComponent
{
    [SerializeField] private float maxHealth;

    [Header("Events")]
    [SerializeField] private UnityEvent under20;
    [SerializeField] private UnityEvent over20;

    public float MaxHealth => stock.Max;
    public float CurrentHealth => stock.Current;
    
    public event Action Changed;
    public event Action Under20;
    public event Action Over20;
    public event Action Depleted;

    private Stock stock;
    /// <summary>
    /// Latch so each threshold event fires only once per crossing; it is saved and restored along
    /// with the current value.
    /// </summary>
    private bool wasUnder20 = false;

    private void Start()
    {
        if (stock == null) stock = new Stock(maxHealth);
        Under20 += () => { under20?.Invoke(); };
        Over20 += () => { over20?.Invoke(); };
        
        stock.Changed += OnChanged;
        stock.Depleted += () => { Depleted?.Invoke(); };
    }

    private void OnChanged()
    {
        float percentage = stock.Current / stock.Max;
        // With a maximum of 100, dropping to 19 fires Under20 once and further drops stay silent;
        // rising to 21 fires Over20. Exactly 20 fires neither.
        if (percentage < 0.2f && !wasUnder20) {
            Under20?.Invoke();
            wasUnder20 = true;
        }
        else if (percentage > 0.2f && wasUnder20) {
            Over20?.Invoke();
            wasUnder20 = false;
        }
        
        Changed?.Invoke();
    }

    public void Heal(float amount)
    {
        // Until Start or a load has built the stock, the change is dropped with only a warning.
        if (stock == null) Debug.LogWarning("Health healed before initialization.");
        else stock.Add(amount);
    }

    public void Damage(float amount)
    {
        if (stock == null) Debug.LogWarning("Health damaged before initialization.");
        else stock.Remove(amount);
    }
    
    public void ResetToFull() => stock.Reset();

    public virtual void InitWithoutPersistableData()
    {
        
    }

    public virtual void ToPersistableData(ref BsonDocument data)
    {
        data["currentHealth"] = stock.Current;
        data["wasUnder20"] = wasUnder20;
    }

    public virtual void InitFromPersistableData(in BsonDocument data)
    {
        // The maximum comes from the inspector field, not the save, so only the current value is
        // restored.
        stock = new Stock(maxHealth, (float)data["currentHealth"].AsDouble); 
        wasUnder20 = data["wasUnder20"];
    }
}
