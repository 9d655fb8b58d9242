/*
 * When health runs out, raises Dying first and then deactivates the object.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Health))]
public class Death : MonoBehaviour
{
	public event Action Dying;

	private void Awake()
	{
		GetComponent<Health>().Depleted += OnDepleted;
	}

	private void OnDepleted()
	{
		Dying?.Invoke();
		gameObject.SetActive(false);
	}
}
