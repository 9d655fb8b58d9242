/*
 * Tests the player's calorie drain, starvation damage, eating and the health and hunger rows of
 * the status bar. Player adds a Metabolism, a movement rig, a mouth trigger and ground to the
 * shared prefabs, then starts play and returns the live Metabolism. The tests then drive the move
 * and jump actions and step frames, and the assertions imply a frame cost of 0.02 times the
 * consumption rate.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.XR.Interaction.Toolkit;
using Xunit;
using Object = UnityEngine.Object;

// Jobs 19 and 20: the player's metabolism and its status bar.
public class SurvivalTests : SceneTest
{
    private readonly InputAction move = new InputAction("Move"), jump = new InputAction("Jump");

    // The player with Movement (rig, head, body, hinge, inputs), a mouth socket and ground below.
    private Metabolism Player(float idle)
    {
        // Ten calories at most, and each missing calorie is expected to cost ten health.
        PlayerPrefab.AddComponent<Metabolism>().Set("maxCalories", 10).Set("idleConsumption", idle)
            .Set("walkingConsumption", 5).Set("jumpConsumption", 10).Set("damageMultiplier", 10);
        Rig(PlayerPrefab, move, jump: jump);
        PlayerPrefab.GetComponent<Rigidbody>().useGravity = false;
        Child(PlayerPrefab, "Mouth", typeof(SphereCollider), typeof(MetabolismSocket)).GetComponent<Collider>().isTrigger = true;
        Child(WorldPrefab, "Ground", typeof(BoxCollider));
        Play();
        // Play instantiates the player into the world, so the live Metabolism is found in the
        // scene and not read from the prefab.
        return Object.FindObjectOfType<Metabolism>();
    }

    [Fact]
    public void CaloriesDrainByStateAndJumpStarvingHurtsAndFoodRefills()
    {
        var metabolism = Player(idle: 1);
        var health = metabolism.GetComponent<Health>();
        var calories = metabolism.CurrentCalories;

        move.SetValue(new Vector2(0, 1));
        Engine.Step(10);
        move.SetValue(new Vector2());
        Engine.Step(10);
        // Walking costs 10 × 0.02 × 5 = 1.0 and idling costs 10 × 0.02 × 1 = 0.2, which takes the
        // calories from 10 to 8.8.
        Assert.Equal(calories - 10 * 0.02f * (5 + 1), metabolism.CurrentCalories, 4); // 10 frames walking, 10 idle

        calories = metabolism.CurrentCalories;
        jump.SetValue(1f); // costs 10: what is missing hurts tenfold
        Assert.Equal(0f, metabolism.CurrentCalories);
        // From 8.8 calories a jump costing 10 leaves 1.2 unpaid, so health drops by 12 to 88.
        Assert.Equal(100 - (10 - calories) * 10, health.CurrentHealth, 3);

        var hurt = health.CurrentHealth;
        Food food = null;
        Engine.Build(() => food = new GameObject("Apple", typeof(SphereCollider), typeof(Food)).GetComponent<Food>()
            .Set("calories", 4).Set("healing", 5));
        Engine.Step();
        Assert.False(food.gameObject.activeSelf);
        // Calories were 0, the apple adds 4, and one idle frame then takes 0.02.
        Assert.Equal(4 - 0.02f, metabolism.CurrentCalories, 4); // eaten, then one idle frame
        Assert.Equal(hurt + 5, health.CurrentHealth, 4);
    }

    [Fact]
    public void StatusBarLightsHealthAndCaloriesAsItsRows()
    {
        var bar = Child(PlayerPrefab, "Bar", typeof(MeshRenderer), typeof(StatusBar)).GetComponent<StatusBar>()
            .Set("horizontalResolution", 8).Set("healthColor", Color.red).Set("hungerColor", Color.green)
            .Set("backgroundColor", Color.black);
        bar.Set("renderer", bar.GetComponent<MeshRenderer>());
        var metabolism = Player(idle: 0);
        // With idle consumption at 0, calories stay at zero through the step.
        metabolism.RemoveCalories(metabolism.MaxCalories);
        metabolism.GetComponent<Health>().Damage(50);
        Engine.Step();

        var texture = (Texture2D)Object.FindObjectOfType<StatusBar>().GetComponent<MeshRenderer>().material.GetTexture("_MainTex");
        // Counts the pixels across the 8-wide row that equal the given colour exactly.
        int Lit(int row, Color color) => Enumerable.Range(0, 8).Count(x => texture.GetPixel(x, row).Equals(color));
        // Half of the health lights 4 of the 8 pixels in row 0, and with no calories row 1 is all
        // background.
        Assert.Equal(4, Lit(0, Color.red));
        Assert.Equal(8, Lit(1, Color.black));
    }
}
