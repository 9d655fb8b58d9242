/*
 * A stacking item slot. It holds one visible item and counts further identical items, matched by
 * asset guid, which are deactivated rather than held. Hovering a matching free item absorbs it.
 * Removing the held item while more remain selects a replacement from the pool, or a copy when no
 * persistent scene exists, and every change is announced through CountChanged. When the parent
 * backpack closes, the held item is hidden and deselected, and when it opens the item is selected
 * again; both the count and the hidden item are persisted.
 */
using Interaction;
using LiteDB;
using Persistence;
using Pooling;
using System;
using UnityEngine;
using XRBaseInteractable = UnityEngine.XR.Interaction.Toolkit.XRBaseInteractable;
using XRBaseInteractor = UnityEngine.XR.Interaction.Toolkit.XRBaseInteractor;
using XRSelectEnterEventArgs = UnityEngine.XR.Interaction.Toolkit.SelectEnterEventArgs;
using XRSelectExitEventArgs = UnityEngine.XR.Interaction.Toolkit.SelectExitEventArgs;

public class InventorySocket : PersistentSocket
{
	/// <summary>
	/// Number of items the slot stands for, including the selected one; 0 means empty.
	/// </summary>
	public int Count { get; private set; }
	public event Action<int> CountChanged;

	private GrabInteractable hiddenTarget;

	protected override void Awake()
	{
		base.Awake();
		Backpack backpack = GetComponentInParent<Backpack>();
		if (backpack)
		{
			backpack.Closing += HideTarget;
			backpack.Opened += ShowTarget;
		}
	}

	public override bool CanHover(XRBaseInteractable interactable)
	{
		// Hover is allowed when the slot is empty, already holds this exact item, or holds an item
		// with the same asset guid.
		if (interactable is GrabInteractable grabInteractable && (!selectTarget || selectTarget == interactable || ((GrabInteractable)selectTarget).PersistentObject.AssetGuid == grabInteractable.PersistentObject.AssetGuid) && base.CanHover(interactable) && interactable.IsHoverableBy(this) && interactable.IsSelectableBy(this))
		{
			// Only free items, or items coming from an output socket, are taken, so an item still
			// held in a hand is not absorbed.
			if (!interactable.isSelected || interactable.selectingInteractor is OutputSocket)
			{
				// The hover check does the absorbing itself. If the slot holds one log (Count 1)
				// and a second free log hovers, that log is deactivated and Count becomes 2.
				if (selectTarget)
				{
					interactable.gameObject.SetActive(false);
					Count++;
					CountChanged?.Invoke(Count);
				}
				else
					interactionManager.SelectEnter(this, interactable);
				return true;
			}
		}
		return false;
	}

	protected override void OnSelectEntered(XRSelectEnterEventArgs args)
	{
		base.OnSelectEntered(args);
		// Selecting the hidden item again in ShowTarget must not change the count.
		if (args.interactable == hiddenTarget)
			return;
		if (args.interactable is GrabInteractable grabInteractable)
		{
			// The first item sets the count to 1; a count that is already above zero, such as one
			// restored from saved data, is kept.
			if (Count == 0)
				Count = 1;
			CountChanged?.Invoke(Count);
		}
	}

	protected override void OnSelectExited(XRSelectExitEventArgs args)
	{
		base.OnSelectExited(args);
		Debug.Assert(Count > 0);
		// Cancelled exits and the deselection done by HideTarget leave the count unchanged.
		if (args.isCanceled || args.interactable == hiddenTarget)
			return;
		var grabInteractable = (GrabInteractable)args.interactable;
		// With Count 3, taking the held item selects a fresh instance into the slot and Count
		// drops to 2; at Count 1 the slot becomes empty.
		if (Count > 1)
		{
			GrabInteractable newGrabInteractable = PersistentScene.Instance
				? ObjectPool.RequestInstance(grabInteractable.PersistentObject.AssetGuid, attachTransform.position, attachTransform.rotation).GetComponent<GrabInteractable>()
				: Instantiate(grabInteractable);
			interactionManager.SelectEnter(this, newGrabInteractable);
		}
		Count--;
		CountChanged?.Invoke(Count);
	}

	private void HideTarget()
	{
		if (!selectTarget)
			return;
		// Physics, visibility and the interactor lock are changed before deselecting, and the item
		// is kept in hiddenTarget so ShowTarget can select it again.
		hiddenTarget = (GrabInteractable)selectTarget;
		hiddenTarget.SetPhysics(false);
		hiddenTarget.SetVisible(false);
		hiddenTarget.LockInteractor();
		interactionManager.SelectExit(this, hiddenTarget);
	}

	private void ShowTarget()
	{
		if (!hiddenTarget)
			return;
		interactionManager.SelectEnter(this, hiddenTarget);
		hiddenTarget.SetPhysics(true);
		hiddenTarget.SetVisible(true);
		hiddenTarget.ReleaseInteractorLock();
		hiddenTarget = null;
	}

	public override void ToPersistableData(ref BsonDocument data)
	{
		base.ToPersistableData(ref data);
		data["Count"] = Count;
		if (hiddenTarget)
			data["HiddenTarget"] = hiddenTarget.Id;
	}

	public override void InitFromPersistableData(in BsonDocument data)
	{
		base.InitFromPersistableData(in data);
		Count = data["Count"];
		CountChanged?.Invoke(Count);
		if (data.TryGetValue("hiddenTarget", out BsonValue id))
			hiddenTarget = PersistentObject.GetInstance<GrabInteractable>(id);
	}
}
