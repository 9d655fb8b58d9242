/*
 * Turns an arrow into a grappling hook: the arrow's position at release is remembered, and when
 * the arrow hits something a rope is taken from the pool and stretched from the ground below that
 * release point to the arrow. The release point is also persisted, so an arrow saved mid-flight
 * can still create its rope after loading.
 */
using System;
using Interaction;
using LiteDB;
using Persistence;
using static Persistence.WorldState;
using Pooling;
using UnityEngine;

namespace GrabBehaviours.Bow.Hook
{
    [RequireComponent(typeof(Arrow))]
    public class Hook : MonoBehaviour, IPersistableComponent
    {
        [SerializeField] private HookRope ropeReference;

        private Vector3? startPosition;

        private void Awake()
        {
            Arrow arrow = GetComponent<Arrow>();
            
            arrow.Released += OnReleased;
            arrow.Hit      += OnHit;
        }

        private void OnReleased()
        {
            startPosition = transform.position;
        }

        private void OnHit()
        {
            Debug.Assert(startPosition != null);

            // Casts straight down from the release point, up to 100 units, against the Environment
            // layer only; with no ground below, no rope is created.
            if (!Physics.Raycast(
                    startPosition.Value, Vector3.down, 
                    out RaycastHit hit, 100, 
                    1 << LayerMask.NameToLayer("Environment"))) return;
            
            
            HookRope rope = ObjectPool.RequestInstance<HookRope>(ropeReference.AssetGuid, transform);
            // Runs from the ground point under the release position to where the arrow is at
            // impact.
            rope.Setup(hit.point, transform.position);

            // Cleared so a later hit without a new release trips the assertion instead of reusing
            // an old start.
            startPosition = null;
        }






        public void InitWithoutPersistableData()
        {
        }

        public void ToPersistableData(ref BsonDocument data)
        {
            BsonMapper mapper = BsonMapper.Global;


            // A missing key stands for "no release pending"; loading reads that back as null.
            if (startPosition != null)
                data["startPosition"] = mapper.Serialize((Position) startPosition.Value);
        }

        public void InitFromPersistableData(in BsonDocument data)
        {
            BsonMapper mapper = BsonMapper.Global;

            startPosition = data.TryGetValue("startPosition", out BsonValue position)
                ? (Vector3) mapper.Deserialize<Position>(position)
                : (Vector3?) null;
        }
    }
}
