/*
 * A grabbable book that right-hand interactors cannot hover or select. Activating it switches
 * between the closed and open models. Touching the left or right page areas steps back or forward
 * through page pairs; each pair is one left page plus the matching right page when there is one.
 * The current pair index and the open state are persisted, and a book saved open reopens on load.
 */
using Interaction;
using LiteDB;
using Persistence;
using UnityEngine;
using UnityEngine.Events;
using XRSelectEnterEventArgs = UnityEngine.XR.Interaction.Toolkit.SelectEnterEventArgs;
using XRActivateEventArgs = UnityEngine.XR.Interaction.Toolkit.ActivateEventArgs;

public class Book : GrabBehaviour, IPersistableComponent {
	[SerializeField, Space]
	private GameObject[] leftPages, rightPages;
	[SerializeField]
	private GameObject closedModel, openModel;
	[SerializeField]
	private UnityEngine.XR.Interaction.Toolkit.XRSimpleInteractable leftInteractable, rightInteractable;

	[Header("Events")]
	[SerializeField]
	private UnityEvent onOpen;
	[SerializeField]
	private UnityEvent onClose;

	private int pageIndex;
	private bool isOpen;

	protected override void Awake()
	{
		base.Awake();
		leftInteractable.selectEntered.AddListener(_ => PreviousPagePair());
		rightInteractable.selectEntered.AddListener(_ => NextPagePair());
		GrabInteractable.activated.AddListener(_ => ToggleOpen());

		// Starts closed so only the closed model shows; a saved open state reopens it through
		// InitFromPersistableData.
		Close();
	}

	public override bool IsHoverableBy(UnityEngine.XR.Interaction.Toolkit.XRBaseInteractor interactor)
	{
		if (interactor is HandInteractor handInteractor && handInteractor.IsRightHand)
			return false;
		return base.IsHoverableBy(interactor);
	}

	public override bool IsSelectableBy(UnityEngine.XR.Interaction.Toolkit.XRBaseInteractor interactor)
	{
		if (interactor is HandInteractor handInteractor && handInteractor.IsRightHand)
			return false;
		return base.IsSelectableBy(interactor);
	}

	private void ToggleOpen()
	{
		if (isOpen)
			Close();
		else
			Open();
	}

	private void Open()
	{
		closedModel.SetActive(false);
		openModel.SetActive(true);
		isOpen = true;
		onOpen?.Invoke();
	}
	private void Close()
	{
		openModel.SetActive(false);
		closedModel.SetActive(true);
		isOpen = false;
		onClose?.Invoke();
	}

	private void NextPagePair()
	{
		if (!PagePairAvailable(pageIndex + 1))
			return;
		// The current pair is hidden before the index moves, so only one pair is active at a time.
		SetPagePairActive(false);
		pageIndex++;
		SetPagePairActive(true);
	}
	private void PreviousPagePair()
	{
		if (!PagePairAvailable(pageIndex - 1))
			return;
		SetPagePairActive(false);
		pageIndex--;
		SetPagePairActive(true);
	}

	private void SetPagePairActive(bool active)
	{
		leftPages[pageIndex].SetActive(active);
		// There may be fewer right pages than left pages. With 3 left and 2 right pages, index 2
		// shows only a left page.
		if (rightPages.Length > pageIndex)
			rightPages[pageIndex].SetActive(active);
	}
	private bool PagePairAvailable(int index)
	{
		// The left pages alone decide how many pairs exist.
		return index >= 0 && leftPages.Length > index;
	}

	public void InitWithoutPersistableData()
	{
		pageIndex = 0;
	}

	public void ToPersistableData(ref BsonDocument data)
	{
		data["pageIndex"] = pageIndex;
		data["isOpen"] = isOpen;
	}

	public void InitFromPersistableData(in BsonDocument data)
	{
		SetPagePairActive(false);
		pageIndex = data["pageIndex"];
		SetPagePairActive(true);
		if (data["isOpen"])
			Open();
	}
}
