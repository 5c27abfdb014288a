using System;
using System.Collections.Generic;
using UnityEngine;

namespace BatikVR
{
    /// <summary>
    /// Lists, loads and deletes the designs that <see cref="BatikSaveSystem"/> keeps in its file.
    /// Loading puts the strokes back and selects the design's motif and reference pattern.
    /// </summary>
    public class BatikLoadSystem : MonoBehaviour
    {
        [Header("Systems")]
        [SerializeField] private BatikDrawingSystem drawingSystem;
        [SerializeField] private BatikMotifManager motifManager;
        [SerializeField] private BatikPatternManager patternManager;
        [Tooltip("Optional. Suspended while a design loads, so the save wins over the motif's own strokes.")]
        [SerializeField] private BatikMotifDesignBinder motifDesignBinder;

        // ------------------------------------------------------------------ api

        /// <summary>The saved designs in the order saved; none when the file is missing or unreadable.</summary>
        public List<BatikDesignData> ListDesigns()
        {
            try
            {
                return BatikSaveSystem.ReadDesigns().designs;
            }
            catch (Exception e)
            {
                Debug.LogError("[BatikLoadSystem] Cannot read saved designs: " + e.Message);
                return new List<BatikDesignData>();
            }
        }

        /// <summary>Put a saved design on the cloth. An unknown id changes nothing.</summary>
        public void LoadDesign(string id, bool clearFirst)
        {
            BatikDesignData design = ListDesigns().Find(d => d != null && d.id == id);
            if (design == null)
            {
                Debug.LogWarning($"[BatikLoadSystem] No saved design with id {id}.");
                return;
            }

            if (motifDesignBinder != null) motifDesignBinder.Suspend();

            if (motifManager != null) motifManager.SelectByName(design.motifId);
            if (patternManager != null)
            {
                for (int i = 0; i < patternManager.Patterns.Count; i++)
                {
                    if (patternManager.Patterns[i] != null && patternManager.Patterns[i].patternName == design.patternReference)
                    {
                        patternManager.SelectPattern(i);
                        break;
                    }
                }
            }

            drawingSystem.RebuildFromData(design, clearFirst);

            if (motifDesignBinder != null)
                motifDesignBinder.Resume(motifManager != null ? motifManager.CurrentMotifId : design.motifId);
        }

        /// <summary>Remove a saved design from the file. Returns false, changing nothing, for an unknown id.</summary>
        public bool DeleteDesign(string id)
        {
            try
            {
                BatikDesignList list = BatikSaveSystem.ReadDesigns();
                if (list.designs.RemoveAll(d => d != null && d.id == id) == 0) return false;
                BatikSaveSystem.WriteDesigns(list);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError("[BatikLoadSystem] Delete failed: " + e.Message);
                return false;
            }
        }
    }
}
