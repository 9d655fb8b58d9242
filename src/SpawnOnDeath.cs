/*
 * When the required Death component raises Dying, asks the object pool for a new instance of the
 * prefab at the origin's position and rotation.
 */
using Persistence;
using UnityEngine;

[RequireComponent(typeof(Death))]
public class SpawnOnDeath : MonoBehaviour {
	[SerializeField] private Transform origin;
	[SerializeField] private PersistentObject prefab;

	private void Awake() {
		GetComponent<Death>().Dying += this.Spawn;
	}

	private void Spawn() {
		Pooling.ObjectPool.RequestInstance( this.prefab.AssetGuid, this.origin.position, this.origin.rotation, null, true );
	}
}
