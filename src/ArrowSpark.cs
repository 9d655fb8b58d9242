using System;
using UnityEngine;

[RequireComponent(typeof(SphereCollider))]
[RequireComponent(typeof(Arrow))]
public class ArrowSpark : MonoBehaviour, ISparkSource
{
    public event Action Sparking;

    private void Awake()
    {
        GetComponent<Arrow>().Hit += () => { Sparking?.Invoke(); };
    }
}
