/*
 * Drains calories every frame at a rate set by the movement state, plus a fixed amount per jump,
 * and refills them from food eaten through a child socket, which also heals. Calories never stay
 * below zero; any shortfall becomes health damage. The drain loop starts only from one of the two
 * persistence init methods.
 */
using System;
using System.Collections;
using LiteDB;
using Persistence;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(Health), typeof(Movement))]
public class Metabolism : MonoBehaviour, IPersistableComponent
{
    [SerializeField] private float maxCalories;
    
    [Header("Calorie Consumption (per Second)")]
    [SerializeField] private float idleConsumption;
    [SerializeField] private float walkingConsumption;
    [SerializeField] private float SprintingConsumption;
    [SerializeField] private float climbConsumption;
    
    [Header("Calorie Consumption (One-Time)")]
    [SerializeField] private float jumpConsumption;
    
    [Header("Per Second")]
    [SerializeField] private float damageMultiplier;
    
    [Header("Events")]
    [SerializeField] private UnityEvent onEat;
    
    public event Action Changed;
    
    public float MaxCalories => maxCalories;
    public float CurrentCalories { get; private set; }

    private MetabolismSocket socket;
    private Movement movement;
    private Health health;
    
    private void Awake()
    {
        GetComponentInChildren<MetabolismSocket>().Eaten += OnEaten;
        
        movement = GetComponent<Movement>();
        health = GetComponent<Health>();
        movement.Jumping += () => RemoveCalories(jumpConsumption);
    }

    private IEnumerator UpdateCalories()
    {
        // A movement state not listed here throws, which ends the drain loop.
        float consumptionPerSecond = movement.State switch
        {
            MovementState.Idle => idleConsumption,
            MovementState.Walking => walkingConsumption,
            MovementState.Sprinting => SprintingConsumption,
            MovementState.Climbing => climbConsumption,
            _ => throw new ArgumentOutOfRangeException()
        };

        // Walking at 2 per second with a 0.02 second frame removes 0.04 calories.
        float consumption = consumptionPerSecond * Time.deltaTime;
        RemoveCalories(consumption);
        
        yield return null;
        // Starts a fresh coroutine each frame instead of looping, which keeps the drain running
        // once per frame.
        StartCoroutine(UpdateCalories());
    }

    public void OnEaten(Food food)
    {
        CurrentCalories += food.Calories;
        // Calories above the maximum are discarded, not stored.
        if (CurrentCalories > maxCalories) CurrentCalories = maxCalories;
        
        Changed?.Invoke();
        health.Heal(food.Healing);
        onEat?.Invoke();
    }

    public void RemoveCalories(float amount)
    {
        CurrentCalories -= amount;

        if (CurrentCalories <= 0) // Starving
        {
            // Current is negative here, so the shortfall times damageMultiplier becomes damage:
            // 0.03 left minus 0.04 deals 0.01 times the multiplier. While starving, each frame's
            // whole consumption is dealt this way, so damage per second is the consumption rate
            // times damageMultiplier.
            health.Damage(CurrentCalories * -damageMultiplier);
            CurrentCalories = 0;
        }
        
        Changed?.Invoke();
    }
    
    public void InitWithoutPersistableData()
    {
        CurrentCalories = maxCalories;
        StartCoroutine(UpdateCalories());
    }

    public void ToPersistableData(ref BsonDocument data)
    {
        data["currentCalories"] = CurrentCalories;
    }

    public void InitFromPersistableData(in BsonDocument data)
    {
        CurrentCalories = (float)data["currentCalories"].AsDouble;
        StartCoroutine(UpdateCalories());
    }
}
