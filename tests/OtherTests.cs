/*
 * Scene tests for the book, player locomotion, tracked posers and the velocity controller, finger
 * posing, the console and frame-rate printers with the pauser, and small utilities. The six input
 * actions are fields, so each test gets its own and drives the rig with SetValue before stepping
 * the engine. Player builds a grounded rig with the tracked head at a known pose, and the movement
 * and poser tests derive their expected numbers from that pose.
 */
using System.Collections.Generic;
using System.Linq;
using Debugging;
using Interaction;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.XR.Interaction.Toolkit;
using Utility;
using Xunit;

// Jobs 26 to 31: book, locomotion, tracking, fingers, debug printers and utilities.
public class OtherTests : SceneTest
{
    private readonly InputAction move = new InputAction("Move"), sprint = new InputAction("Sprint"), turn = new InputAction("Turn"),
        jump = new InputAction("Jump"), headPosition = new InputAction("Head Position"), headRotation = new InputAction("Head Rotation");

    /// <summary>
    /// A null action becomes a new unbound InputAction, so every property has one.
    /// </summary>
    private static InputActionProperty Property(InputAction action = null) => new InputActionProperty(action ?? new InputAction());

    // The player on the ground: rig, locomotion, jump, hinge, tracked head and body.
    private Movement Player()
    {
        Movement movement = null;
        Engine.Build(() =>
        {
            // A 20 × 1 × 20 ground on layer 3 with its top face at y 0.
            var ground = new GameObject("Ground", typeof(BoxCollider)) { layer = 3 };
            ground.transform.position = new Vector3(0, -0.5f, 0);
            ground.GetComponent<BoxCollider>().size = new Vector3(20, 1, 20);
            var player = new GameObject("Player", typeof(Movement));
            player.GetComponent<Rigidbody>().useGravity = false;
            movement = Rig(player, move, sprint, turn, jump);
            movement.transform.Find("Head").GetComponent<HeadPoser>().Set("m_PositionInput", Property(headPosition)).Set("m_RotationInput", Property(headRotation));
        });
        // Head tracked at (0.2, 1.6, 0), level; the capsule numbers below come from this pose.
        headPosition.SetValue(new Vector3(0.2f, 1.6f, 0));
        headRotation.SetValue(Quaternion.identity);
        return movement;
    }

    private static bool Shown(Book book, string part) => book.transform.Find(part).gameObject.activeSelf;

    /// <summary>
    /// Selects the book's Left or Right interactable with the hand, which turns a pair of pages.
    /// </summary>
    private static void Turn(HandInteractor hand, Book book, string side) =>
        hand.interactionManager.SelectEnter(hand, book.transform.Find(side).GetComponent<XRSimpleInteractable>());

    [Fact]
    public void BookOpensTurnsPagePairsRefusesRightHandAndIsSaved()
    {
        var prefab = Prefab("book", typeof(SphereCollider), typeof(MeshRenderer), typeof(Book));
        prefab.GetComponent<Rigidbody>().useGravity = false;
        // Only page 0 of each side starts active; there are three left pages and two right pages.
        GameObject[] Pages(string side, int count) =>
            Enumerable.Range(0, count).Select(i => { var page = Child(prefab, side + i); page.SetActive(i == 0); return page; }).ToArray();
        prefab.GetComponent<Book>().Set("leftPages", Pages("L", 3)).Set("rightPages", Pages("R", 2))
            .Set("closedModel", Child(prefab, "Closed")).Set("openModel", Child(prefab, "Open"))
            .Set("leftInteractable", Child(prefab, "Left", typeof(XRSimpleInteractable)).GetComponent<XRSimpleInteractable>())
            .Set("rightInteractable", Child(prefab, "Right", typeof(XRSimpleInteractable)).GetComponent<XRSimpleInteractable>());
        Place(prefab, new Vector3(0, 1, 1));
        var book = Play().GetComponentInChildren<Book>();
        HandInteractor hand = null;
        Engine.Build(() => hand = Hand(right: true));
        hand.transform.position = book.transform.position;

        // Each activation toggles between the open and closed models: open, closed, then open
        // again.
        book.GrabInteractable.activated.Invoke(new ActivateEventArgs());
        Assert.True(Shown(book, "Open") && !Shown(book, "Closed"));
        book.GrabInteractable.activated.Invoke(new ActivateEventArgs());
        Assert.True(Shown(book, "Closed") && !Shown(book, "Open"));
        book.GrabInteractable.activated.Invoke(new ActivateEventArgs());

        // A right hand trying to select the book is refused.
        hand.isSelectActive = true;
        Engine.Step();
        Assert.False(book.GrabInteractable.isSelected);

        // Turning right shows pair 1 on both sides, and turning left returns to pair 0.
        Turn(hand, book, "Right");
        Assert.True(Shown(book, "L1") && Shown(book, "R1") && !Shown(book, "L0") && !Shown(book, "R0"));
        Turn(hand, book, "Left");
        Assert.True(Shown(book, "L0") && Shown(book, "R0") && !Shown(book, "L1"));
        Turn(hand, book, "Right");
        SaveAndReturn();

        // After reload the book is still open at pair 1; a left hand turns right, and with no R2
        // left page 2 shows while both pair-1 pages hide.
        book = Play().GetComponentInChildren<Book>();
        Engine.Build(() => hand = Hand());
        Assert.True(Shown(book, "Open") && !Shown(book, "Closed"));
        Assert.True(Shown(book, "L1") && Shown(book, "R1") && !Shown(book, "L0") && !Shown(book, "R0"));
        Turn(hand, book, "Right");
        Assert.True(Shown(book, "L2") && !Shown(book, "L1") && !Shown(book, "R1"));
    }

    [Fact]
    public void PlayerWalksSprintsTurnsAndJumpsWithBodyUnderHead()
    {
        var movement = Player();
        // The head yaws 90°, so forward input maps to world +x.
        headRotation.SetValue(Quaternion.Euler(0, 90, 0));
        Engine.Step();

        move.SetValue(new Vector2(0, 1));
        Engine.Step();
        // Walking gives speed 1, sprinting 1.5, and turn input -1 sets the hinge motor target to
        // -45.
        Assert.True(movement.Rigidbody.velocity == new Vector3(1, 0, 0));
        Assert.Equal(MovementState.Walking, movement.State);
        sprint.SetValue(1f);
        turn.SetValue(new Vector2(-1, 0));
        Engine.Step();
        Assert.True(movement.Rigidbody.velocity == new Vector3(1.5f, 0, 0));
        Assert.Equal(MovementState.Sprinting, movement.State);
        Assert.Equal(-45f, movement.GetComponent<HingeJoint>().motor.targetVelocity);

        var head = movement.transform.Find("Head");
        var body = movement.transform.Find("Body");
        // The body follows the head pose, and the capsule is 1.75 tall with its centre at the
        // head's x 0.2 and y 0.875, half the height.
        Assert.True(body.position == head.position && body.rotation == head.rotation);
        var collider = movement.GetComponent<CapsuleCollider>();
        Assert.Equal(1.75f, collider.height, 4);
        Assert.True(collider.center == new Vector3(0.2f, 0.875f, 0));

        jump.SetValue(1f);
        // Jumping sets upward speed to √(2 · 9.81 · 2), the launch speed that reaches 2 m under a
        // gravity of 9.81.
        Assert.Equal(Mathf.Sqrt(2 * 2 * 9.81f), movement.Rigidbody.velocity.y, 4);
        Engine.Step(5);
        var rising = movement.Rigidbody.velocity;
        // Releasing and pressing again in mid-air leaves the velocity unchanged.
        jump.SetValue(0f);
        jump.SetValue(1f);
        Assert.True(movement.Rigidbody.velocity == rising);
    }

    [Fact]
    public void PosersAndControllerFollowTrackedPoses()
    {
        var movement = Player();
        InputAction handPosition = new InputAction("Hand Position"), handRotation = new InputAction("Hand Rotation"),
            controllerPosition = new InputAction("Controller Position"), controllerRotation = new InputAction("Controller Rotation");
        HandInteractor hand = null;
        Engine.Build(() =>
        {
            // The hand follows its own pose actions; snapping uses a squared threshold of 0.25,
            // that is 0.5 units.
            hand = Hand(false, handPosition, handRotation);
            hand.GetComponent<Rigidbody>().useGravity = false;
            hand.GetComponent<HandPoser>().Set("snapPosition", true).Set("snapPositionThresholdSquared", 0.25f);
            hand.GetComponent<ConfigurableJoint>().connectedBody = movement.Rigidbody;
        });
        var device = new TrackedDevice();
        device.trackingState.value = 3;
        handPosition.activeControl = handRotation.activeControl = device;
        handPosition.SetValue(new Vector3(0, 1, 1));
        handRotation.SetValue(Quaternion.Euler(0, 30, 0));
        headPosition.SetValue(new Vector3(0.1f, 1.7f, 0.2f));
        headRotation.SetValue(Quaternion.Euler(10, 20, 0));
        var controller = Child(movement.gameObject, "Controller", typeof(VelocityController)).GetComponent<VelocityController>();
        controller.positionAction = Property(controllerPosition);
        controller.rotationAction = Property(controllerRotation);
        controller.Rigidbody.useGravity = false;
        controllerPosition.SetValue(new Vector3(0.3f, 1, 0.5f));
        controllerRotation.SetValue(Quaternion.identity);

        // After two steps the hand's joint anchors at its tracked position, targets the inverse of
        // its 30° yaw, and the hand has snapped there.
        Engine.Step(2);
        Assert.True(hand.Poser.Joint.connectedAnchor == new Vector3(0, 1, 1));
        Assert.True(hand.Poser.Joint.targetRotation == Quaternion.Euler(0, -30, 0));
        Assert.True(hand.transform.position == new Vector3(0, 1, 1));
        var head = movement.GetComponentInChildren<HeadPoser>();
        // The head poser copies its tracked pose into local space, and the controller sits at its
        // tracked position.
        Assert.True(head.transform.localPosition == new Vector3(0.1f, 1.7f, 0.2f));
        Assert.True(head.transform.localRotation == Quaternion.Euler(10, 20, 0));
        Assert.True(controller.transform.position == new Vector3(0.3f, 1, 0.5f));

        controllerPosition.SetValue(new Vector3(0.3f, 1, 0.7f));
        Engine.Step();
        // A 0.2 move in z over one step gives velocity 10, so each step is 0.02 s.
        Assert.True(controller.Rigidbody.velocity == new Vector3(0, 0, 10));
        // With a lock position and rotation set, the controller stops and holds that pose.
        controller.LockPosition = new Vector3(0, 2, 0);
        controller.LockRotation = Quaternion.Euler(0, 90, 0);
        Engine.Step();
        Assert.True(controller.Rigidbody.velocity == Vector3.zero && controller.transform.position == new Vector3(0, 2, 0));
        Assert.True(controller.transform.rotation == Quaternion.Euler(0, 90, 0));
    }

    [Fact]
    public void FingersTakeTheirConfigurationBendByInputAndNarrowWhileGrabbing()
    {
        var bend = new InputAction("Bend");
        HandInteractor hand = null;
        ConfigurableJoint[] index = null, thumb = null;
        var configuration = ScriptableObject.CreateInstance<FingerConfiguration>()
            .Set("highLimit", 80).Set("startMass", 2).Set("massFactor", 0.5f).Set("useGravity", false);
        Engine.Build(() =>
        {
            hand = Hand();
            var model = Child(hand.gameObject, "Model");
            ConfigurableJoint[] Chain(string name)
            {
                var root = Child(model, name, typeof(ConfigurableJoint));
                Child(Child(root, "Middle", typeof(ConfigurableJoint)), "Tip", typeof(ConfigurableJoint), typeof(JointCollisionLimiter));
                return root.GetComponentsInChildren<ConfigurableJoint>();
            }
            index = Chain("Index");
            thumb = Chain("Thumb");
            // Only the index finger bends from the bend action; the thumb has its own chain and
            // half action.
            var finger = new FingerPoser.Finger().Set("bendAction", InputActionReference.Create(bend))
                .Set("root", index[0]).Set("middle", index[1]).Set("tip", index[2]);
            hand.gameObject.AddComponent<FingerPoser>().Set("fingers", new[] { finger })
                .Set("thumbHalfAction", InputActionReference.Create(new InputAction())).Set("thumbRoot", thumb[0])
                .Set("thumbMiddle", thumb[1]).Set("thumbTip", thumb[2]);
            // Applying the configuration writes the limit, masses and gravity to the joints under
            // the target hand.
            configuration.Set("targets", new[] { hand.gameObject }).ApplyToTargets();
        });
        // Each link down a chain weighs massFactor times the one above it.
        foreach (var chain in new[] { index, thumb })
            for (var i = 0; i < 3; i++)
                Assert.Equal((80f, 2f * Mathf.Pow(0.5f, i), false),
                    (chain[i].highAngularXLimit.limit, chain[i].GetComponent<Rigidbody>().mass, chain[i].GetComponent<Rigidbody>().useGravity));

        bend.SetValue(0.5f);
        Engine.Step();
        // Half bend gives each index joint a 37.5° X target while the thumb stays at rest.
        Assert.True(index.All(joint => joint.targetRotation == Quaternion.Euler(37.5f, 0, 0)));
        Assert.True(thumb[0].targetRotation == Quaternion.identity);

        var item = new GameObject("Item", typeof(XRSimpleInteractable)).GetComponent<XRSimpleInteractable>();
        hand.isSelectActive = true;
        // While selecting, the index limits halve from 80 to 40 and the joints move to the Player
        // layer; after one step the thumb's root and middle share a 22.5° target.
        hand.interactionManager.SelectEnter(hand, item);
        Assert.True(index.All(joint => joint.highAngularXLimit.limit == 40f && joint.gameObject.layer == LayerMask.NameToLayer("Player")));
        Engine.Step();
        Assert.True(thumb[0].targetRotation == Quaternion.Euler(22.5f, 0, 0) && thumb[1].targetRotation == thumb[0].targetRotation);

        hand.isSelectActive = false;
        Engine.Step(2);
        // Two steps after release, limits, layers and thumb return to where they started.
        Assert.True(index.All(joint => joint.highAngularXLimit.limit == 80f && joint.gameObject.layer == 0));
        Assert.True(thumb[0].targetRotation == Quaternion.identity);
    }

    [Fact]
    public void ConsoleShowsLogsForTheirTimeFrameRateIsColouredAndPauserBreaks()
    {
        var pause = new InputAction("Pause");
        Text console = null, frameRate = null;
        var progress = new GameObject("Progress", typeof(RectTransform)).transform;
        Engine.Build(() =>
        {
            console = new GameObject("Console", typeof(ConsolePrinter)).GetComponent<Text>();
            // Messages last 0.1 s, and the progress panel's X scale shows the time left.
            console.GetComponent<ConsolePrinter>().Set("messageDuration", 0.1f).Set("progressPanel", progress);
            frameRate = new GameObject("Frame Rate", typeof(FrameRatePrinter)).GetComponent<Text>();
            new GameObject("Pauser", typeof(Pauser)).GetComponent<Pauser>().Set("pauseActionProperty", Property(pause));
        });

        Debug.Log("first");
        Engine.Step(3);
        Debug.Log("second");
        Engine.Step(3);
        // Three steps after second was logged, only second shows with 0.4 of its time left; three
        // more steps clear it.
        Assert.Equal("second", console.text);
        Assert.Equal(0.4f, progress.localScale.x, 4);
        Engine.Step(3);
        Assert.Equal("", console.text);
        // Re-enabling the console leaves it able to show a new log at once.
        console.gameObject.SetActive(false);
        console.gameObject.SetActive(true);
        Debug.Log("third");
        Assert.Equal("third", console.text);

        // Frame times of 12.5, 15.625 and 20 ms read as 80, 64 and 50 fps, coloured white, yellow
        // and red.
        foreach (var (frame, shown, colour) in new[] { (0.0125f, "80", Color.white), (1 / 64f, "64", Color.yellow), (0.02f, "50", Color.red) })
        {
            Engine.Step(1, frame);
            Assert.Equal((shown, colour), (frameRate.text, frameRate.color));
        }

        pause.SetValue(1f);
        // Pressing pause pauses the engine without needing a step.
        Assert.True(Engine.Paused);
    }

    [Fact]
    public void UtilitiesPlayRandomClipsEvaluateCurvesKeepObjectsAndBreakJoints()
    {
        var clips = new[] { new AudioClip(), new AudioClip() };
        GameObject audio = null, kept = null;
        Rigidbody body = null;
        BreakableJoint breakable = null;
        Engine.Build(() =>
        {
            audio = new GameObject("Audio", typeof(AudioSourceRandomizer));
            audio.GetComponent<AudioSourceRandomizer>().Set("clips", clips);
            body = new GameObject("Body", typeof(Rigidbody), typeof(CenterOfMassOverride)).GetComponent<Rigidbody>();
            body.GetComponent<CenterOfMassOverride>().Set("centerOfMass", new Vector3(0, 0.5f, 0));
            kept = new GameObject("Kept", typeof(DontDestroyOnLoad));
            breakable = new GameObject("Breakable", typeof(Rigidbody), typeof(BreakableJoint)).GetComponent<BreakableJoint>();
        });
        // A fixed seed makes the ten random picks repeatable; both clips get played.
        UnityEngine.Random.InitState(1);
        var played = new HashSet<AudioClip>();
        for (var i = 0; i < 10; i++)
        {
            audio.SendMessage("PlayRandom");
            played.Add(audio.GetComponent<AudioSource>().clip);
        }
        Assert.True(audio.GetComponent<AudioSource>().isPlaying);
        Assert.Equal(2, played.Count);

        // A quadratic curve from the origin to (4,0,0) with control (2,2,0), sampled at quarter
        // steps: at t 0.25, 0.375 · (2,2) + 0.0625 · (4,0) = (1, 0.75); at t 0.5 it is (2,1) and
        // the slope is (2,2) + (2,−2) = (4,0).
        var curve = new Bezier(Vector3.zero, new Vector3(4, 0, 0), new Vector3(2, 2, 0), 4);
        Assert.True(curve.Points[1] == new Vector3(1, 0.75f, 0) && curve.Points[2] == new Vector3(2, 1, 0));
        Assert.True(curve.Derivative(0.5f) == new Vector3(4, 0, 0));

        Assert.True(body.centerOfMass == new Vector3(0, 0.5f, 0));

        // ConnectBody adds a FixedJoint to body with a break force of 100.
        breakable.ConnectBody(body);
        var joint = breakable.GetComponent<FixedJoint>();
        Assert.Equal((body, 100f), (joint.connectedBody, joint.breakForce));
        // Sending OnJointBreak with 150 removes both the joint and the BreakableJoint after one
        // step.
        breakable.SendMessage("OnJointBreak", 150f);
        Engine.Step();
        Assert.True(joint == null && breakable == null);

        // Scene 1 builds a plain object; the DontDestroyOnLoad object has to survive loading it.
        Engine.Scenes[1] = () => new GameObject("Next Scene");
        SceneManager.LoadScene(1);
        Engine.Step();
        Assert.True(kept != null);
    }
}
