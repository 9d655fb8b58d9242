/*
 * Scene tests for hands grabbing and releasing, handing an item over from a socket at an attach
 * pose, climbing, connecting to a lever, returning things to the play space, and the socket kinds.
 * Most tests build objects inside Engine.Build, then toggle a hand's isSelectActive and step the
 * engine so the select is processed on that frame. Make, Hand and Player assemble kinematic rigs
 * at known positions so world-space results such as joint anchors can be checked exactly.
 */
using System;
using Interaction;
using Interaction.Attach;
using Persistence;
using Pooling;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// Jobs 7 to 12: hands, attach poses, climbing, connecting, the play space and sockets.
public class InteractionTests : SceneTest
{
    private static GameObject Make(string name, Vector3 position, params Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.position = position;
        // Bodies become kinematic so nothing falls or drifts between frames; objects without a
        // Rigidbody are left as they are.
        if (go.GetComponent<Rigidbody>() is { } body) body.isKinematic = true;
        return go;
    }

    // A hand as the rig has it: a trigger to reach with, a physics collider and a poser's joint.
    private static HandInteractor Hand(Vector3 position, bool right = false)
    {
        // Builds on the base Hand, then pins it kinematic, makes it persistable and gives it a box
        // as the physics collider that a grabbed item stops colliding with.
        var hand = Hand(right);
        hand.transform.position = position;
        hand.GetComponent<Rigidbody>().isKinematic = true;
        hand.gameObject.AddComponent<PersistentObject>();
        return hand.Set("physicsCollider", hand.gameObject.AddComponent<BoxCollider>());
    }

    private static Movement Player(Vector3 position, params HandInteractor[] hands)
    {
        var go = Make("Player", position, typeof(Movement));
        foreach (var hand in hands)
        {
            // Parenting keeps each hand's world pose, and its joint is tied to the player's body.
            hand.transform.SetParent(go.transform, true);
            hand.GetComponent<ConfigurableJoint>().connectedBody = go.GetComponent<Rigidbody>();
        }
        return Rig(go);
    }

    private GameObject Socket(string guid, Vector3 position, Type type)
    {
        var prefab = Prefab(guid, typeof(BoxCollider), typeof(PersistentObject), type);
        // Sockets are kinematic trigger boxes placed in the world before Play.
        prefab.GetComponent<BoxCollider>().isTrigger = true;
        prefab.GetComponent<Rigidbody>().isKinematic = true;
        return Place(prefab, position, 1);
    }

    [Fact]
    public void HandGrabsAnItemItsRulesAllowAndReleasesIt()
    {
        HandInteractor hand = null, other = null;
        GameObject item = null;
        Engine.Build(() =>
        {
            // Everything starts at the origin, so the hand overlaps both the arrow and the item.
            hand = Hand(Vector3.zero);
            other = Hand(Vector3.zero, true);
            Make("Arrow", Vector3.zero, typeof(SphereCollider), typeof(Arrow));
            item = Make("Item", Vector3.zero, typeof(SphereCollider), typeof(BoxCollider), typeof(GrabInteractable));
            // Only the sphere is registered as a grab collider; the box is the one the hand's
            // collider later ignores.
            item.GetComponent<GrabInteractable>().colliders.Add(item.GetComponent<SphereCollider>());
            // Scale 2 is checked at the end to show that attaching and detaching leave it
            // unchanged.
            item.transform.localScale = Vector3.one * 2;
        });
        var grab = item.GetComponent<GrabInteractable>();
        // Over two frames the item is first unhoverable, then unselectable; each alone keeps the
        // hand empty.
        hand.isSelectActive = true;
        grab.IsHoverable = false;
        Engine.Step();
        grab.IsHoverable = true;
        grab.IsSelectable = false;
        Engine.Step();
        // Neither the arrow (only its socket may take it) nor the item, unhoverable then unselectable.
        Assert.Null(hand.selectTarget);

        grab.IsSelectable = true;
        Engine.Step();
        // Once selectable, the item gets a ConfigurableJoint to the hand's body and stops
        // colliding with the hand's physics box.
        Assert.Same(grab, hand.selectTarget);
        Assert.Same(hand.GetComponent<Rigidbody>(), item.GetComponent<ConfigurableJoint>().connectedBody);
        Assert.True(Physics.GetIgnoreCollision(hand.PhysicsCollider, item.GetComponent<BoxCollider>()));

        // Locked to the first hand, the item is let go in the same frame the other hand reaches
        // for it, and the other hand cannot take it; release removes the joint and restores
        // collision.
        grab.LockInteractor();
        other.isSelectActive = true;
        hand.isSelectActive = false;
        Engine.Step();
        // Let go, and locked to the first hand: the other can't take it.
        Assert.Null(grab.selectingInteractor);
        Assert.Null(item.GetComponent<ConfigurableJoint>());
        Assert.False(Physics.GetIgnoreCollision(hand.PhysicsCollider, item.GetComponent<BoxCollider>()));
        Assert.Equal(Vector3.one * 2, item.transform.localScale);
    }

    [Fact]
    public void HandOffFromASocketAttachesAtTheDefaultPose()
    {
        HandInteractor hand = null;
        GameObject item = null;
        PersistentSocket socket = null;
        Engine.Build(() =>
        {
            // A 4-unit trigger socket at the origin holds the item first, so the hand takes it
            // from the socket.
            socket = Make("Socket", Vector3.zero, typeof(BoxCollider), typeof(PersistentSocket)).GetComponent<PersistentSocket>();
            socket.GetComponent<BoxCollider>().isTrigger = true;
            socket.GetComponent<BoxCollider>().size = Vector3.one * 4;
            item = Make("Item", Vector3.zero, typeof(GrabInteractable));
            var attach = Child(item, "Attach", typeof(VariableAttach));
            // The sphere pose at x -1 is nearest to the hand at x -2.4; the fixed pose at x 1 is
            // the default.
            Child(attach, "Sphere", typeof(SphereAttachConstraint)).transform.position = new Vector3(-1, 0, 0);
            var fixedPose = Child(attach, "Fixed", typeof(BoxCollider), typeof(FixedAttachConstraint));
            fixedPose.transform.position = new Vector3(1, 0, 0);
            attach.GetComponent<VariableAttach>().Set("defaultConstraint", fixedPose.GetComponent<FixedAttachConstraint>());
            hand = Hand(new Vector3(-2.4f, 0, 0));
        });
        Engine.Step();
        Assert.Same(item.GetComponent<GrabInteractable>(), socket.selectTarget);

        hand.isSelectActive = true;
        Engine.Step();

        Assert.Same(item.GetComponent<GrabInteractable>(), hand.selectTarget);
        // Joined at the fixed default, not at the sphere's pose that is nearest to the hand.
        Assert.True(new Vector3(0.97f, 0, 0) == item.GetComponent<ConfigurableJoint>().anchor);
    }

    [Fact]
    public void ClimbingHoldsTheHandsAndSwapsMassesUntilBothLetGo()
    {
        HandInteractor left = null, right = null;
        Movement player = null;
        GameObject rung = null;
        Engine.Build(() =>
        {
            left = Hand(new Vector3(-1, 1, 0));
            right = Hand(new Vector3(1, 1, 0), true);
            // Both hands weigh 0.2 and start on their own rungs.
            left.GetComponent<Rigidbody>().mass = right.GetComponent<Rigidbody>().mass = 0.2f;
            player = Player(Vector3.zero, left, right);
            rung = Make("Rung", new Vector3(-1, 1, 0), typeof(SphereCollider), typeof(ClimbInteractable));
            Make("Rung", new Vector3(1, 1, 0), typeof(SphereCollider), typeof(ClimbInteractable));
        });
        left.isSelectActive = right.isSelectActive = true;
        // With both hands on, the player climbs without gravity and takes a hand's 0.2 mass while
        // the left hand weighs 1, and a FixedJoint holds the left hand to its rung.
        Engine.Step();
        Assert.Equal(MovementState.Climbing, player.State);
        Assert.False(player.Rigidbody.useGravity);
        Assert.Equal(0.2f, player.Rigidbody.mass);
        Assert.Equal(1f, left.GetComponent<Rigidbody>().mass);
        Assert.Same(left.GetComponent<Rigidbody>(), rung.GetComponent<FixedJoint>().connectedBody);

        left.isSelectActive = false;
        // With one hand still on, climbing continues; the freed hand's joint is removed and its
        // mass returns to 0.2.
        Engine.Step();
        Assert.Equal(MovementState.Climbing, player.State);
        Assert.Null(rung.GetComponent<FixedJoint>());
        Assert.Equal(0.2f, left.GetComponent<Rigidbody>().mass);
        Assert.Equal(0.2f, player.Rigidbody.mass);

        right.isSelectActive = false;
        // Letting go of the last rung returns the player to Idle with gravity and a mass of 1.
        Engine.Step();
        Assert.Equal(MovementState.Idle, player.State);
        Assert.True(player.Rigidbody.useGravity);
        Assert.Equal(1f, player.Rigidbody.mass);
    }

    [Fact]
    public void ConnectInteractableJoinsTheHandWithTheLoadedDefault()
    {
        HandInteractor hand = null;
        GameObject lever = null;
        // swapBodies is what the joint is checked for to show the loaded default was used.
        var config = ScriptableObject.CreateInstance<ConnectConfiguration>().Set("swapBodies", true);
        Engine.Build(() =>
        {
            new GameObject("Loader", typeof(DefaultConfigurationLoader)).GetComponent<DefaultConfigurationLoader>()
                .Set("defaultConnectConfiguration", config);
            // The hand at x 0.6 reaches the lever, which is scaled by 2.
            hand = Hand(new Vector3(0.6f, 0, 0));
            lever = Make("Lever", Vector3.zero, typeof(SphereCollider), typeof(ConnectInteractable));
            lever.transform.localScale = Vector3.one * 2;
        });
        hand.isSelectActive = true;
        Engine.Step();
        // Default is static; clearing it keeps this test's configuration from reaching later
        // tests.
        ConnectConfiguration.Default = null;

        var joint = lever.GetComponent<ConfigurableJoint>();
        Assert.Same(hand.GetComponent<Rigidbody>(), joint.connectedBody);
        // The anchor is in the lever's local space: 0.6 world units at scale 2 give 0.3.
        Assert.True(new Vector3(0.3f, 0, 0) == joint.anchor);
        Assert.True(joint.swapBodies);

        hand.isSelectActive = false;
        Engine.Step();
        Assert.Null(lever.GetComponent<ConfigurableJoint>());
        Assert.Equal(Vector3.one * 2, lever.transform.localScale);
    }

    [Fact]
    public void LeavingThePlaySpaceBringsItemsAndPlayerBack()
    {
        var start = new Vector3(0.5f, 0, 0);
        var away = new Vector3(5, 0, 0);
        GameObject kept = null, lost = null;
        Movement player = null;
        Engine.Build(() =>
        {
            var space = new GameObject("Play Space", typeof(PlaySpace));
            kept = Make("Kept", start, typeof(GrabInteractable));
            // Only kept has respawnBehaviour 1 with a 1 s delay; lost keeps its defaults.
            kept.GetComponent<GrabInteractable>().Set("respawnBehaviour", 1).Set("respawnDelay", 1);
            lost = Make("Lost", start, typeof(GrabInteractable));
            kept.transform.SetParent(space.transform);
            lost.transform.SetParent(space.transform);
            player = Player(start).Set("playSpace", space.GetComponent<PlaySpace>());
            // Ground on layer 3 lies just under the start.
            Make("Ground", start + Vector3.down * 0.5f, typeof(BoxCollider)).layer = 3;
        });
        Engine.Step();
        kept.transform.position = lost.transform.position = player.transform.position = away;
        // After ten frames lost is deactivated, kept still waits where it went and the player is
        // back at start.
        Engine.Step(10);
        Assert.False(lost.activeSelf);
        Assert.True(away == kept.transform.position);
        Assert.True(start == player.transform.position);

        // Forty-five more frames cover kept's respawn delay and bring it back to start.
        Engine.Step(45);
        Assert.True(start == kept.transform.position);
    }

    [Fact]
    public void SocketsSpawnTakeAndHandOverItemsAndOutputKeepsWhatItIsGiven()
    {
        var item = Prefab("item", typeof(SphereCollider), typeof(GrabInteractable));
        item.GetComponent<SphereCollider>().radius = 0.1f;
        item.GetComponent<Rigidbody>().isKinematic = true;
        // A pool of three items lets the sockets spawn and the test request instances.
        Pools.Add(new ObjectPoolConfiguration(item.GetComponent<PersistentObject>(), 3));
        var used = new Vector3(0, 2, 0);
        // The used socket spawns its initialTarget on Play and can be used only once.
        Socket("socket", used, typeof(PersistentSocket)).GetComponent<PersistentSocket>()
            .Set("initialTarget", item.GetComponent<GrabInteractable>()).Set("singleUse", true);
        Socket("open socket", new Vector3(3, 0, 0), typeof(PersistentSocket));
        Socket("output", new Vector3(6, 0, 0), typeof(OutputSocket));
        var sockets = Play().GetComponentsInChildren<PersistentSocket>();
        var spawned = sockets[0].selectTarget as GrabInteractable;
        Assert.Equal("item", spawned.AssetGuid);

        HandInteractor hand = null;
        // The hand sits 0.8 above the used socket, where it can take the spawned item.
        Engine.Build(() => hand = Hand(used + new Vector3(0, 0.8f, 0)));
        hand.isSelectActive = true;
        Engine.Step();
        Assert.Same(spawned, hand.selectTarget);
        hand.isSelectActive = false;
        spawned.transform.position = used; // dropped back: the single-use socket is closed
        Engine.Step(2);
        Assert.Null(sockets[0].selectTarget);

        spawned.transform.position = new Vector3(3, 0, 0);
        // given is requested right at the output, but the output holds it only after SelectEnter
        // is called.
        var given = ObjectPool.RequestInstance<GrabInteractable>("item", new Vector3(6, 0, 0), Quaternion.identity);
        Engine.Step();
        // The open socket takes the dropped item on its own.
        Assert.Same(spawned, sockets[1].selectTarget);
        Assert.Null(sockets[2].selectTarget);
        sockets[2].interactionManager.SelectEnter(sockets[2], given);
        Engine.Step();
        Assert.Same(given, sockets[2].selectTarget);
    }
}
