using System;
using System.Linq;
using Farming.Timber;
using GrabBehaviours.Bow;
using GrabBehaviours.Bow.Hook;
using Interaction;
using Persistence;
using Pooling;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;
using Xunit;

// Jobs 15 to 18: weapons, health and death, the bow and its arrows, fire; the rules of Stock,
// Health's thresholds and Weapon's hit threshold.
public class CombatTests : SceneTest
{
    private Weapon sword;
    private Collider head;
    private ArrowSocket socket;
    private XRDirectInteractor hand;

    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts with gravity off and shots
    /// fly level along +z to targets at the height of the bow.
    /// </summary>
    public CombatTests() => Physics.gravity = Vector3.zero;

    // A sword with a 30 damage head and a hit threshold of 2, and an enemy with 100 health.
    private GameObject Enemy(params Type[] types)
    {
        sword = new GameObject("Sword", typeof(Weapon)).GetComponent<Weapon>();
        head = Child(sword.gameObject, "Head", typeof(BoxCollider)).GetComponent<Collider>();
        sword.Set("Head", head).Set("Damage", 30).Set("HitThreshold", 2);
        // The enemy's BoxCollider comes first, so Hit finds it with GetComponent<Collider>.
        var enemy = new GameObject("Enemy", types.Prepend(typeof(BoxCollider)).ToArray());
        enemy.GetComponent<Health>().Set("maxHealth", 100);
        Engine.Step();
        return enemy;
    }

    private void Hit(GameObject enemy, Vector3 velocity, Vector3 impulse = default, Collider by = null) =>
        Collide(sword, by ?? head, enemy.GetComponent<Collider>(), velocity, impulse);

    // An arrow in a pool of one that despawns a second after its hit.
    private GameObject Arrow(string guid, params Type[] types)
    {
        var arrow = Prefab(guid, types.Prepend(typeof(Arrow)).Prepend(typeof(SphereCollider)).ToArray());
        // The layer matches the socket's interaction mask set in Draw.
        arrow.layer = LayerMask.NameToLayer("Arrow");
        arrow.GetComponent<Arrow>().Set("tip", arrow.transform).Set("despawn", true).Set("despawnDelay", 1);
        // With one instance per pool, a second Pull of an arrow hands out the same object that was
        // shot before, as the bow test asserts.
        Pools.Add(new ObjectPoolConfiguration(arrow.GetComponent<PersistentObject>(), 1));
        return arrow;
    }

    // A bow at the origin facing +z; a hand grabs its notch, which takes an arrow, and pulls it back.
    private GrabInteractable Draw(params GameObject[] arrows)
    {
        Engine.Build(() =>
        {
            var bow = new GameObject("Bow", typeof(BoxCollider), typeof(Bow));
            bow.GetComponent<GrabInteractable>().colliders.Add(bow.GetComponent<BoxCollider>());
            var notch = Child(bow, "Notch", typeof(SphereCollider), typeof(XRSimpleInteractable), typeof(ArrowSocket), typeof(Notch), typeof(ConfigurableJoint));
            // The notch starts at z -2, the same place as the hand, so the hand's trigger overlaps
            // it on the first step.
            notch.transform.position = Vector3.back * 2;
            notch.tag = "Notch";
            // The 0.3 pull in Pull stays inside this 0.5 limit.
            notch.GetComponent<ConfigurableJoint>().linearLimit = new SoftJointLimit { limit = 0.5f };
            bow.GetComponent<Bow>().Set("stringSpring", notch.GetComponent<ConfigurableJoint>());
            socket = notch.GetComponent<ArrowSocket>().Set("arrowReferences", arrows.Select(a => a.GetComponent<Arrow>()).ToArray());
            socket.interactionLayerMask = LayerMask.GetMask("Arrow");
            hand = new GameObject("Hand", typeof(SphereCollider), typeof(Rigidbody), typeof(XRDirectInteractor)).GetComponent<XRDirectInteractor>();
            hand.GetComponent<SphereCollider>().isTrigger = true;
            hand.transform.position = Vector3.back * 2;
        });
        return Pull();
    }

    private GrabInteractable Pull()
    {
        // The notch is put back at the hand before each grip; a shot leaves the string pulled 0.3
        // back until then.
        socket.transform.position = Vector3.back * 2;
        hand.isSelectActive = true;
        Engine.Step();
        // Moving the notch 0.3 further back after the grab is the draw; the arrow the socket then
        // holds is returned.
        socket.transform.position += Vector3.back * 0.3f;
        return (GrabInteractable)socket.selectTarget;
    }

    private void Loose()
    {
        hand.isSelectActive = false;
        // Fifteen steps let a loosed arrow cross the few units to the targets ahead.
        Engine.Step(15);
    }

    [Fact]
    public void HeadHitsOverTheThresholdWearHealthUntilDeathSpawnsItsPrefab()
    {
        var bones = Prefab("bones", typeof(PersistentObject)).GetComponent<PersistentObject>();
        Pools.Add(new ObjectPoolConfiguration(bones, 1));
        Play();
        var enemy = Enemy(typeof(SpawnOnDeath));
        enemy.transform.position = Vector3.forward * 2;
        enemy.GetComponent<SpawnOnDeath>().Set("origin", enemy.transform).Set("prefab", bones);
        var health = enemy.GetComponent<Health>();
        var events = "";
        health.Under20 += () => events += "under ";
        enemy.GetComponent<Death>().Dying += () => events += enemy.activeSelf ? "dying" : "dead";

        // Speed 3 is over the threshold of 2, so one head hit takes 30 of the 100 health, leaving
        // 70.
        Hit(enemy, new Vector3(0, 0, 3));
        Assert.Equal(70f, health.CurrentHealth);
        sword.Set("HitThresholdMode", HitThresholdMode.Force);
        // Three more hits take health from 70 to 40, 10 and then below zero; the drop to 10
        // crosses 20 and gives "under", and the last hit raises Dying while the enemy is still
        // active, after which it is deactivated.
        for (var i = 0; i < 3; i++) Hit(enemy, Vector3.zero, new Vector3(0, 0, 0.1f));

        Assert.Equal("under dying", events);
        Assert.False(enemy.activeSelf);
        // The bones prefab appears where the enemy's origin transform stood, at z 2.
        Assert.True(UnityEngine.Object.FindObjectsOfType<PersistentObject>().Single(o => o.name == "bones").transform.position == Vector3.forward * 2);
    }

    [Fact]
    public void BowTakesCyclesAndShootsArrowsThatStickDamageAndDespawn()
    {
        var arrows = new[] { Arrow("arrow"), Arrow("fire", typeof(ArrowSpark)) };
        Play();
        var target = new GameObject("Target", typeof(BoxCollider), typeof(Rigidbody), typeof(Health));
        target.transform.position = Vector3.forward * 3;
        target.GetComponent<Health>().Set("maxHealth", 100);

        var first = Draw(arrows);
        // The first arrow in the socket's list is loaded first.
        Assert.Equal("arrow", first.AssetGuid);
        var notch = socket.GetComponent<XRBaseInteractable>();
        // Nothing in the XR stub raises activated, so activation is invoked here by hand; each
        // call swaps the loaded arrow for the next in the list, and deactivates the one taken out.
        notch.activated.Invoke(new ActivateEventArgs());
        Assert.Equal("fire", ((GrabInteractable)socket.selectTarget).AssetGuid);
        Assert.False(first.gameObject.activeSelf);
        notch.activated.Invoke(new ActivateEventArgs());
        var arrow = (GrabInteractable)socket.selectTarget;
        // A second activation wraps round from the last arrow in the list back to the first.
        Assert.Equal("arrow", arrow.AssetGuid);

        Loose();
        Assert.Null(socket.selectTarget);
        Assert.Same(target.GetComponent<Rigidbody>(), arrow.GetComponent<FixedJoint>().connectedBody);
        // One stuck arrow takes the target from 100 to 50, so two hits empty it.
        Assert.Equal(50f, target.GetComponent<Health>().CurrentHealth);
        Assert.True(arrow.gameObject.activeSelf);
        Engine.Step(50);
        // After 50 steps the arrow has despawned, its despawnDelay having run out.
        Assert.False(arrow.gameObject.activeSelf);

        // The pool hands the same arrow out again: stuck in a tree, then in the target.
        var tree = new GameObject("Tree", typeof(BoxCollider));
        tree.transform.position = Vector3.forward * 1.5f;
        Pull();
        Loose();
        Engine.Step(50);
        // The tree at z 1.5 caught the second shot and is disabled only after that arrow
        // despawned, so the third shot reaches the target.
        tree.SetActive(false);
        Assert.Same(arrow, Pull());
        Loose();
        Assert.Equal(0f, target.GetComponent<Health>().CurrentHealth);
        // Two earlier hits on this same object leave only one FixedJoint on it.
        Assert.Single(arrow.GetComponents<FixedJoint>());
    }

    [Fact]
    public void HookArrowHitSpansAClimbableRopeFromTheGroundUnderItsStart()
    {
        var hook = Arrow("hook", typeof(Hook));
        var rope = Prefab("rope", typeof(CapsuleCollider), typeof(HookRope)).GetComponent<HookRope>().Set("width", 0.2f);
        hook.GetComponent<Hook>().Set("ropeReference", rope);
        Pools.Add(new ObjectPoolConfiguration(rope.PersistentObject, 1));
        Play();
        // A unit box centred at y -5 has its top at -4.5, the height the rope's first point is
        // expected at.
        new GameObject("Ground", typeof(BoxCollider)) { layer = LayerMask.NameToLayer("Environment") }.transform.position = new Vector3(0, -5, -2);
        new GameObject("Wall", typeof(BoxCollider)).transform.position = Vector3.forward * 3;

        var arrow = Draw(hook);
        Loose();

        var line = arrow.GetComponentInChildren<LineRenderer>();
        // The rope starts on the ground straight below the shot's start at z -2.
        Assert.True(line.GetPosition(0) == new Vector3(0, -4.5f, -2));
        Assert.True(line.GetPosition(1) == arrow.transform.position);
        // The wall box centred at z 3 has its near face at 2.5, so the hook stops between its face
        // and its centre.
        Assert.InRange(arrow.transform.position.z, 2.5f, 3f);
        // Gripping at the rope's midpoint selects the ClimbInteractable on the rope's line.
        hand.transform.position = (line.GetPosition(0) + line.GetPosition(1)) / 2;
        hand.isSelectActive = true;
        Engine.Step();
        Assert.Same(line.GetComponent<ClimbInteractable>(), hand.selectTarget);
    }

    [Fact]
    public void SparkArrowHittingWoodSetsItBurningForItsTime()
    {
        var arrow = Arrow("fire", typeof(ArrowSpark));
        // As a trigger the arrow passes through the wood rather than bouncing off, which is why
        // its velocity is zeroed on the hit below.
        arrow.GetComponent<SphereCollider>().isTrigger = true;
        Play();
        var wood = new GameObject("Wood", typeof(BoxCollider), typeof(Wood)).GetComponent<Wood>().Set("burnDuration", 1);
        wood.transform.position = Vector3.forward * 3;
        var events = "";
        wood.BurningStart += () => events += "start ";
        wood.BurningStop += () => events += "stop";

        var fire = Draw(arrow);
        fire.GetComponent<Arrow>().Hit += () => fire.Rigidbody.velocity = Vector3.zero; // its joint holds it in the wood
        Loose();
        Assert.True(wood.IsBurning);
        // Fifty steps outlast the one unit of burnDuration, so the wood has stopped burning.
        Engine.Step(50);

        Assert.False(wood.IsBurning);
        Assert.Equal("start stop", events);

        // Reused and shot into a rock, far from the wood, it lights nothing.
        wood.transform.position = Vector3.right * 3;
        new GameObject("Rock", typeof(BoxCollider)).transform.position = Vector3.forward * 3;
        Pull();
        Loose();
        Assert.False(wood.IsBurning);
    }

    [Fact]
    public void StockClampsItsAddsAndIsDepletedOnlyBelowZero()
    {
        var stock = new Stock(10f, 8f);
        var events = "";
        stock.Changed += () => events += "changed ";
        stock.Depleted += () => events += "depleted";

        // With 8 held against a cap of 10, adding 5 fills to 10 and overflows by 3.
        stock.Add(5f, out var overflow);
        Assert.Equal(3f, overflow);
        stock.Add(-10f);
        // Adding -10 to 10 leaves 0, which does not deplete, as depletion needs a value below
        // zero.
        Assert.Equal(0f, stock.Current);
        stock.Remove(1f);
        stock.Remove(1f);

        // Two removes of 1 from 0 end at -1, and the four calls raise only three events in all.
        Assert.Equal(-1f, stock.Current);
        Assert.Equal("changed changed depleted", events);
    }

    [Fact]
    public void HealthThresholdEventsFireOncePerCrossing()
    {
        var health = new GameObject("Body", typeof(Health)).GetComponent<Health>().Set("maxHealth", 100);
        Engine.Step();
        var events = "";
        health.Under20 += () => events += "under ";
        health.Over20 += () => events += "over ";

        // 81 damage takes 100 to 19, crossing below 20 and giving "under"; a further drop to 18
        // adds nothing.
        health.Damage(81f);
        health.Damage(1f);
        // Healing to exactly 20 is not over the threshold, so no "over" fires yet.
        health.Heal(2f);
        Assert.Equal("under ", events);
        // Reaching 21 gives "over", and 22 adds nothing.
        health.Heal(1f);
        health.Heal(1f);
        // Falling back to 20 is not under the threshold, so only the drop to 19 below gives a
        // second "under".
        health.Damage(2f);
        Assert.Equal("under over ", events);
        health.Damage(1f);
        Assert.Equal("under over under ", events);
    }

    [Fact]
    public void WeaponHitsBelowTheThresholdOrOffTheHeadDoNothing()
    {
        var enemy = Enemy(typeof(Health));
        var handle = sword.gameObject.AddComponent<BoxCollider>();

        // 1.9 is just below the threshold of 2.
        Hit(enemy, new Vector3(0, 0, 1.9f));
        // Full speed through a collider other than the head deals no damage.
        Hit(enemy, new Vector3(0, 0, 5f), by: handle);
        sword.Set("HitThresholdMode", HitThresholdMode.Force);
        // In Force mode this small impulse stays under the threshold.
        Hit(enemy, new Vector3(0, 0, 5f), new Vector3(0, 0, 0.03f));

        Assert.Equal(100f, enemy.GetComponent<Health>().CurrentHealth);
    }
}
