/*
 * Metal source that throws pooled ore out as it wears down. Durability is split into oreAmount
 * equal steps. Each time Wear.Current falls below the next step boundary, one ore is launched from
 * the offset point with a random angular deviation and impulse. Depletion launches a final ore and
 * destroys the vein. The remaining count is saved.
 */
using UnityEngine;

using Crafting.Smelting;
using Pooling;

namespace Farming.Metal
{
    public class Vein : FarmingSource
    {
        [Header("Ore Spawn")]
        [SerializeField] private Vector3 normal = Vector3.up;
        [SerializeField] private Vector3 offset = Vector3.up;
        [SerializeField] private int oreAmount;
        [SerializeField] private Ore ore;
        [SerializeField] private Vector2 maxDeviationAngle;
        [SerializeField] private Vector2 forceRange;

        private float step;
        private int oreLeft;

        #region Runtime
        private void Awake()
        {
            // With Durability 100 and oreAmount 4, step is 25, so ore spawns when Wear.Current
            // drops under 75, 50 and 25, and the last ore comes from OnDepleted.
            step = Durability / oreAmount;
        }

        protected override void OnChanged()
        {
            base.OnChanged();

            if (Wear.Current < (oreLeft - 1) * step)
            {
                SpawnOre();
                oreLeft--;
            }
        }

        protected override void OnDepleted()
        {
            base.OnDepleted();
            SpawnOre();
            Destroy(gameObject);
        }

        private void SpawnOre()
        {
            Transform t = transform;
            float yaw = Random.Range(-maxDeviationAngle.y, maxDeviationAngle.y);
            float roll = Random.Range(-maxDeviationAngle.x, maxDeviationAngle.x);
            // maxDeviationAngle.y bounds the x-axis angle and .x bounds the y-axis angle, each
            // sampled symmetrically around zero.
            Quaternion deviation = Quaternion.Euler(yaw, roll, 0);
            Vector3 spawnDirection = deviation * t.TransformDirection(normal);
            Vector3 force = spawnDirection * Random.Range(forceRange.x, forceRange.y);
            // While oreLeft is above zero the ore starts at the offset point; at zero it starts at
            // the vein's own position.
            Vector3 spawnPosition = oreLeft > 0 ? t.TransformPoint(offset) : t.position;
            Ore spawned = ObjectPool.RequestInstance<Ore>(
                ore.AssetGuid,
                spawnPosition,
                Random.rotation);
            spawned.Rigidbody.AddForce(force, ForceMode.Impulse);
        }
        #endregion // Runtime

        #region Persistence
        public override void InitWithoutPersistableData()
        {
            base.InitWithoutPersistableData();

            oreLeft = oreAmount;
        }

        public override void ToPersistableData(ref LiteDB.BsonDocument data)
        {
            base.ToPersistableData(ref data);

            data["oreLeft"] = oreLeft;
        }

        public override void InitFromPersistableData(in LiteDB.BsonDocument data)
        {
            base.InitFromPersistableData(in data);

            // Reads back the count written by ToPersistableData; step is recomputed in Awake from
            // serialized fields, so it is not saved.
            oreLeft = data["oreLeft"];
        }
        #endregion // Persistence

        #region Editor
        private void OnDrawGizmosSelected()
        {
            Gizmos.DrawWireSphere(transform.TransformPoint(offset), 0.01f);
        }
        #endregion // Editor
    }
}
