/*
 * Keeps a separate set of strokes for each motif and swaps them on the drawing system whenever the
 * motif manager reports a new selection. On a switch, the outgoing motif's strokes go into an
 * in-memory cache, and into one JSON file per motif when persistence is on. The canvas is then
 * cleared and rebuilt from the incoming motif's stored data. Lookups check the cache first, then
 * disk, and Suspend/Resume stop the switch logic while an outside load is in progress.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace BatikVR
{
    // One drawing per motif: every motif keeps its own strokes.
    // Switching motif saves the current one and restores the selected one.
    public class BatikMotifDesignBinder : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] private BatikMotifManager motifManager;
        [SerializeField] private BatikDrawingSystem drawingSystem;

        [Header("Persistence")]
        [Tooltip("Auto-save each motif's strokes to its own file so they survive restarts.")]
        [SerializeField] private bool persistToDisk = true;
        [SerializeField] private string folderName = "BatikMotifDesigns";

        /// <summary>
        /// Names the motif that the strokes on the canvas belong to; when it is empty, those
        /// strokes are not stored on the next switch.
        /// </summary>
        string _lastMotifId;
        bool _suspended;

        // ---------------------------------------------------------------
        // lifecycle
        // ---------------------------------------------------------------
        void OnEnable()
        {
            // Subscribed here and removed in OnDisable, so the handler is attached only while the
            // binder is enabled.
            if (motifManager != null)
                motifManager.OnMotifSelected += HandleMotifSelected;
        }

        void OnDisable()
        {
            if (motifManager != null)
                motifManager.OnMotifSelected -= HandleMotifSelected;
        }

        void Start()
        {
            // Without both references nothing is loaded and _lastMotifId stays null, so the first
            // switch stores nothing.
            if (motifManager == null || drawingSystem == null)
                return;

            _lastMotifId = motifManager.CurrentMotifId;
            // First load whatever the starting motif already contains.
            var data = GetFor(_lastMotifId);
            if (data != null)
                drawingSystem.RebuildFromData(data, true);
        }

        // ---------------------------------------------------------------
        // public API
        // ---------------------------------------------------------------

        /// <summary>Stop reacting (e.g. while loading a save) — the save wins.</summary>
        public void Suspend() => _suspended = true;

        /// <summary>Re-attach and adopt a newly loaded save as the "last" motif.</summary>
        public void Resume(string currentMotifId)
        {
            _suspended = false;
            // Adopting the id means the next switch files the loaded strokes under this motif, not
            // under the one that was active before the load.
            _lastMotifId = currentMotifId;
        }

        void HandleMotifSelected(BatikMotifData motif)
        {
            if (_suspended || drawingSystem == null)
                return;

            // A null motif maps to the empty id, which gives a blank canvas that is never stored.
            string newId = motif != null ? motif.motifName : string.Empty;
            if (newId == _lastMotifId)
                return;

            // 1) store what the old motif had
            if (!string.IsNullOrEmpty(_lastMotifId))
            {
                // The outgoing strokes must be collected before ClearCanvas runs, or an empty
                // design would be cached over them.
                var current = drawingSystem.CollectDesignData();
                _cache[_lastMotifId] = current;
                if (persistToDisk)
                    SaveFor(_lastMotifId, current);
            }

            // 2) wipe everything
            drawingSystem.ClearCanvas();

            // 3) give it the new motif's stored strokes (empty if never drawn)
            var data = GetFor(newId);
            // A motif that was never drawn has no data, so it starts from the cleared canvas.
            if (data != null)
                drawingSystem.RebuildFromData(data, false);

            _lastMotifId = newId;
        }

        /// <summary>Save at the current motif only (use after bulk edits).</summary>
        public void SaveCurrent()
        {
            if (drawingSystem == null || string.IsNullOrEmpty(_lastMotifId))
                return;

            var current = drawingSystem.CollectDesignData();
            _cache[_lastMotifId] = current;
            if (persistToDisk)
                SaveFor(_lastMotifId, current);
        }

        // ---------------------------------------------------------------
        // per-motif storage
        // ---------------------------------------------------------------
        private readonly Dictionary<string, BatikDesignData> _cache = new Dictionary<string, BatikDesignData>();

        string DirPath => Path.Combine(Application.persistentDataPath, folderName);
        /// <summary>
        /// Example: the id "Kawung Tua" becomes motif_Kawung_Tua.json inside folderName under
        /// persistentDataPath.
        /// </summary>
        string FileFor(string id) => Path.Combine(DirPath, "motif_" + Sanitize(id) + ".json");

        static string Sanitize(string s)
        {
            foreach (var c in Path.GetInvalidFileNameChars()) s = s.Replace(c, '_');
            return s.Replace(' ', '_');
        }

        BatikDesignData GetFor(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            // Cache hits win over disk, so within a session the latest in-memory copy is used;
            // only successful loads are cached, so a missing file is checked again on the next
            // lookup.
            if (_cache.TryGetValue(id, out var cached)) return cached;
            var loaded = LoadFor(id);
            if (loaded != null) _cache[id] = loaded;
            return loaded;
        }

        BatikDesignData LoadFor(string id)
        {
            // Disabled persistence, a missing file or any read or parse exception all return null,
            // which callers treat as an empty motif.
            if (!persistToDisk || string.IsNullOrEmpty(id)) return null;
            try
            {
                string p = FileFor(id);
                return File.Exists(p) ? JsonUtility.FromJson<BatikDesignData>(File.ReadAllText(p)) : null;
            }
            catch (Exception e) { Debug.LogError("[MotifBinder] load failed: " + e.Message); return null; }
        }

        void SaveFor(string id, BatikDesignData data)
        {
            try
            {
                if (!Directory.Exists(DirPath)) Directory.CreateDirectory(DirPath);
                // Sets motifId on the same object that is held in the cache, so the cached copy
                // carries the id too.
                data.motifId = id;
                File.WriteAllText(FileFor(id), JsonUtility.ToJson(data, true));
            }
            catch (Exception e) { Debug.LogError("[MotifBinder] save failed: " + e.Message); }
        }
    }
}
