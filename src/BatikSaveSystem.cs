using System;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace BatikVR
{
    /// <summary>
    /// Saves the current design (strokes, motif, pattern and cloth size) under a name and date,
    /// appended to the one design file under Application.persistentDataPath. The file's path,
    /// reading and writing live here; <see cref="BatikLoadSystem"/> uses them too.
    /// </summary>
    public class BatikSaveSystem : MonoBehaviour
    {
        [Header("Systems")]
        [SerializeField] private BatikDrawingSystem drawingSystem;
        [SerializeField] private BatikMotifManager motifManager;
        [SerializeField] private BatikPatternManager patternManager;

        /// <summary>File name of the saved-design list, a BatikDesignList written with JsonUtility.</summary>
        public const string FileName = "batik_designs.json";

        public static string FilePath => Path.Combine(Application.persistentDataPath, FileName);

        // ------------------------------------------------------------------ api

        /// <summary>
        /// Save the drawing as a new design. A null or blank name gets an automatic one.
        /// Returns the saved record, or null when writing failed.
        /// </summary>
        public BatikDesignData SaveDesign(string designName)
        {
            BatikDesignData design = drawingSystem.CollectDesignData();
            design.id = Guid.NewGuid().ToString("N");
            // The automatic name takes part of the new id, so it differs from save to save.
            design.designName = string.IsNullOrWhiteSpace(designName)
                ? "Batik " + design.id.Substring(0, 8)
                : designName;
            design.createdDate = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
            design.motifId = motifManager != null ? motifManager.CurrentMotifId : string.Empty;
            design.patternReference = patternManager != null && patternManager.Current != null
                ? patternManager.Current.patternName
                : string.Empty;

            try
            {
                // An unreadable file fails the save here rather than being overwritten.
                BatikDesignList list = ReadDesigns();
                list.designs.Add(design);
                WriteDesigns(list);
                return design;
            }
            catch (Exception e)
            {
                Debug.LogError("[BatikSaveSystem] Save failed: " + e.Message);
                return null;
            }
        }

        // ------------------------------------------------------------------ design file

        /// <summary>Every saved design in the order saved; a missing file gives none. Throws when the file cannot be read.</summary>
        public static BatikDesignList ReadDesigns()
        {
            if (!File.Exists(FilePath)) return new BatikDesignList();
            BatikDesignList list = JsonUtility.FromJson<BatikDesignList>(File.ReadAllText(FilePath));
            if (list == null || list.designs == null) throw new InvalidDataException(FilePath + " holds no design list.");
            return list;
        }

        public static void WriteDesigns(BatikDesignList list)
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonUtility.ToJson(list, true));
        }
    }
}
