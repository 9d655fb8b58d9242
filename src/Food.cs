/*
 * Grabbable item that exposes its configured calories and healing values.
 */
using Interaction;
using UnityEngine;

public class Food : GrabBehaviour
{
	[SerializeField]
	private float calories, healing;

	public float Calories => calories;
	public float Healing => healing;
}
