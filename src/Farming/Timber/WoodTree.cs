/*
 * Tree that is felled and then cut into pooled wood pieces. The first depletion hides the tree
 * model, shows the log, lets the rigidbody fall under gravity and resets wear. The second
 * depletion hides the log, lays wood pieces along the up axis and destroys the object. The phase
 * is saved, so a loaded log is switched back into its log state.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;

using Debugging;
using LiteDB;
using Persistence;
using Pooling;

namespace Farming.Timber
{
    [RequireComponent(typeof(PersistentObject))]
    [RequireComponent(typeof(Rigidbody))]
    [RequireComponent(typeof(CapsuleCollider))]
    public class WoodTree : FarmingSource
    {
        [SerializeField] private Wood wood;

        [Header("References")]
        [SerializeField] private GameObject treeModel;
        [SerializeField] private GameObject logModel;

        [Header("Events")]
        [SerializeField] private UnityEvent onFall;
        [SerializeField] private UnityEvent onFarmed;

        private Rigidbody rigidbody;
        private CapsuleCollider capsule;

        /// <summary>
        /// Starts as Tree; it changes through SwitchToLog and through loading.
        /// </summary>
        private Phase phase;

        #region Runtime
        private void Awake()
        {
            rigidbody = GetComponent<Rigidbody>();
            capsule = GetComponent<CapsuleCollider>();
        }

        protected override void OnDepleted()
        {
            base.OnDepleted();

            switch (phase)
            {
                case Phase.Tree:
                    SwitchToLog();
                    onFall?.Invoke();
                    break;

                case Phase.Log:
                    SpawnWood();
                    onFarmed?.Invoke();
                    break;
            }
        }

        private void SwitchToLog()
        {
            treeModel.SetActive(false);
            logModel.SetActive(true);

            rigidbody.useGravity = true;
            rigidbody.isKinematic = false;

            Wear.Reset();
            phase = Phase.Log;
        }

        private void SpawnWood()
        {
            logModel.SetActive(false);

            List<Wood> woods = new()
            {
                ObjectPool.RequestInstance<Wood>(wood.AssetGuid),
            };
            float woodLength = woods[0].Length;
            float logLength = capsule.height;
            float halfWoodLength = woodLength * 0.5f;
            // Turns each piece so that its own Direction lines up with the log's up axis.
            Quaternion rotation = Quaternion.FromToRotation(woods[0].Direction, transform.up);

            // A log shorter than one piece gets a single piece at the log model's position.
            if (woodLength > logLength)
            {
                // only one wood object
                woods[0].transform.SetPositionAndRotation(
                    logModel.transform.position,
                    rotation);
            }
            else
            {
                // more than one wood objects
                int count = (int)(logLength / woodLength);
                // With a log of 2.0 and pieces of 0.6, count is 3 and gap is (2.0 - 1.8) / 4 =
                // 0.05, so the leftover length is split evenly before, between and after the
                // pieces.
                float gap = (logLength - count * woodLength) / (count + 1);

                Transform t = transform;
                // The first centre is one gap plus half a piece above the transform origin: 0.05 +
                // 0.3 = 0.35 in the example.
                woods[0].transform.SetPositionAndRotation(
                    t.position + t.up * (gap + halfWoodLength),
                    rotation);

                // Piece i sits after i + 1 gaps, i whole pieces and half a piece: i = 1 gives 0.1
                // + 0.6 + 0.3 = 1.0, and i = 2 gives 0.15 + 1.2 + 0.3 = 1.65.
                for (int i = 1; i < count; i++)
                    woods.Add(ObjectPool.RequestInstance<Wood>(
                        wood.AssetGuid,
                        t.position + t.up * (gap * (i + 1) + woodLength * i + halfWoodLength),
                        rotation));
            }

            Destroy(gameObject);
        }
        #endregion // Runtime

        #region Persistence
        public override void InitWithoutPersistableData()
        {
            base.InitWithoutPersistableData();

            // A fresh tree stands still, kinematic and without gravity, until it is felled.
            treeModel.SetActive(true);
            logModel.SetActive(false);
            phase = Phase.Tree;

            rigidbody.useGravity = false;
            rigidbody.isKinematic = true;
        }

        public override void ToPersistableData(ref BsonDocument data)
        {
            base.ToPersistableData(ref data);

            data["phase"] = (int)phase;
        }

        public override void InitFromPersistableData(in BsonDocument data)
        {
            base.InitFromPersistableData(in data);

            // The phase is stored as its int value, so reordering the enum would change how saved
            // data loads.
            phase = (Phase)(int)data["phase"];

            if (phase == Phase.Log)
            {
                SwitchToLog();
                // SwitchToLog resets the wear, so the saved wear is restored after it.
                base.InitFromPersistableData(in data);
            }
        }
        #endregion // Persistence

        private enum Phase { Tree, Log }
    }
}
