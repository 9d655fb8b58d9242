using System.Collections.Generic;
using Persistence;
using UnityEngine;
using UnityEngine.InputSystem.XR;

public class SaveLoadVolume : MonoBehaviour {
	private readonly List<SaveGem> currentGems = new();

	private void Update() {
		foreach (var gem in this.currentGems) { // Wait for gems to come to rest
			if (gem.Rigidbody.IsSleeping()) LoadSave( gem.Index ); // Attempt to load their invocation
		}
	}

	private void OnTriggerEnter( Collider other ) {
		var gem = other.attachedRigidbody ? other.attachedRigidbody.GetComponent<SaveGem>() : null;
		if (gem) this.currentGems.Add( gem ); // Keep track of who's entered us
	}
	
	private void OnTriggerExit( Collider other ) {
		var gem = other.attachedRigidbody ? other.attachedRigidbody.GetComponent<SaveGem>() : null;
		if (gem) this.currentGems.Remove( gem ); // Update our set of current gems
	}

	private static void LoadSave( int index ) { // Delegate loading to the SaveManager
		SaveManager.Instance.ActivateSave( index );
	}
}
