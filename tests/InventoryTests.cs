/*
 * Scene tests for inventory slots that stack items sharing one asset guid, and for a backpack that
 * hides its slots when holstered and is recalled when dropped. Each test places item prefabs and
 * slots under WorldPrefab, runs Play and reads back the resulting world; GrippingHand adds a hand
 * already pressing select so the next step grabs.
 */
using Interaction;
using Persistence;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// Jobs 13 and 14: inventory slots and the backpack.
public class InventoryTests : SceneTest
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test here runs without gravity and items
    /// stay where they are put.
    /// </summary>
    public InventoryTests() => Physics.gravity = Vector3.zero;

    private static GameObject Slot(GameObject parent, Vector3 at)
    {
        var slot = Child(parent, "Slot", typeof(BoxCollider), typeof(PersistentObject), typeof(InventorySocket));
        slot.GetComponent<BoxCollider>().isTrigger = true;
        slot.transform.position = at;
        return slot;
    }

    private static GameObject Item(string guid) => Prefab(guid, typeof(SphereCollider), typeof(MeshRenderer), typeof(GrabInteractable));

    private static HandInteractor GrippingHand()
    {
        HandInteractor hand = null;
        Engine.Build(() => hand = Hand());
        // The select takes effect at the caller's next Engine.Step.
        hand.isSelectActive = true;
        return hand;
    }

    [Fact]
    public void SlotStacksIdenticalItemsShowsTheCountAndHandsOutAFreshOne()
    {
        Object.Instantiate(Place(Item("log"), Vector3.zero, 3), WorldPrefab.transform);
        var slot = Slot(WorldPrefab, Vector3.zero);
        // The camera at x 1 is within the label's invisibleDistance of 2, which governs the
        // label's alpha checked below.
        slot.AddComponent<InventorySocketRotation>().Set("invisibleDistance", 2);
        Child(slot, "Label", typeof(InventorySocketCount));
        var camera = Child(WorldPrefab, "Camera", typeof(Camera));
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(1, 0, 0);
        var socket = Play().GetComponentInChildren<InventorySocket>();
        var label = socket.GetComponentInChildren<TMP_Text>();

        // Two logs are stacked: the count and label read 2, and only the log the socket holds
        // stays active.
        Assert.Equal(2, socket.Count);
        Assert.Equal("2", label.text);
        Assert.Single(Object.FindObjectsOfType<GrabInteractable>());

        var held = socket.selectTarget;
        var hand = GrippingHand();
        Engine.Step();

        // Taking the held log leaves a fresh log instance in the slot with count 1, and the label
        // shows no number for a single item.
        Assert.Same(held, hand.selectTarget);
        Assert.Equal("log", ((GrabInteractable)socket.selectTarget).AssetGuid);
        Assert.NotSame(held, socket.selectTarget);
        Assert.Equal(1, socket.Count);
        Assert.Equal("", label.text);
        Assert.Equal(0.75f, label.alpha, 4);
        // The label is faded to 0.75 and turned so its forward points along Vector3.left.
        Assert.True(label.transform.forward == Vector3.left);
    }

    [Fact]
    public void SlotRefusesAnItemWithAnotherAssetGuid()
    {
        Place(Item("log"), Vector3.zero);
        Place(Item("stone"), Vector3.zero);
        Slot(WorldPrefab, Vector3.zero);
        var world = Play();

        var socket = world.GetComponentInChildren<InventorySocket>();
        // The slot takes the log, counts it once and refuses the stone, which stays active.
        Assert.Equal("log", ((GrabInteractable)socket.selectTarget).AssetGuid);
        Assert.Equal(1, socket.Count);
        Assert.True(world.Find("stone").gameObject.activeSelf);
    }

    [Fact]
    public void BackpackSocketHidesTheSlotsAndRecallsAStrayBackpack()
    {
        var bag = Child(WorldPrefab, "Bag", typeof(SphereCollider), typeof(Backpack));
        bag.GetComponent<GrabInteractable>().colliders.Add(bag.GetComponent<SphereCollider>());
        var slots = Child(bag, "Slots");
        bag.GetComponent<Backpack>().Set("socketParent", slots.transform);
        Slot(slots, Vector3.up * 2);
        Place(Item("stone"), Vector3.up * 2);
        Slot(WorldPrefab, Vector3.zero).name = "Empty"; // under the bag, which only hands and backpack sockets may take
        var world = Play();
        Assert.Equal(0, world.Find("Empty").GetComponent<InventorySocket>().Count);
        var stone = world.Find("stone").GetComponent<GrabInteractable>();
        var slot = world.GetComponentInChildren<InventorySocket>();
        Assert.Same(stone, slot.selectTarget);

        var holster = new GameObject("Holster", typeof(BoxCollider), typeof(BackpackSocket)).GetComponent<BackpackSocket>();
        holster.GetComponent<BoxCollider>().isTrigger = true;
        // One step in the holster's trigger: the holster selects the bag, its slots go inactive,
        // the stone is hidden and no hand may select it.
        Engine.Step();
        var backpack = world.Find("Bag").GetComponent<GrabInteractable>();
        Assert.Same(holster, backpack.selectingInteractor);
        Assert.False(slot.gameObject.activeInHierarchy);
        Assert.False(stone.GetComponent<MeshRenderer>().enabled);
        var hand = GrippingHand();
        Assert.False(stone.IsSelectableBy(hand));

        // The gripping hand takes the bag from the holster, which brings the slot, the stone and
        // its selectability back.
        Engine.Step();
        Assert.Same(hand, backpack.selectingInteractor);
        Assert.Same(stone, slot.selectTarget);
        Assert.True(stone.GetComponent<MeshRenderer>().enabled);
        Assert.True(stone.IsSelectableBy(hand));

        hand.isSelectActive = false;
        // Dropped 11 below, the bag is back in the holster within two frames.
        backpack.transform.position = Vector3.down * 11;
        Engine.Step(2);
        Assert.Same(holster, backpack.selectingInteractor);
        Assert.False(stone.GetComponent<MeshRenderer>().enabled);

        // Dropped in another backpack socket: it takes over and the first one's recall loop ends quietly.
        var other = new GameObject("Other", typeof(BoxCollider), typeof(BackpackSocket)).GetComponent<BackpackSocket>();
        other.GetComponent<BoxCollider>().isTrigger = true;
        other.transform.position = Vector3.right * 3;
        var exceptions = 0;
        // Counts exceptions logged while the bag moves from one backpack socket to the other.
        Application.logMessageReceived += (_, _, type) => exceptions += type == LogType.Exception ? 1 : 0;
        holster.interactionManager.SelectExit(holster, backpack);
        backpack.transform.position = Vector3.right * 3;
        Engine.Step(2);
        Assert.Same(other, backpack.selectingInteractor);
        Assert.Equal(0, exceptions);
    }
}
