/*
 * Turns ore resting in the furnace into ingots while its heating chamber has burning fuel. Trigger
 * events keep a list of the ore inside. When heating starts, a coroutine waits for save data to be
 * applied, then picks a sleeping ore that has a matching product. It waits for the ingot output to
 * be empty, then advances progress each frame, scaled by the number of burning sources. On
 * completion the ore is deactivated, an ingot is spawned and the loop looks for the next ore. An
 * ore in progress is saved with its progress and resumed after loading.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;

using LiteDB;
using Persistence;

namespace Crafting.Smelting
{
    public class Furnace : MonoBehaviour, IPersistableComponent
    {
        [SerializeField] private SmeltingProduct[] products;

        [Header("Events")]
        [SerializeField] private UnityEvent onSmeltingStart;
        [SerializeField] private UnityEvent onSmeltingStop;

        private HeatingChamber heatingChamber;
        private IngotOutput ingotOutput;
        /// <summary>
        /// Ores whose rigidbody entered the trigger; an ore picked for smelting is taken out of
        /// this list.
        /// </summary>
        private List<Ore> availableOres;
        private SmeltingProduct currentProduct;
        private Ore currentOre;
        /// <summary>
        /// Fraction from 0 to 1 of the current ore's smelt; it is kept when heating stops, so the
        /// same ore resumes where it left off.
        /// </summary>
        private float smeltingProgress;
        private Coroutine smeltingCoroutine;
        /// <summary>
        /// Set by either persistence init method; the coroutine started on the first heating waits
        /// for it so that a restored ore is picked up.
        /// </summary>
        private bool initialized;

        public event System.Action SmeltingStarted;
        public event System.Action SmeltingStopped;

        #region Runtime
        private void Awake()
        {
            availableOres = new List<Ore>();

            heatingChamber = GetComponentInChildren<HeatingChamber>();
            heatingChamber.HeatingStop += OnHeatingStop;

            SmeltingStarted += () => 
            {
                onSmeltingStart?.Invoke();
            };
            SmeltingStopped += () =>
            {
                onSmeltingStop?.Invoke();
            };

            ingotOutput = GetComponentInChildren<IngotOutput>();
        }

        private void OnEnable()
        {
            // HeatingStart is subscribed only while enabled, whereas HeatingStop was subscribed
            // once in Awake and stays subscribed while disabled.
            heatingChamber.HeatingStart += OnHeatingStart;
        }

        private void OnDisable()
        {
            heatingChamber.HeatingStart -= OnHeatingStart;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.attachedRigidbody && other.attachedRigidbody.TryGetComponent(out Ore ore))
                availableOres.Add(ore);
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.attachedRigidbody && other.attachedRigidbody.TryGetComponent(out Ore ore))
                availableOres.Remove(ore);
        }

        private void OnHeatingStart()
        {
            Debug.Assert(smeltingCoroutine == null);

            // An ore interrupted by a heating stop resumes directly; otherwise the save data may
            // still be pending and could supply an ore.
            smeltingCoroutine = currentOre is not null
                ? StartCoroutine(Smelt())
                : StartCoroutine(SmeltAfterInitialization());
        }

        private void OnHeatingStop()
        {
            if (smeltingCoroutine != null)
            {
                StopCoroutine(smeltingCoroutine);
                smeltingCoroutine = null;
            }
        }

        private IEnumerator SmeltAfterInitialization()
        {
            while (!initialized)
                yield return null;

            if (currentOre)
                yield return Smelt();
            else
                yield return WaitForSmeltingOre();
        }

        private IEnumerator WaitForSmeltingOre()
        {
            // Polls once per frame and ends when no source is burning.
            while (!TryGetOre())
            {
                if (heatingChamber.BurningCount == 0)
                    yield break;

                yield return null;
            }

            // A freshly picked ore starts at zero; a resumed or restored ore skips this path and
            // keeps its progress.
            smeltingProgress = 0f;
            yield return Smelt();
        }

        private IEnumerator Smelt()
        {
            if (!currentOre)
                yield break;

            // Waits until the previous ingot has been taken out of the output socket.
            while (!ingotOutput.IsEmpty)
                yield return null;

            SmeltingStarted?.Invoke();
            currentOre.OnSmeltingStart();
            
            while (smeltingProgress < 1)
            {
                ingotOutput.UpdateFillingHeight(smeltingProgress);
                yield return null;
                // With 2 burning sources and a SmeltDuration of 10, progress rises by deltaTime *
                // 2 / 10 per frame, so the ore finishes in 5 seconds.
                smeltingProgress += Time.deltaTime * heatingChamber.BurningCount / currentOre.SmeltDuration;
            }

            ingotOutput.UpdateFillingHeight(0);
            currentOre.gameObject.SetActive(false);
            // TryGetOre has already removed a picked ore, so this only affects an ore set by
            // InitFromPersistableData that is still in the list.
            availableOres.Remove(currentOre);
            currentOre = null;
            SmeltingStopped?.Invoke();

            ingotOutput.SpawnIngot(currentProduct);
            currentProduct = null;

            yield return WaitForSmeltingOre();
        }

        private bool TryGetOre()
        {
            // Only an ore with a sleeping rigidbody is chosen, so ore that is still moving is
            // skipped until it settles.
            currentOre = availableOres.Count > 0
                ? availableOres.FirstOrDefault(item => item.Rigidbody.IsSleeping())
                : null;

            // Removal happens even when the ore has no product, so an unsmeltable ore is not
            // retried until it enters the trigger again.
            availableOres.Remove(currentOre);
            if (currentOre)
            {
                currentProduct = FindProduct(currentOre);

                if (currentProduct == null)
                    currentOre = null;
            }

            return currentOre;
        }

        /// <summary>
        /// Matches on the asset GUID of each product's educt prefab and returns null when no
        /// product uses this ore.
        /// </summary>
        private SmeltingProduct FindProduct(Ore ore) =>
            products.FirstOrDefault(reference => reference.Educt.AssetGuid == ore.AssetGuid);
        #endregion // Runtime

        #region Persistence
        public void InitWithoutPersistableData()
        {
            initialized = true;
        }

        /// <summary>
        /// Nothing is written while idle, so loading takes the branch of InitFromPersistableData
        /// that sets no ore.
        /// </summary>
        public void ToPersistableData(ref BsonDocument data)
        {
            if (currentOre)
            {
                data["smeltingOre"] = currentOre.Id;
                data["smeltingProgress"] = smeltingProgress;
            }
        }

        public void InitFromPersistableData(in BsonDocument data)
        {
            if (data.TryGetValue("smeltingOre", out BsonValue smeltingOre))
            {
                // The stored id is resolved to the live Ore instance; progress comes back as a
                // BSON double and is narrowed to float.
                currentOre = PersistentObject.GetInstance<Ore>(smeltingOre);
                currentProduct = FindProduct(currentOre);
                smeltingProgress = (float)data["smeltingProgress"].AsDouble;
            }

            initialized = true;
        }
        #endregion // Persistence
    }
}
