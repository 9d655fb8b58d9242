// The start: plays the engine's part for the game's two scenes. It starts the save slot named on the
// command line by laying that slot's gem to rest in the save volume, lets the Preloader build the
// world, then presses the save-and-reload input, which saves the world and returns to the title.
using System;
using System.IO;
using System.Linq;
using Interaction;
using Persistence;
using Pooling;
using UnityEngine;
using UnityEngine.InputSystem;
using Object = UnityEngine.Object;

public static class Program
{
    private const int Slots = 3;

    public static int Main(string[] args)
    {
        var slot = args.Length > 0 ? int.Parse(args[0]) : 0;
        Application.persistentDataPath = Path.GetFullPath("saves");
        var saveAndReload = new InputAction("Save and Reload");
        SaveGem[] gems = null;
        GameObject volume = null;

        Engine.Scenes[0] = () =>
        {
            new GameObject("Save Manager", typeof(SaveManager));
            volume = new GameObject("Save Load Volume", typeof(BoxCollider), typeof(SaveLoadVolume));
            volume.GetComponent<BoxCollider>().isTrigger = true;
            gems = Enumerable.Range(0, Slots).Select(index =>
            {
                var gem = new GameObject($"Save Gem {index}", typeof(SphereCollider), typeof(SaveGem));
                gem.transform.position = new Vector3(2f * (index + 1), 0, 0);
                gem.GetComponent<SphereCollider>().radius = 0.1f;
                gem.GetComponent<Rigidbody>().useGravity = false;
                gem.GetComponent<Health>().Set("maxHealth", 10f);
                return gem.GetComponent<SaveGem>().Set("index", index);
            }).ToArray();
        };

        // Prefabs: the player and one pooled kind of object, an apple, placed once in the world.
        var player = Engine.Asset("Player");
        player.AddComponent<PersistentPlayer>();
        player.AddComponent<Health>().Set("maxHealth", 100f);
        var apple = Engine.Asset("Apple");
        apple.AddComponent<SphereCollider>().radius = 0.05f;
        apple.AddComponent<MeshRenderer>();
        apple.AddComponent<Rigidbody>().useGravity = false;
        apple.AddComponent<Food>().Set("calories", 50f).Set("healing", 5f);
        apple.GetComponent<PersistentObject>().Set("assetGuid", "apple");
        var world = Engine.Asset("World Prefab");
        Object.Instantiate(player, world.transform).name = "Player";
        var placedApple = Object.Instantiate(apple, world.transform);
        placedApple.name = "Apple";
        placedApple.transform.position = new Vector3(1, 1, 0);
        var atlas = ScriptableObject.CreateInstance<ObjectPoolAtlas>()
            .Set("configurations", new[] { new ObjectPoolConfiguration(apple.GetComponent<PersistentObject>(), 4) });

        Engine.Scenes[1] = () =>
        {
            new GameObject("Persistent Scene").AddComponent<PersistentScene>()
                .Set("worldPrefab", world)
                .Set("poolAtlas", atlas)
                .Set("playerPrefab", player.GetComponent<PersistentPlayer>())
                .Set("saveAndReloadAction", saveAndReload);
        };

        Engine.Build(Engine.Scenes[0]);
        Engine.Step();
        Debug.Log($"Laying the gem of slot {slot} to rest in the save volume (a save is present: {SaveManager.Instance.SavePresentAt(slot)}).");
        gems[slot].transform.position = volume.transform.position;

        for (var frame = 0; frame < 100 && !(PersistentScene.Instance && PersistentScene.Instance.World); frame++) Engine.Step();
        if (!(PersistentScene.Instance && PersistentScene.Instance.World))
        {
            Debug.LogError("The world did not load.");
            return 1;
        }
        foreach (var po in Object.FindObjectsOfType<PersistentObject>())
            Debug.Log($"Loaded {po.name} at {po.transform.position}.");

        Engine.Step(10);
        Object.FindObjectsOfType<Food>().First().transform.position += Vector3.up;
        Debug.Log("Pressing save and reload.");
        saveAndReload.SetValue(1f);
        saveAndReload.SetValue(0f);
        Engine.Step();
        Debug.Log($"Back at the title: {Object.FindObjectOfType<SaveLoadVolume>() != null}; slot {slot} saved: {SaveManager.Instance.SavePresentAt(slot)}.");
        return 0;
    }
}
