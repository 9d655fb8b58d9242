/*
 * Opens and closes the backpack's slot container. When a backpack socket takes the backpack its
 * slots are hidden, and when the socket lets go they are shown again. Only backpack sockets and
 * hands may hover or select it. During a scene save the slot container is forced active, and
 * afterwards it is set back to the stored visibility, which is also the state that gets persisted.
 */
using Interaction;
using LiteDB;
using Persistence;
using System;
using UnityEngine;
using UnityEngine.Events;
using XRBaseInteractor = UnityEngine.XR.Interaction.Toolkit.XRBaseInteractor;
using XRSelectEnterEventArgs = UnityEngine.XR.Interaction.Toolkit.SelectEnterEventArgs;
using XRSelectExitEventArgs = UnityEngine.XR.Interaction.Toolkit.SelectExitEventArgs;

public class Backpack : GrabBehaviour, IPersistableComponent
{
	[SerializeField]
	private Transform socketParent;
	[SerializeField]
	private UnityEvent onOpen;
	[SerializeField]
	private UnityEvent onClose;

	/// <summary>
	/// Records whether the slots should be visible, so OnSceneSaved can restore that state after a
	/// save forces them on.
	/// </summary>
	private bool isShowingSlots;

	public event Action Opened, Closing;

	protected override void Awake()
	{
		base.Awake();
		GrabInteractable.selectEntered.AddListener((XRSelectEnterEventArgs args) =>
		{
			if (args.interactor is BackpackSocket)
				ShowSockets(false);
		});
		GrabInteractable.selectExited.AddListener((XRSelectExitEventArgs args) =>
		{
			if (args.interactor is BackpackSocket)
				ShowSockets(true);
		});
		PersistentScene.Instance.Saving += OnSceneSaving;
		PersistentScene.Instance.Saved += OnSceneSaved;
	}

	public override bool IsHoverableBy(XRBaseInteractor interactor)
	{
		return (interactor is BackpackSocket || interactor is HandInteractor) && base.IsHoverableBy(interactor);
	}

	public override bool IsSelectableBy(XRBaseInteractor interactor)
	{
		return (interactor is BackpackSocket || interactor is HandInteractor) && base.IsSelectableBy(interactor);
	}

	/// <summary>
	/// Closing fires before the container is deactivated and Opened fires after it is activated, so
	/// listeners run while the slots are active in both directions.
	/// </summary>
	private void ShowSockets(bool show)
	{
		isShowingSlots = show;
		if (!show)
		{
			Closing?.Invoke();
			onClose?.Invoke();
		}
		socketParent.gameObject.SetActive(show);
		if (show)
		{
			Opened?.Invoke();
			onOpen?.Invoke();
		}
	}

	private void OnSceneSaving()
	{
		socketParent.gameObject.SetActive(true);
	}

	private void OnSceneSaved()
	{
		socketParent.gameObject.SetActive(isShowingSlots);
	}

	/// <summary>
	/// With no saved data the backpack starts with its slots shown.
	/// </summary>
	public void InitWithoutPersistableData()
	{
		ShowSockets(true);
	}

	public void ToPersistableData(ref BsonDocument data)
	{
		data["isShowingSlots"] = isShowingSlots;
	}

	public void InitFromPersistableData(in BsonDocument data)
	{
		ShowSockets(data["isShowingSlots"]);
	}
}
