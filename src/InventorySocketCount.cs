/*
 * Shows a slot's stack size on a TextMeshPro label, left blank for empty or single-item slots; its
 * fade is set from outside through SetAlpha.
 */
using TMPro;
using UnityEngine;

[DisallowMultipleComponent]
[RequireComponent(typeof(TMP_Text))]
public class InventorySocketCount : MonoBehaviour
{
	private TMP_Text text;

	private void Awake()
	{
		text = GetComponent<TMP_Text>();
		GetComponentInParent<InventorySocket>().CountChanged += OnCountChanged;
	}

	public void SetAlpha(float alpha)
	{
		text.alpha = alpha;
	}

	private void OnCountChanged(int count)
	{
		text.text = count switch
		{
			0 => "",
			1 => "",
			_ => count.ToString()
		};
	}
}
