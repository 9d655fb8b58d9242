using System;
using System.Collections.Generic;
using System.IO;
using Persistence;
using Pooling;
using UnityEngine;
using Interaction;
using UnityEngine.InputSystem;
using UnityEngine.XR.Interaction.Toolkit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// The engine's part that the tests share: a fresh world for each test, scene objects and prefabs
// built in code, the game started on a save slot, and collisions delivered.
public abstract class SceneTest : IDisposable
{
    protected readonly InputAction SaveAndReload = new InputAction("Save and Reload");
    protected readonly List<ObjectPoolConfiguration> Pools = new List<ObjectPoolConfiguration>();
    protected GameObject WorldPrefab = Engine.Asset("World Prefab");
    protected GameObject PlayerPrefab;

    protected SceneTest()
    {
        Engine.Reset();
        Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
        PlayerPrefab = Prefab("player", typeof(PersistentPlayer), typeof(Health));
        PlayerPrefab.GetComponent<Health>().Set("maxHealth", 100f);
    }

    public void Dispose() => Engine.Reset();

    protected static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        foreach (var type in components) go.AddComponent(type);
        return go;
    }

    // A hand of the rig: a grab trigger, its poser's joint and tracked pose inputs.
    protected static HandInteractor Hand(bool right = false, InputAction position = null, InputAction rotation = null)
    {
        var hand = new GameObject(right ? "Right" : "Left", typeof(ConfigurableJoint), typeof(SphereCollider), typeof(HandInteractor));
        hand.GetComponent<SphereCollider>().isTrigger = true;
        hand.GetComponent<HandPoser>().Set("positionAction", new InputActionProperty(position ?? new InputAction()))
            .Set("rotationAction", new InputActionProperty(rotation ?? new InputAction()))
            .Set("isTrackedAction", new InputActionProperty(new InputAction()));
        return hand.GetComponent<HandInteractor>().Set("isRightHand", right);
    }

    // Movement's rig on a player that has a Movement: hinge, head, body, locomotion and jump inputs.
    protected static Movement Rig(GameObject player, InputAction move = null, InputAction sprint = null, InputAction turn = null, InputAction jump = null)
    {
        static InputActionReference Reference(InputAction action) => InputActionReference.Create(action ?? new InputAction());
        var head = Child(player, "Head", typeof(HeadPoser));
        player.AddComponent<LocomotionSystem>().xrRig = player.AddComponent<XRRig>();
        player.GetComponent<XRRig>().cameraGameObject = head;
        player.GetComponent<VelocityMoveProvider>().Set("moveAction", Reference(move)).Set("sprintAction", Reference(sprint)).Set("turnAction", Reference(turn));
        player.GetComponent<JumpProvider>().Set("jumpActionProperty", new InputActionProperty(jump ?? new InputAction()));
        return player.GetComponent<Movement>().Set("hinge", player.AddComponent<HingeJoint>())
            .Set("head", head.GetComponent<HeadPoser>()).Set("body", Child(player, "Body").transform);
    }

    // A prefab asset; with a PersistentObject its asset guid is its name.
    protected static GameObject Prefab(string guid, params Type[] components)
    {
        var go = Engine.Asset(guid);
        foreach (var type in components) go.AddComponent(type);
        go.GetComponent<PersistentObject>()?.Set("assetGuid", guid);
        return go;
    }

    // A pooled prefab, with one instance placed in the world prefab.
    protected GameObject Place(GameObject prefab, Vector3 position, int poolSize = 2)
    {
        Pools.Add(new ObjectPoolConfiguration(prefab.GetComponent<PersistentObject>(), poolSize));
        var placed = UnityEngine.Object.Instantiate(prefab, WorldPrefab.transform);
        placed.name = prefab.name;
        placed.transform.position = position;
        return placed;
    }

    // The title scene starts the slot; scene 1 loads the world prefab through the Preloader.
    protected Transform Play(int slot = 0)
    {
        if (!WorldPrefab.transform.Find("Player")) UnityEngine.Object.Instantiate(PlayerPrefab, WorldPrefab.transform).name = "Player";
        var atlas = ScriptableObject.CreateInstance<ObjectPoolAtlas>().Set("configurations", Pools.ToArray());
        Engine.Scenes[0] = () => new GameObject("Save Manager", typeof(SaveManager));
        Engine.Scenes[1] = () => new GameObject("Persistent Scene").AddComponent<PersistentScene>()
            .Set("worldPrefab", WorldPrefab).Set("poolAtlas", atlas)
            .Set("playerPrefab", PlayerPrefab.GetComponent<PersistentPlayer>())
            .Set("saveAndReloadAction", SaveAndReload);
        if (!SaveManager.Instance) Engine.Build(Engine.Scenes[0]);
        SaveManager.Instance.ActivateSave(slot);
        for (var i = 0; i < 10 && !(PersistentScene.Instance && PersistentScene.Instance.World); i++) Engine.Step();
        Engine.Step();
        return PersistentScene.Instance.World;
    }

    // Presses save and reload: the world is saved and the title scene comes back.
    protected void SaveAndReturn()
    {
        SaveAndReload.SetValue(1f);
        SaveAndReload.SetValue(0f);
        Engine.Step();
    }

    // A collision as the receiver sees it, sent as the engine sends OnCollisionEnter.
    protected static void Collide(Component receiver, Collider thisCollider, Collider other, Vector3 relativeVelocity, Vector3 impulse = default) =>
        receiver.SendMessage("OnCollisionEnter", new Collision(other, relativeVelocity, impulse,
            new ContactPoint(other.transform.position, thisCollider, other)));
}
