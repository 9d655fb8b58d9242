using System;
using System.Collections;

using UnityEngine;

using Interaction;
using LiteDB;
using Persistence;

namespace Crafting.Fire
{
    /// <summary>
    /// Catches fire from a spark source it touches and burns for its burn time.
    /// </summary>
    public class HeatSource : GrabBehaviour, IPersistableComponent
    {
        [SerializeField] private float burnDuration;

        private float burnTimeLeft;

        public bool IsBurning { get; private set; }

        public event Action BurningStart;
        public event Action BurningStop;

        #region Runtime
        private void OnTriggerEnter(Collider other)
        {
            if (other.TryGetComponent(out ISparkSource spark))
                spark.Sparking += Ignite;
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.TryGetComponent(out ISparkSource spark))
                spark.Sparking -= Ignite;
        }

        private void Ignite()
        {
            if (IsBurning)
                return;

            burnTimeLeft = burnDuration;
            StartCoroutine(Burn());
        }

        private IEnumerator Burn()
        {
            IsBurning = true;
            BurningStart?.Invoke();

            while (burnTimeLeft > 0)
            {
                yield return null;
                burnTimeLeft -= Time.deltaTime;
            }

            IsBurning = false;
            BurningStop?.Invoke();
        }
        #endregion // Runtime

        #region Persistence
        public void InitWithoutPersistableData()
        {
            IsBurning = false;
        }

        public void ToPersistableData(ref BsonDocument data)
        {
            data["isBurning"] = IsBurning;
            data["burnTimeLeft"] = burnTimeLeft;
        }

        public void InitFromPersistableData(in BsonDocument data)
        {
            burnTimeLeft = (float)data["burnTimeLeft"].AsDouble;

            if (data["isBurning"])
                StartCoroutine(Burn());
        }
        #endregion // Persistence
    }
}
