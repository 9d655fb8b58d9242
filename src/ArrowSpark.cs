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

    // A deactivated collider gets no trigger exit, so what it touched lets go here.
    private void OnDisable()
    {
        Sparking = null;
    }
}
