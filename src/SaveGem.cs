using Persistence;
using UnityEngine;

[RequireComponent(typeof(Health))]
public class SaveGem : Interaction.GrabBehaviour {
	public int Index => this.index;
	[SerializeField] private int index;
	[SerializeField] private Vector3 deathPosition;
	private Health health;

	protected override void Awake() {
		base.Awake();
		this.health = this.GetComponent<Health>(); // Get the gem's health component
		this.health.Depleted += this.DeleteSave; // Watch for depletion events
	}

	private void DeleteSave() { // On Death
		SaveManager.Instance.DeleteSave( this.index ); // Delegate to the save manager
		this.transform.position = this.deathPosition; // Move the gem
		this.health.ResetToFull(); // Reset to full health
	}
}
