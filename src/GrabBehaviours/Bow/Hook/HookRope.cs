/*
 * Climbable rope stretched between two points. Setup places the object at the start facing the
 * end, draws a two-point line of the given width, and fits a capsule along the local z axis as the
 * climb interactable's only collider. Both points and whether Setup ran are saved. Loading repeats
 * Setup only if it had run.
 */
using UnityEngine;

using LiteDB;
using Persistence;
using static Persistence.WorldState;

using Interaction;

namespace GrabBehaviours.Bow.Hook
{
    [RequireComponent(typeof(ClimbInteractable))]
    [RequireComponent(typeof(LineRenderer))]
    public class HookRope : PersistentBehaviour, IPersistableComponent
    {
        [SerializeField] private float width;

        private ClimbInteractable interactable;
        private LineRenderer lineRenderer;

        private Vector3 startPosition;
        private Vector3 endPosition;
        /// <summary>
        /// Saved and checked on load; a rope loaded with this false keeps its default line and
        /// collider.
        /// </summary>
        private bool isSetup;

        #region Runtime
        protected override void Awake()
        {
            base.Awake();

            interactable = GetComponent<ClimbInteractable>();
            lineRenderer = GetComponent<LineRenderer>();
        }

        public void Setup(Vector3 startPosition, Vector3 endPosition)
        {
            this.startPosition = startPosition;
            this.endPosition = endPosition;
            transform.position = startPosition;
            // Facing the end makes local +z point along the rope, which the collider's direction
            // and center below rely on.
            transform.LookAt(endPosition);

            SetupLineRenderer();
            SetupClimbInteractable();

            isSetup = true;
        }

        private void SetupLineRenderer()
        {
            lineRenderer.startWidth = lineRenderer.endWidth = width;
            lineRenderer.SetPositions(new[] { startPosition, endPosition });
        }

        private void SetupClimbInteractable()
        {
            // setup climb collider
            CapsuleCollider climbCollider = interactable.colliders.Count > 0 ? interactable.colliders[0] as CapsuleCollider : null;
            if (!climbCollider)
                climbCollider = GetComponentInChildren<CapsuleCollider>();
            if (!climbCollider)
                climbCollider = gameObject.AddComponent<CapsuleCollider>();
            interactable.colliders.Clear();
            interactable.colliders.Add(climbCollider);
            // Direction 2 is the z axis; a 3 unit rope gives a capsule 3 high centred at z 1.5,
            // spanning from start to end.
            climbCollider.direction = 2;
            climbCollider.height = (endPosition - startPosition).magnitude;
            climbCollider.center = Vector3.forward * (climbCollider.height * 0.5f);
            climbCollider.radius = width * 0.5f;
        }
        #endregion // Runtime

        #region Persistence
        public void InitWithoutPersistableData()
        {
        }

        public void ToPersistableData(ref BsonDocument data)
        {
            BsonMapper mapper = BsonMapper.Global;

            // Each point is cast to Position and serialized with the global BsonMapper, and it is
            // read back the same way on load.
            data["startPosition"] = mapper.Serialize((Position) startPosition);
            data["endPosition"] = mapper.Serialize((Position) endPosition);
            data["isSetup"] = isSetup;
        }

        public void InitFromPersistableData(in BsonDocument data)
        {
            BsonMapper mapper = BsonMapper.Global;

            if (data["isSetup"])
                Setup(
                    mapper.Deserialize<Position>(data["startPosition"]),
                    mapper.Deserialize<Position>(data["endPosition"]));
        }
        #endregion // Persistence
    }
}
