/*
 * Tracks an amount capped at a fixed maximum; Add clamps and returns the excess, Remove subtracts,
 * and each hands a negative amount to the other.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

public class Stock
{
    public event Action Changed;
    public event Action Depleted;
    public float Max { get; }

    public float Current { get; private set; }

    public Stock(float max)
    {
        Max = Current = max;
    }

    public Stock(float max, float current)
    {
        Max = max;
        Current = current;
    }

    public void Add(float amount)
    {
        Add(amount, out float overflow);
    }
    
    public void Add(float amount, out float overflow)
    {
        if (amount < 0)
        {
            overflow = 0;
            Remove(-amount);
            return;
        }

        // At the maximum, the whole amount returns as overflow and Changed is not raised.
        if (Mathf.Approximately(Current, Max))
        {
            overflow = amount;
        }
        else
        {
            Current += amount;
            // With Max 10 and Current 8, adding 5 gives 13, so overflow is 3 and Current becomes
            // 10.
            if (Current > Max)
            {
                overflow = Current - Max;
                Current = Max;
            }
            else
                overflow = 0;

            Changed?.Invoke();
        }
    }


    public void Remove(float amount)
    {
        if (amount < 0)
        {
            Add(-amount);
        }
        else if (Current >= 0)
        {
            Current -= amount;
            // Depleted replaces Changed only once the amount drops below zero; landing exactly on
            // zero raises Changed.
            if (Current < 0)
                Depleted?.Invoke();
            else
                Changed?.Invoke();
        }
    }

    public void Reset()
    {
        Current = Max;
        Changed?.Invoke();
    }
}
