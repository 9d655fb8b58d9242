/*
 * Scene tests for felling trees, mining veins, crafting at an anvil, counting fires in a chamber
 * and smelting in a furnace. Most tests build prefabs and register the pooled ones before Play,
 * then drive physics by calling Collide or moving colliders and stepping the engine, and finally
 * assert on what the scene holds. Pooled wires a prefab into the pool list so products, wood and
 * ore can spawn at run time, and the private helpers build a tool or an anvil and fire one
 * contact.
 */
using System.Linq;
using Crafting;
using Crafting.Fire;
using Crafting.Smelting;
using Farming.Metal;
using Farming.Timber;
using Interaction;
using Persistence;
using Pooling;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// Jobs 21 to 25: felling trees, mining veins, crafting and smelting.
public class CraftingTests : SceneTest
{
    // A prefab in the pool atlas with no instance placed.
    private T Pooled<T>(string guid, int count, params System.Type[] types)
    {
        var prefab = Prefab(guid, types);
        // Registers the prefab's PersistentObject with count as its pool size, then returns
        // component T so the caller can Set fields on it before Play.
        Pools.Add(new ObjectPoolConfiguration(prefab.GetComponent<PersistentObject>(), count));
        return prefab.GetComponent<T>();
    }

    // A tool whose collider is its head, hitting the target's collider.
    private static T Tool<T>() where T : Weapon
    {
        var tool = new GameObject("Tool", typeof(SphereCollider), typeof(T)).GetComponent<T>();
        // The tool names its own sphere collider as Head, so every contact made through Hit comes
        // from that head.
        return tool.Set("Head", tool.GetComponent<Collider>());
    }

    /// <summary>
    /// Collides the tool's own collider with the target's collider; each call counts as one strike
    /// in the tests below.
    /// </summary>
    private static void Hit(Weapon tool, Component target) =>
        Collide(tool, tool.GetComponent<Collider>(), target.GetComponent<Collider>(), Vector3.up * 5);

    [Fact]
    public void AxeHitsFellTheTreeThenSplitTheLogIntoWood()
    {
        var tree = Prefab("tree", typeof(WoodTree));
        // Three pooled wood pieces, each of length 0.6 along Vector3.up, are what the log later
        // splits into.
        tree.GetComponent<WoodTree>().Set("treeModel", Child(tree, "Crown")).Set("logModel", Child(tree, "Log"))
            .Set("wood", Pooled<Wood>("wood", 3, typeof(Wood)).Set("length", 0.6f).Set("direction", Vector3.up));
        Place(tree, new Vector3(3, 0, 0));
        Play();
        var felled = Object.FindObjectOfType<WoodTree>();
        var axe = Tool<Axe>().Set("Strength", 60);

        // With Strength 60, one hit leaves Wear.Current at 40; the second fells the tree, hiding
        // the crown, showing the log, freeing the Rigidbody and reading 100 again.
        Hit(axe, felled);
        Assert.Equal(40f, felled.Wear.Current);
        Hit(axe, felled);
        Assert.False(felled.transform.Find("Crown").gameObject.activeSelf);
        Assert.True(felled.transform.Find("Log").gameObject.activeSelf);
        Assert.False(felled.GetComponent<Rigidbody>().isKinematic);
        Assert.Equal(100f, felled.Wear.Current);

        // Two more hits split the log into the three pooled pieces: the first lies at y 0.35 and
        // the third at 1.65, so the pieces sit 0.65 apart up the tree at x 3.
        Hit(axe, felled);
        Hit(axe, felled);
        var woods = Object.FindObjectsOfType<Wood>();
        Assert.Equal(3, woods.Length);
        Assert.True(woods[0].transform.position == new Vector3(3, 0.35f, 0));
        Assert.True(woods[2].transform.position == new Vector3(3, 1.65f, 0));
        Engine.Step();
        // Comparing to null uses Unity's overloaded equality, which is true once the tree object
        // is destroyed after the extra step.
        Assert.True(felled == null);
    }

    [Fact]
    public void PickaxeHitsSpawnOreAtEachStepUntilTheVeinIsGone()
    {
        // The vein holds three ores and the ore pool is sized for three.
        var vein = Prefab("vein", typeof(SphereCollider), typeof(Vein)).GetComponent<Vein>()
            .Set("oreAmount", 3).Set("ore", Pooled<Ore>("ore", 3, typeof(Ore)));
        Place(vein.gameObject, Vector3.zero);
        Play();
        vein = Object.FindObjectOfType<Vein>();
        var pickaxe = Tool<Pickaxe>().Set("Strength", 40);

        // Each hit adds exactly one ore, so after hit n there are n ores in the scene.
        for (var ores = 1; ores <= 3; ores++)
        {
            Hit(pickaxe, vein);
            Assert.Equal(ores, Object.FindObjectsOfType<Ore>().Length);
        }
        // With the vein at the origin, an ore found in the scene lies one unit above it.
        Assert.True(Object.FindObjectOfType<Ore>().transform.position == Vector3.up);
        // After the third ore is out, the vein is gone by the next step.
        Engine.Step();
        Assert.True(vein == null);
    }

    [Fact]
    public void CorrectTreeRotationTurnsEveryTreeUnderIt()
    {
        var actions = new GameObject("World", typeof(WorldActions)).GetComponent<WorldActions>();
        // Only trees under the WorldActions object count; the action is looked up by its display
        // name.
        var inside = Child(Child(actions.gameObject, "Forest"), "Tree", typeof(WoodTree)).transform;
        var outside = new GameObject("Tree", typeof(WoodTree)).transform;
        inside.rotation = Quaternion.Euler(0, 90, 0);

        actions.Actions.Single(a => a.Name == "Correct Tree Rotation").Action();

        // The nested tree gains an 89.98° X rotation composed on the world side of its 90° yaw,
        // while the free tree keeps identity.
        Assert.True(inside.rotation == Quaternion.Euler(89.98f, 0, 0) * Quaternion.Euler(0, 90, 0));
        Assert.True(outside.rotation == Quaternion.identity);
    }

    /// <summary>
    /// Craftable items are plain physics objects with a PersistentObject, which is what an educt
    /// refers to.
    /// </summary>
    private static GameObject Item(string guid) => Prefab(guid, typeof(SphereCollider), typeof(Rigidbody), typeof(PersistentObject));

    private static CraftingEduct Educt(int amount, GameObject item) =>
        new CraftingEduct().Set("amount", amount).Set("prefab", item.GetComponent<PersistentObject>());

    /// <summary>
    /// A product is a pooled prefab with a pool size of one and its list of educts.
    /// </summary>
    private CraftingProduct Product(string guid, params CraftingEduct[] educts) =>
        Pooled<CraftingProduct>(guid, 1, typeof(CraftingProduct)).Set("educts", educts);

    /// <summary>
    /// Instantiates count copies of the item prefab.
    /// </summary>
    private static GameObject[] Lay(GameObject item, int count) =>
        Enumerable.Range(0, count).Select(_ => Object.Instantiate(item)).ToArray();

    // A hammer head hit inside an anvil's area; returns the products in the world.
    private static CraftingProduct[] Craft(params CraftingProduct[] products)
    {
        // The anvil's trigger box outputs products at its own transform, and one Collide with a
        // fresh hammer's collider makes one crafting attempt.
        var area = new GameObject("Anvil", typeof(BoxCollider), typeof(CraftingArea)).GetComponent<CraftingArea>();
        var trigger = area.GetComponent<BoxCollider>();
        trigger.isTrigger = true;
        area.Set("trigger", trigger).Set("productOutput", area.transform).Set("products", products);
        Collide(area, trigger, Tool<CraftingHammer>().GetComponent<Collider>(), Vector3.one);
        // FindObjectsOfType returns only active objects, so pooled products that are still idle
        // are not counted.
        return Object.FindObjectsOfType<CraftingProduct>();
    }

    [Fact]
    public void HammerHitCraftsTheFirstProductWhoseEductsLieThereExactly()
    {
        GameObject ingot = Item("ingot"), stick = Item("stick");
        // Axe needs three ingots and fails on two; sword matches two ingots and one stick exactly,
        // and Single() below shows it is the only product made.
        var products = new[]
        {
            Product("axe", Educt(3, ingot)), Product("sword", Educt(2, ingot), Educt(1, stick)), Product("knife", Educt(2, ingot)),
        };
        Play();
        var educts = Lay(ingot, 2).Concat(Lay(stick, 1)).ToArray();
        new GameObject("Finger", typeof(SphereCollider), typeof(Rigidbody)); // a hand reaching in is no educt

        Assert.Equal("sword", Craft(products).Single().AssetGuid);
        // Consumed educts end up deactivated.
        Assert.All(educts, e => Assert.False(e.activeSelf));
    }

    [Fact]
    public void AreaRefusesAProductWhenAnEductAmountDiffers()
    {
        GameObject ingot = Item("ingot"), stick = Item("stick");
        // The sword wants one stick but two lie there, so nothing is crafted and all four items
        // stay active.
        var sword = Product("sword", Educt(2, ingot), Educt(1, stick));
        Play();
        var educts = Lay(ingot, 2).Concat(Lay(stick, 2)).ToArray();

        Assert.Empty(Craft(sword));
        Assert.All(educts, e => Assert.True(e.activeSelf));
    }

    // The host's spark: a heat source it touches catches fire when it is struck.
    private sealed class Flint : MonoBehaviour, ISparkSource
    {
        public event System.Action Sparking;
        /// <summary>
        /// Raises Sparking; with no subscriber the null-conditional call does nothing.
        /// </summary>
        public void Strike() => Sparking?.Invoke();
    }

    [Fact]
    public void ChamberCountsAFireWhileItBurnsInside()
    {
        // Zero gravity keeps the wood and flint where the test puts them.
        Physics.gravity = Vector3.zero;
        var chamber = new GameObject("Chamber", typeof(BoxCollider), typeof(HeatingChamber)).GetComponent<HeatingChamber>();
        chamber.GetComponent<BoxCollider>().isTrigger = true;
        var wood = new GameObject("Wood", typeof(HeatSource)).GetComponent<HeatSource>().Set("burnDuration", 0.1f);
        Child(wood.gameObject, "Log", typeof(SphereCollider));
        var flint = new GameObject("Flint", typeof(SphereCollider), typeof(Flint)).GetComponent<Flint>();
        flint.GetComponent<Collider>().isTrigger = true;
        // Moves the flint to x, steps once so its trigger contact is registered, then strikes.
        void Light(float x)
        {
            flint.transform.position = Vector3.right * x;
            Engine.Step();
            flint.Strike();
        }
        wood.transform.position = Vector3.right * 5;
        // Lit at x 5, outside the chamber at the origin, then moved in while burning: the count
        // rises to 1 on entry.
        Light(5);
        wood.transform.position = Vector3.zero; // enters burning
        Engine.Step();
        Assert.Equal(1u, chamber.BurningCount);

        // burnDuration is 0.1 s and ten steps outlast it; relighting inside must leave the count
        // at 1, not 2.
        Engine.Step(10); // goes out, and is lit again inside
        Light(0);
        Assert.Equal(1u, chamber.BurningCount);
        // Burning out inside drops the count to 0.
        Engine.Step(10);
        Assert.Equal(0u, chamber.BurningCount);

        // The last phase checks that a fire leaving while burning and relit outside leaves the
        // unsigned count at 0.
        Light(0); // leaves burning, goes out, and is lit again outside
        wood.transform.position = Vector3.right * 5;
        Engine.Step(10);
        Light(5);
        Assert.Equal(0u, chamber.BurningCount);
    }

    [Fact]
    public void FurnaceSmeltsRestingOreByFireAndResumesAfterLoading()
    {
        var ore = Prefab("ore", typeof(SphereCollider), typeof(MeshRenderer), typeof(Ore)).GetComponent<Ore>().Set("smeltDuration", 1);
        Physics.gravity = Vector3.zero; // ore and fire lie still
        var furnace = Prefab("furnace", typeof(BoxCollider), typeof(PersistentObject), typeof(SmeltingDrainOpacity));
        furnace.GetComponent<BoxCollider>().isTrigger = true;
        // The furnace gets one fresh material so Drain can read that material's alpha.
        furnace.GetComponent<MeshRenderer>().materials = new[] { new Material() };
        Color Drain() => Object.FindObjectOfType<SmeltingDrainOpacity>().GetComponent<MeshRenderer>().materials[0].color;
        // One pooled ingot is the only product, made from this ore prefab, which takes 1 s to
        // smelt.
        var ingot = Pooled<SmeltingProduct>("ingot", 1, typeof(SmeltingProduct), typeof(GrabInteractable)).Set("educt", ore);
        furnace.GetComponent<Furnace>().Set("products", new[] { ingot });
        var chamber = Child(furnace, "Chamber", typeof(BoxCollider), typeof(HeatingChamber)).GetComponent<BoxCollider>();
        chamber.isTrigger = true;
        chamber.size = Vector3.one * 10;
        // The chamber moves to y -10 and widens to 10, and fire keeps that position for the wood
        // and flint below.
        var fire = chamber.transform.position = new Vector3(0, -10, 0);
        var output = Child(furnace, "Output", typeof(IngotOutput));
        // The output is kinematic so it holds still while its Filling child moves with progress.
        output.GetComponent<Rigidbody>().isKinematic = true;
        output.GetComponent<IngotOutput>().Set("filling", Child(output, "Filling").transform);
        var wood = Prefab("wood", typeof(HeatSource)).GetComponent<HeatSource>().Set("burnDuration", 100).gameObject;
        Child(wood, "Log", typeof(SphereCollider), typeof(MeshRenderer));
        Place(furnace, Vector3.zero);
        Place(ore.gameObject, Vector3.zero);
        // Two woods stand in the chamber, one placed and one instantiated under WorldPrefab,
        // giving the two fires one strike lights.
        Place(wood, fire);
        Object.Instantiate(wood, WorldPrefab.transform).transform.position = fire;
        Play();
        var flint = new GameObject("Flint", typeof(SphereCollider), typeof(Flint)).GetComponent<Flint>();
        flint.GetComponent<Collider>().isTrigger = true;
        flint.transform.position = fire;
        // One step lets the flint's trigger register the woods before Strike.
        Engine.Step();

        flint.Strike(); // two fires smelt the 1 s ore at 0.04 a frame
        Engine.Step(10);
        // After ten frames, 10 × 0.04 = 0.4 of the ore is done; the drain is fully opaque and the
        // filling sits at -0.32 × 0.6.
        Assert.Equal(1f, Drain().a);
        Assert.Equal(-0.32f * 0.6f, Object.FindObjectOfType<IngotOutput>().transform.Find("Filling").localPosition.z, 4);

        // Reloading and fifteen more frames at 0.04 add the remaining 0.6, so the ore finishes
        // only if the saved 0.4 was kept.
        SaveAndReturn();
        Play();
        Engine.Step(15); // the rest of the saved 0.4
        var socket = Object.FindObjectOfType<IngotOutput>();
        // The finished ingot sits in the output socket, the ore is gone, the filling is at its
        // full -0.32 and the drain alpha is back to 0.
        Assert.Equal("ingot", ((GrabInteractable)socket.selectTarget).AssetGuid);
        Assert.Empty(Object.FindObjectsOfType<Ore>());
        Assert.Equal(-0.32f, socket.transform.Find("Filling").localPosition.z);
        Assert.Equal(0f, Drain().a);

        socket.interactionManager.SelectExit(socket, socket.selectTarget); // the ingot is taken; no second one comes
        Engine.Step(30);
        Assert.Null(socket.selectTarget);
    }
}
