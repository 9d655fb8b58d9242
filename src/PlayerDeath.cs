using UnityEngine;
using Persistence;

/// <summary>
/// Listens for player death, adjusts accordingly
/// </summary>
[RequireComponent(typeof(Health))]
public class PlayerDeath : MonoBehaviour
{
  private void Awake()
  {
    GetComponent<Health>().Depleted += () => SaveManager.Instance.DeactivateCurrentSave(); 
  }
}
