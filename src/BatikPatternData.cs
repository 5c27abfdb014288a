using UnityEngine;

namespace BatikVR
{
    /// <summary>
    /// One pattern the player can pick. Create several of these as assets
    /// (Right-click → Create → Batik → Pattern) and assign them to
    /// <see cref="BatikPatternManager"/>.
    /// </summary>
    [CreateAssetMenu(fileName = "Batik_Pattern", menuName = "Batik/Pattern Data")]
    public class BatikPatternData : ScriptableObject
    {
        [Tooltip("Reference image shown to the player as a guide.")]
        public Sprite referenceImage;

        [TextArea]
        public string description;

        /// <summary>
        /// Shown verbatim in the name text; unlike motifName it is not used as a saved id.
        /// </summary>
        public string patternName = "Pattern";
    }
}
