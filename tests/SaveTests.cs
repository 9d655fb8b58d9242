/*
 * Tests for starting a game on a save slot, choosing a slot with a gem in a volume, deleting a
 * slot, saving, reloading and returning to the title. Each test builds its world in code through
 * the shared scene helpers, starts play on a slot, then steps the engine and checks scene index,
 * slot files and restored object state. Scene 0 is the title with the SaveManager and scene 1
 * holds the PersistentScene. A slot's file lives under the temporary persistent data path that
 * each test gets fresh.
 */
using System.IO;
using System.Linq;
using Farming.Metal;
using Farming.Timber;
using GrabBehaviours.Bow.Hook;
using Interaction;
using Persistence;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Jobs 1 to 6: start, saves and the way back to the title.
public class SaveTests : SceneTest
{
    /// <summary>
    /// Path the tests treat as the slot's stored file, so writing or deleting it is how they fake
    /// or check a slot's presence.
    /// </summary>
    private static string SaveFile(int slot) => Path.Combine(Application.persistentDataPath, "saves", $"{slot}.db");

    /// <summary>
    /// Places a pooled vein with a pool size of three and moves it under a Rocks child of the world
    /// prefab, keeping its world position.
    /// </summary>
    private GameObject PlaceVein()
    {
        var vein = Place(Prefab("vein", typeof(Vein)), new Vector3(1, 0, 0), poolSize: 3);
        vein.transform.SetParent(Child(WorldPrefab, "Rocks").transform, true);
        return vein;
    }

    [Fact]
    public void NewGameBuildsTheWorldFillsPoolsAndInitialisesObjects()
    {
        PlaceVein();
        var world = Play();

        // The placed copy keeps the name "vein" under Rocks once the world prefab is loaded.
        var vein = world.Find("Rocks").Find("vein").GetComponent<Vein>();
        Assert.NotNull(vein.GetComponent<PersistentObject>().Id);
        // A fresh game starts the vein's wear at its full 100.
        Assert.Equal(100f, vein.Wear.Current);
        Assert.NotNull(world.GetComponentInChildren<PersistentPlayer>().Id);
        // With a pool size of three and one vein already in the world, the pool's root is expected
        // to hold two children.
        Assert.Equal(2, SceneManager.GetActiveScene().GetRootGameObjects().Single(r => r.name == "[Pool] vein").transform.childCount);
    }

    [Fact]
    public void GemAtRestInTheVolumeActivatesItsSlot()
    {
        SaveGem gem = null;
        Engine.Build(() =>
        {
            new GameObject("Save Manager", typeof(SaveManager));
            var box = new GameObject("Volume", typeof(BoxCollider), typeof(SaveLoadVolume));
            box.GetComponent<BoxCollider>().isTrigger = true;
            gem = new GameObject("Gem", typeof(SphereCollider), typeof(SaveGem)).GetComponent<SaveGem>().Set("index", 2);
            gem.transform.position = new Vector3(5, 0, 0);
            gem.GetComponent<Rigidbody>().useGravity = false;
        });
        // With the gem outside the volume, three steps must neither activate a save nor create
        // slot 2.
        Engine.Step(3);
        Assert.False(SaveManager.Instance.HasActiveSave);
        Assert.False(SaveManager.Instance.SavePresentAt(2));

        gem.transform.position = Vector3.zero;
        gem.Rigidbody.velocity = Vector3.right * 0.2f; // still rolling inside
        // Two steps while the gem still moves inside the volume must not activate the slot; it
        // activates only after the velocity is zeroed.
        Engine.Step(2);
        Assert.False(SaveManager.Instance.HasActiveSave);
        gem.Rigidbody.velocity = Vector3.zero;
        Engine.Step(2);

        Assert.Equal(2, SaveManager.Instance.ActiveSave.Index);
        // Activating a slot loads scene 1, the game scene.
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        // An empty file is enough to count as a present save, since SavePresentAt is expected to
        // report true right after it is written.
        File.WriteAllText(SaveFile(2), "");
        Assert.True(SaveManager.Instance.SavePresentAt(2));
    }

    [Fact]
    public void GemWhoseHealthRunsOutDeletesItsSlot()
    {
        SaveGem gem = null;
        Engine.Build(() =>
        {
            new GameObject("Save Manager", typeof(SaveManager));
            gem = new GameObject("Gem", typeof(SaveGem)).GetComponent<SaveGem>().Set("index", 1).Set("deathPosition", new Vector3(0, 3, 0));
            gem.GetComponent<Health>().Set("maxHealth", 10f);
            gem.GetComponent<Rigidbody>().useGravity = false;
        });
        Engine.Step();
        // The persistent data path is a new temporary folder, so the saves directory must be
        // created before the slot file can be written.
        Directory.CreateDirectory(Path.GetDirectoryName(SaveFile(1)));
        File.WriteAllText(SaveFile(1), "");

        // Damage of 11 exceeds the maximum of 10, so health runs out; the slot file should go, the
        // gem should move to its death position and its health should be back at 10.
        gem.GetComponent<Health>().Damage(11f);

        Assert.False(SaveManager.Instance.SavePresentAt(1));
        Assert.Equal(new Vector3(0, 3, 0), gem.transform.position);
        Assert.Equal(10f, gem.GetComponent<Health>().CurrentHealth);
    }

    [Fact]
    public void SaveWritesTheWorldToTheSlotAndReturnsToTitle()
    {
        PlaceVein();
        var world = Play();
        var vein = world.GetComponentInChildren<Vein>();
        // Wear drops from 100 to 70, the value later read back from the saved slot.
        vein.Wear.Remove(30f);
        var events = "";
        // Both handlers append to one string, so the assertion below checks that Saving fires
        // before Saved and that each fires once.
        PersistentScene.Instance.Saving += () => events += "Saving ";
        PersistentScene.Instance.Saved += () => events += "Saved";

        SaveAndReturn();

        Assert.Equal("Saving Saved", events);
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
        Assert.False(SaveManager.Instance.HasActiveSave);
        // Reads slot 0 back from disk by building a Save over the saves folder, which shows that
        // the return to title happened after the file was written.
        var state = new SaveManager.Save(0, Path.GetDirectoryName(SaveFile(0))).GetState().Value;
        Assert.Equal("World/Player", state.player.Path);
        var info = state.objects.Single(o => o.AssetGuid == "vein");
        Assert.Equal("World/Rocks/vein", info.Path);
        // The vein's first component entry stores wear as a number, here 100 - 30 = 70.
        Assert.Equal(70.0, info.ComponentData[0]["wear"].AsDouble);
    }

    [Fact]
    public void LoadingASlotRecreatesEachObjectWithItsState()
    {
        PlaceVein();
        var rope = Prefab("rope", typeof(CapsuleCollider), typeof(HookRope));
        rope.GetComponent<Rigidbody>().useGravity = false;
        Place(rope, Vector3.zero);
        var tree = Prefab("tree", typeof(WoodTree));
        tree.GetComponent<WoodTree>().Set("treeModel", Child(tree, "Crown")).Set("logModel", Child(tree, "Log"));
        Place(tree, new Vector3(5, 0, 0));
        var log = Place(Prefab("log", typeof(SphereCollider), typeof(MeshRenderer), typeof(GrabInteractable)), new Vector3(0, 0, 9), 3);
        // A second log sits in the world prefab beside the placed one, so two logs are at the
        // slot's position when play starts.
        Object.Instantiate(log, WorldPrefab.transform).name = "log";
        var slot = Prefab("slot", typeof(BoxCollider), typeof(PersistentObject), typeof(InventorySocket));
        slot.GetComponent<BoxCollider>().isTrigger = true;
        Place(slot, new Vector3(0, 0, 9));
        // Zero gravity keeps the rope, logs and other bodies where they were placed between save
        // and load.
        Physics.gravity = Vector3.zero;
        var world = Play();
        // The assertion of 80 below implies that removing 101 fells the tree and that the later 20
        // counts down from a full 100.
        world.GetComponentInChildren<WoodTree>().Wear.Remove(101f);
        world.GetComponentInChildren<WoodTree>().Wear.Remove(20f);
        var vein = world.GetComponentInChildren<Vein>();
        vein.Wear.Remove(30f);
        vein.transform.position = new Vector3(2, 3, 4);
        var id = vein.GetComponent<PersistentObject>().Id;
        world.GetComponentInChildren<HookRope>().Setup(new Vector3(0, 0, 5), new Vector3(0, 4, 5));
        // 25 damage from a maximum of 100 should come back as 75 after loading.
        world.GetComponentInChildren<PersistentPlayer>().GetComponent<Health>().Damage(25f);
        SaveAndReturn();

        world = Play();

        // Pools keep inactive copies under the world, so only the single active vein is the
        // restored one.
        var loaded = world.Find("Rocks").GetComponentsInChildren<Vein>().Single(v => v.gameObject.activeSelf);
        Assert.Equal(id, loaded.GetComponent<PersistentObject>().Id);
        Assert.Equal(new Vector3(2, 3, 4), loaded.transform.position);
        Assert.Equal(70f, loaded.Wear.Current);
        Assert.Equal(75f, world.GetComponentInChildren<PersistentPlayer>().GetComponent<Health>().CurrentHealth);
        var line = world.GetComponentInChildren<HookRope>().GetComponent<LineRenderer>();
        Assert.Equal(new Vector3(0, 4, 5), line.GetPosition(1));
        // Loading must not add a second player beside the one in the world prefab.
        Assert.Single(world.GetComponentsInChildren<PersistentPlayer>());
        var felled = world.GetComponentsInChildren<WoodTree>().Single(t => t.gameObject.activeSelf);
        Assert.Equal(80f, felled.Wear.Current);
        Assert.True(felled.transform.Find("Log").gameObject.activeSelf && !felled.transform.Find("Crown").gameObject.activeSelf);
        var socket = world.GetComponentsInChildren<InventorySocket>().Single(s => s.gameObject.activeSelf);
        Assert.Equal(2, socket.Count);
        Assert.Equal("log", ((GrabInteractable)socket.selectTarget).AssetGuid);
    }

    [Fact]
    public void SecondActivateSaveIsRefusedWhileOneIsActive()
    {
        Engine.Build(() => new GameObject("Save Manager", typeof(SaveManager)));
        var warnings = 0;
        // Counts only warnings, because the refused second activation is expected to log exactly
        // one.
        Application.logMessageReceived += (message, stackTrace, type) => warnings += type == LogType.Warning ? 1 : 0;

        SaveManager.Instance.ActivateSave(0);
        SaveManager.Instance.ActivateSave(1);

        Assert.Equal(0, SaveManager.Instance.ActiveSave.Index);
        Assert.Equal(1, warnings);
    }

    [Fact]
    public void PlayerDeathDropsTheSaveAndReturnsToTitle()
    {
        PlayerPrefab.AddComponent<PlayerDeath>();
        var world = Play();

        // Damage of 101 exceeds the player's 100 maximum; the save is dropped at once, before any
        // step, and the title scene loads one step later.
        world.GetComponentInChildren<PersistentPlayer>().GetComponent<Health>().Damage(101f);
        Assert.False(SaveManager.Instance.HasActiveSave);
        Engine.Step();

        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
        Assert.Null(Object.FindObjectOfType<PersistentScene>());
    }
}
