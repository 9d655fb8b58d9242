/*
 * Holds one backpack and pulls it back if it strays. Only backpacks may hover or select this
 * socket. The first registration starts a coroutine that checks the distance after every physics
 * step and selects the backpack back into this socket once it is past the limit. Registration
 * lasts through hand grabs and ends only when a different backpack socket takes the backpack. The
 * registered backpack's id is saved and resolved again on load.
 */
using Interaction;
using LiteDB;
using Persistence;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.XR.Interaction.Toolkit;
using XRSelectEnterEventArgs = UnityEngine.XR.Interaction.Toolkit.SelectEnterEventArgs;

[RequireComponent(typeof(XRSimpleInteractable))]
public class BackpackSocket : PersistentSocket
{
	/// <summary>
	/// Squared distance, so it can be compared with sqrMagnitude without a square root; the default
	/// 10 * 10 = 100 means a 10-unit radius.
	/// </summary>
	[SerializeField]
	private float maxBackpackDistanceSqr = 10 * 10;
	[SerializeField]
	private UnityEvent onRecall;

	private Backpack currentBackpack;

	protected override bool CanHover(GrabInteractable interactable)
	{
		return interactable.Behaviour is Backpack && base.CanHover(interactable);
	}

	protected override bool CanSelect(GrabInteractable interactable)
	{
		return interactable.Behaviour is Backpack && base.CanSelect(interactable);
	}

	protected override void OnSelectEntered(XRSelectEnterEventArgs args)
	{
		base.OnSelectEntered(args);
		var backpack = args.interactable.Behaviour<Backpack>();
		if (currentBackpack != backpack)
			RegisterBackpack(backpack);
	}

	public override void ToPersistableData(ref BsonDocument data)
	{
		base.ToPersistableData(ref data);
		if (currentBackpack)
			data["currentBackpack"] = currentBackpack.Id;
	}

	public override void InitFromPersistableData(in BsonDocument data)
	{
		base.InitFromPersistableData(in data);
		if (data.TryGetValue("currentBackpack", out BsonValue currentId))
			RegisterBackpack(PersistentObject.GetInstance(currentId).GetComponent<Backpack>());
	}

	/// <summary>
	/// The coroutine starts only when no backpack is registered yet, so switching to another
	/// backpack keeps the one running loop instead of starting a second.
	/// </summary>
	private void RegisterBackpack(Backpack backpack)
	{
		if (currentBackpack)
			currentBackpack.GrabInteractable.selectEntered.RemoveListener(OnBackpackSelectEntered);
		else
			StartCoroutine(RecallBackpackIfLost());
		currentBackpack = backpack;
		backpack.GrabInteractable.selectEntered.AddListener(OnBackpackSelectEntered);
	}

	/// <summary>
	/// A hand grab or this socket's own selection is ignored. When another backpack socket takes
	/// the backpack, ownership is dropped and the recall loop ends on its next check.
	/// </summary>
	private void OnBackpackSelectEntered(XRSelectEnterEventArgs args)
	{
		if (!(args.interactor is BackpackSocket) || args.interactor == this)
			return;
		currentBackpack.GrabInteractable.selectEntered.RemoveListener(OnBackpackSelectEntered);
		currentBackpack = null;
	}

	private IEnumerator RecallBackpackIfLost()
	{
		// The first distance check happens after one frame, then after each fixed update for as
		// long as a backpack is registered.
		yield return null;
		while (currentBackpack)
		{
			yield return new WaitForFixedUpdate();
			if (currentBackpack && (currentBackpack.transform.position - transform.position).sqrMagnitude > maxBackpackDistanceSqr)
			{
				interactionManager.SelectEnter(this, currentBackpack);
				onRecall?.Invoke();
			}
		}
	}
}
