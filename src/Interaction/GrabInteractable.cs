/*
 * Makes a grabbable, persistable object that follows its interactor through a ConfigurableJoint
 * while selected. The attach point depends on the interactor type, an inventory socket also
 * shrinks the object and turns off its solid colliders, and any SubJoints are moved onto the hand;
 * release undoes all of this. Hover and select can be switched off, vetoed by a GrabBehaviour or
 * limited to one locked interactor, and these flags, collision, physics, visibility, the lock and
 * velocity round-trip through a BsonDocument. Outside its PlaySpace the object is deactivated or
 * teleported back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LiteDB;
using Persistence;
using static Persistence.WorldState;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.XR.Interaction.Toolkit;

namespace Interaction
{
    [RequireComponent(typeof(PersistentObject))]
    public class GrabInteractable : AttachInteractable, IPersistableComponent
    {

        public PersistentObject PersistentObject { get; private set; }



        /// <summary>
        /// Optional; when present its IsHoverableBy and IsSelectableBy results can veto
        /// interaction.
        /// </summary>
        public GrabBehaviour Behaviour { get; private set; }


        public string AssetGuid => (PersistentObject ? PersistentObject : GetComponent<PersistentObject>()).AssetGuid;

        public ObjectId Id => PersistentObject.Id;

        public bool IsHoverable { get; set; }

        public bool IsSelectable { get; set; }

        [SerializeField, Tooltip("Will use Rigidbody center of mass if none set.")]
        private Transform inventoryAttachTransform;

        [SerializeField, Tooltip("Will use Rigidbody center of mass if none set.")]
        private Transform socketAttachTransform;

        

        /// <summary>
        /// Uniform local scale used while held by an InventorySocket, replacing rather than
        /// multiplying the default scale: a default of (2,2,2) with inventoryScale 0.5 becomes
        /// (0.5,0.5,0.5).
        /// </summary>
        [SerializeField] private float inventoryScale = 1f;

        


        /// <summary>
        /// Seconds to wait before acting on an out-of-bounds position; OnValidate clamps it to zero
        /// or more, and zero acts within the same call.
        /// </summary>
        [SerializeField] private float respawnDelay;

        [SerializeField] private RespawnBehaviour respawnBehaviour;
        [SerializeField, Tooltip("If leaving Play Space: Will respawn at respawnTransform, or initial pose if none set.")]
        private Transform respawnTransform;

        


        [SerializeField] private UnityEvent<float> onHit;
        [SerializeField] private UnityEvent         onRespawn;


        /// <summary>
        /// Joints on other bodies that move with this object; Connect points them at the hand, and
        /// Disconnect points them back at this Rigidbody.
        /// </summary>
        public List<Joint> SubJoints { get; set; } = new List<Joint>();


        private Renderer renderer;
        private PlaySpace playSpace;

        private ConfigurableJoint joint;
        /// <summary>
        /// Solid colliders: non-trigger children that are not interaction colliders, toggled by
        /// SetCollision and made to ignore the holding hand's physics collider.
        /// </summary>
        private IEnumerable<Collider> physicColliders;

        private bool collisionEnabled;
        private bool physicsEnabled;
        private bool isVisible;

        private XRBaseInteractor lockedInteractor;

        /// <summary>
        /// Captured in Awake and put back on every Disconnect.
        /// </summary>
        private Vector3 defaultCenterOfMass;
        private Vector3 defaultScale;
        private Pose initialPose;
        


        private void OnValidate()
        {
            if (respawnDelay < 0) respawnDelay = 0;
        }

        protected override void Awake()
        {
            // base.Awake must run first: it assigns Rigidbody and may swap colliders to the
            // VariableAttach set, and the lookups below read both.
            base.Awake();

            Transform thisTransform = transform;

            PersistentObject = GetComponent<PersistentObject>();

            Behaviour = GetComponent<GrabBehaviour>();

            renderer = GetComponentInChildren<Renderer>();

            playSpace = GetComponentInParent<PlaySpace>();
            
            IsHoverable    = true;
            IsSelectable   = true;
            collisionEnabled = true;
            physicsEnabled   = true;
            isVisible      = true;

            defaultCenterOfMass = Rigidbody.centerOfMass;
            defaultScale = thisTransform.localScale;
            initialPose = new Pose(thisTransform.position, thisTransform.rotation);

            // A missing attach point becomes a new child at the Rigidbody's center of mass with
            // identity rotation.
            if (!inventoryAttachTransform) inventoryAttachTransform = SetupAttachTransform("Inventory Attach");
            if (!socketAttachTransform) socketAttachTransform       = SetupAttachTransform("Socket Attach");

            // Deferred LINQ query: the child array is fixed here, but the filter against colliders
            // runs again each time it is enumerated.
            physicColliders = GetComponentsInChildren<Collider>().Where(c => !c.isTrigger && !colliders.Contains(c));
        }

        private void Update()
        {
            if (playSpace && playSpace.IsOutOfBounds(transform.position)) StartCoroutine(HandleOutOfBoundsAfterDelay());
        }

        /// <summary>
        /// Hover requires all four: the local switch, no lock or this interactor being the locked
        /// one, the behaviour's consent when a behaviour exists, and the base checks.
        /// </summary>
        public override bool IsHoverableBy(XRBaseInteractor interactor) => 
            IsHoverable &&
            (lockedInteractor == null || lockedInteractor == interactor) &&
            (!Behaviour || Behaviour.IsHoverableBy(interactor)) &&
            base.IsHoverableBy(interactor);

        public override bool IsSelectableBy(XRBaseInteractor interactor) => 
            IsSelectable &&
            (lockedInteractor == null || lockedInteractor == interactor) &&
            (!Behaviour || Behaviour.IsSelectableBy(interactor)) &&
            base.IsSelectableBy(interactor);




        protected override void OnSelectEntering(SelectEnterEventArgs args)
        {
            base.OnSelectEntering(args);

            // Connecting in the entering phase means the joint exists before select-entered
            // listeners run.
            Connect(args.interactor);

            if (args.interactor is HandInteractor interactor)
            {
                // Hands stop colliding with the solid colliders while they hold the object;
                // release reverses this.
                IgnoreCollision(interactor, true);
            }
        }
        
        protected override void OnSelectExited(SelectExitEventArgs args)
        {
            base.OnSelectExited(args);

            Disconnect();

            if (args.interactor is HandInteractor interactor)
            {
                IgnoreCollision(interactor, false);
            }
        }


        public void SetCollision(bool enabled)
        {
            foreach (Collider col in physicColliders) col.enabled = enabled;

            collisionEnabled = enabled;
        }

        public void SetPhysics(bool enabled)
        {
            Rigidbody.useGravity  = enabled;
            Rigidbody.isKinematic = !enabled;

            physicsEnabled = enabled;
        }

        public void SetVisible(bool visible)
        {
            renderer.enabled = visible;

            isVisible = visible;
        }


        /// <summary>
        /// Locks to the current selector. It must carry a PersistentObject because
        /// ToPersistableData stores that object's Id; without a selector or PersistentObject it
        /// logs an error and leaves the lock unchanged.
        /// </summary>
        public void LockInteractor()
        {
            if (!selectingInteractor || !selectingInteractor.GetComponent<PersistentObject>())
            {
                Debug.LogError("Cannot lock interactor without PersistantObject.");
                return;
            }

            lockedInteractor = selectingInteractor;
        }

        public void ReleaseInteractorLock()
        {
            lockedInteractor = null;
        }

        private void OnCollisionEnter(Collision other)
        {
            // Passes impulse divided by frame time as a force estimate: an impulse of 0.5 with
            // deltaTime 0.02 reports 25.
            onHit?.Invoke(other.impulse.magnitude / Time.deltaTime);
        }


        private void IgnoreCollision(HandInteractor interactor, bool ignore)
        {
            foreach (Collider col in physicColliders) Physics.IgnoreCollision(interactor.PhysicsCollider, col, ignore);
        }

        private Transform SetupAttachTransform(string name)
        {
            Transform attach = new GameObject(name).transform;

            attach.parent        = transform;
            attach.localPosition = Rigidbody.centerOfMass;
            attach.localRotation = Quaternion.identity;

            return attach;
        }



        private void Connect(XRBaseInteractor interactor)
        {
            // Any existing joint is dropped through Disconnect first, which also resets scale,
            // collision and center of mass.
            if (joint) Disconnect();


            Rigidbody handRb = interactor.GetComponent<Rigidbody>();

            Transform thisTransform = transform;
            Quaternion initialRotation = thisTransform.rotation;

            Transform attachTransform;
            switch (interactor)
            {
                case InventorySocket _:
                    attachTransform = inventoryAttachTransform;
                    thisTransform.localScale = Vector3.one * inventoryScale;

                    SetCollision(false);

                    break;
                case PersistentSocket _:
                    attachTransform = socketAttachTransform;
                    break;
                default:
                    attachTransform = AttachTransform ? AttachTransform : interactor.attachTransform;
                    break;
            }


            // The anchor is taken in local space before the temporary rotation below, so that
            // rotation does not change it.
            Vector3 anchor = thisTransform.InverseTransformPoint(attachTransform.position);
            Transform handAttach = interactor.attachTransform;



            // More solver iterations and zeroed velocities while held; Disconnect puts the
            // iterations back to the physics default.
            Rigidbody.solverIterations = 20;
            Rigidbody.velocity         = Vector3.zero;
            Rigidbody.angularVelocity  = Vector3.zero;



            joint = gameObject.AddComponent<ConfigurableJoint>();

            // Adding Rotation of attachTransform to initial rotation to achieve desired net rotation  
            Quaternion relativeRotation = attachTransform.rotation * Quaternion.Inverse(initialRotation);

            // The body is turned only while the joint is connected to the hand and then put back
            // below, so the joint is set up in the attach-aligned pose rather than the current
            // one.
            thisTransform.rotation = handAttach.rotation * Quaternion.Inverse(relativeRotation);


            joint.connectedBody = handRb;
            joint.anchor = anchor;

            joint.autoConfigureConnectedAnchor = false;
            // The connected anchor is the hand attach position in the interactor's local space.
            joint.connectedAnchor = interactor.transform.InverseTransformPoint(handAttach.position);

            // Mass ratio of hand over object: a 1 kg hand and a 4 kg object give 0.25.
            joint.massScale = handRb.mass / Rigidbody.mass;

            foreach (Joint subJoint in SubJoints)
            {
                subJoint.connectedBody = handRb;
                subJoint.massScale     = handRb.mass / subJoint.GetComponent<Rigidbody>().mass;
                // Sub joints share the hand body, offset by the main joint's connected anchor
                // minus the local anchor.
                subJoint.connectedAnchor = joint.connectedAnchor - anchor;
            }

            thisTransform.rotation = initialRotation;

            ConnectConfiguration.ApplyDefault(joint);
        }

        private void Disconnect()
        {
            // Reset
            transform.localScale = defaultScale;

            SetCollision(true);

            Rigidbody.centerOfMass      = defaultCenterOfMass;
            Rigidbody.solverIterations  = Physics.defaultSolverIterations;


            // Destroy Constraints
            if (joint)
            {
                Destroy(joint);
                joint = null;
            }
            
            foreach (Joint subJoint in SubJoints)
            {
                // Sub joints revert to this body with a zero connected anchor and a mass ratio
                // taken against it.
                subJoint.connectedBody   = Rigidbody;
                subJoint.massScale       = Rigidbody.mass / subJoint.GetComponent<Rigidbody>().mass;
                subJoint.connectedAnchor = Vector3.zero;
            }
        }

        private IEnumerator HandleOutOfBoundsAfterDelay()
        {
            Transform thisTransform = transform;

            // A zero delay skips waiting; otherwise the bounds are checked again after the wait,
            // and nothing happens if the object came back or the PlaySpace is gone.
            if (!Mathf.Approximately(respawnDelay, 0))
            {
                yield return new WaitForSeconds(respawnDelay);

                if (!playSpace || !playSpace.IsOutOfBounds(thisTransform.position)) yield break;
            }


            switch (respawnBehaviour)
            {
                case RespawnBehaviour.SetInactive:
                    gameObject.SetActive(false);
                    break;

                case RespawnBehaviour.Teleport:
                    // Teleports to respawnTransform, or to the pose captured in Awake when none is
                    // set.
                    if (respawnTransform) thisTransform.SetPositionAndRotation(respawnTransform.position, respawnTransform.rotation);
                    else thisTransform.SetPositionAndRotation(initialPose.position, initialPose.rotation);
                    
                    Rigidbody.velocity = Vector3.zero;
                    Rigidbody.angularVelocity = Vector3.zero;
                    
                    onRespawn?.Invoke();

                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }






        /// <summary>
        /// Only resets the stored flags; it does not call SetCollision, SetPhysics or SetVisible.
        /// </summary>
        public void InitWithoutPersistableData()
        {
            IsHoverable      = true;
            IsSelectable     = true;
            collisionEnabled = true;
            physicsEnabled   = true;
            isVisible        = true;
        }

        public void ToPersistableData(ref BsonDocument data)
        {
            BsonMapper mapper = BsonMapper.Global;

            data["IsHoverable"]        = IsHoverable;
            data["IsSelectable"]       = IsSelectable;
            data["collisionEnabled"]   = collisionEnabled;
            data["physicsEnabled"]     = physicsEnabled;
            data["isVisible"]          = isVisible;
            // The lock is saved as the interactor's PersistentObject Id, and the key is left out
            // when unlocked.
            if (lockedInteractor)  data["lockedInteractor"] = lockedInteractor.GetComponent<PersistentObject>().Id;
            data["velocity"] = mapper.Serialize((Position) Rigidbody.velocity);
        }

        public void InitFromPersistableData(in BsonDocument data)
        {
            BsonMapper mapper = BsonMapper.Global;

            IsHoverable    = data["IsHoverable"];
            IsSelectable   = data["IsSelectable"];
            // Unlike the plain flags, these go through the setters, so colliders, the body and the
            // renderer are updated too.
            SetCollision(data["collisionEnabled"]);
            SetPhysics(data["physicsEnabled"]);
            SetVisible(data["isVisible"]);
            
            // The lock is restored only when the key exists, by resolving the saved Id back to an
            // interactor through PersistentObject.GetInstance.
            if (data.TryGetValue("lockedInteractor", out BsonValue lockedInteractorId))
                lockedInteractor =PersistentObject.GetInstance(lockedInteractorId).GetComponent<XRBaseInteractor>();
            Rigidbody.velocity = mapper.Deserialize<Position>(data["velocity"]);
        }


        private enum RespawnBehaviour
        {
            SetInactive,
            Teleport
        }
    }
}
