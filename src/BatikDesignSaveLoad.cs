using System;
using System.Collections.Generic;
using UnityEngine;

namespace BatikVR
{
    /// <summary>
    /// Serializable data for one stroke (a single uninterrupted drag of the canting).
    /// A stroke owns a list of points that all belong to the drag; strokes do not
    /// contain per-frame noise because the drawing system rejects sub-threshold moves.
    /// </summary>
    [Serializable]
    public class BatikStrokeData
    {
        public string strokeId;
        /// <summary>
        /// Points are in the fabric's StrokeParent local space, so a loaded design follows the
        /// cloth wherever it sits.
        /// </summary>
        public List<SerializableVector3> points = new List<SerializableVector3>();
        public float width;
        /// <summary>
        /// Stored as "#RRGGBBAA" when saved from a live stroke; a null or empty value falls back to
        /// the current stroke colour on rebuild.
        /// </summary>
        public string colorHex = "#33210F";  // malam wax tint
        /// <summary>
        /// Copied through on save and load; the drawing code shown never sets it, so it stays 0 for
        /// newly drawn strokes.
        /// </summary>
        public float waxAmount;
        public long timestamp;
    }

    /// <summary>
    /// Serializable data for an entire batik design (all strokes + canvas size).
    /// </summary>
    [Serializable]
    public class BatikDesignData
    {
        public string id;
        public string designName;
        public string createdDate;            // ISO-8601 string
        public string patternReference;
        public string motifId;
        /// <summary>
        /// Only x and y carry the fabric size; z is always written as 0.
        /// </summary>
        public SerializableVector3 canvasSize;  // copied from BatikFabric at save time
        public List<BatikStrokeData> strokes = new List<BatikStrokeData>();
    }

    /// <summary>
    /// Wrapper so we can serialize a List via JsonUtility, which can't serialize
    /// a top-level array directly.
    /// </summary>
    [Serializable]
    public class BatikDesignList
    {
        public List<BatikDesignData> designs = new List<BatikDesignData>();
    }

    /// <summary>
    /// Plain x/y/z triple that serializes cleanly with JsonUtility.
    /// </summary>
    [Serializable]
    public struct SerializableVector3
    {
        public float x;
        public float y;
        public float z;

        public SerializableVector3(Vector3 v)
        {
            x = v.x;
            y = v.y;
            z = v.z;
        }

        public Vector3 ToVector3()
        {
            return new Vector3(x, y, z);
        }

        public static SerializableVector3 From(Vector3 v)
        {
            return new SerializableVector3(v);
        }
    }
}
