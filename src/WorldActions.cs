/*
 * Exposes named editor-style actions that run over this object's children, with a single action
 * that undoes a fixed X rotation on every WoodTree below it.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

public class WorldActions : MonoBehaviour {
	/// <summary>
	/// A new array is built on each read of this property.
	/// </summary>
	public WorldAction[] Actions => new [] {
		new WorldAction("Correct Tree Rotation", CorrectTreeRotation),
	};

	public struct WorldAction {
		public string Name { get; }
		public Action Action { get; }

		public WorldAction( string name, Action action ) {
			Name = name;
			Action = action;
		}
	}

	private void CorrectTreeRotation() {
		// The inverse rotation is multiplied on the left, so it is applied in world space before
		// each tree's existing rotation.
		foreach (var tree in this.GetComponentsInChildren<Farming.Timber.WoodTree>()) tree.transform.rotation = Quaternion.Inverse( Quaternion.Euler( -89.98f, 0, 0 ) ) * tree.transform.rotation;
	}
}
