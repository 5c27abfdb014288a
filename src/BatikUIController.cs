using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BatikVR
{
    /// <summary>
    /// Connects the in-VR UI to the drawing/save/load systems.
    ///
    /// Wire these UnityEvents on your world-space canvas:
    ///   * SAVE button        -> <see cref="OnSavePressed"/>
    ///   * LOAD button        -> call <see cref="RefreshLoadList"/> first, then open your list panel
    ///   * UNDO button        -> <see cref="OnUndoPressed"/>
    ///   * CLEAR button       -> <see cref="OnClearPressed"/>  (opens confirm dialog if set)
    ///   * Clear-confirm YES  -> <see cref="ConfirmClear"/>
    ///   * Clear-confirm NO   -> <see cref="CancelClear"/>
    ///
    /// Load list: assign a content <see cref="Transform"/> (with a VerticalLayoutGroup)
    /// & an item prefab. The prefab must contain one Button and one TMP_Text in its
    /// children. Each spawned row's button is auto-bound to <see cref="LoadById"/>.
    /// </summary>
    public class BatikUIController : MonoBehaviour
    {
        [Header("Systems")]
        [SerializeField] private BatikDrawingSystem drawingSystem;
        [SerializeField] private BatikSaveSystem saveSystem;
        [SerializeField] private BatikLoadSystem loadSystem;

        [Header("Save UI")]
        [Tooltip("Optional input for the design name. If empty, an auto name is used.")]
        [SerializeField] private TMP_InputField designNameInput;

        [Header("Load List UI")]
        [Tooltip("Parent (with a Vertical Layout Group) that list items are spawned under.")]
        [SerializeField] private Transform loadListContent;
        [Tooltip("Prefab for one row. Must contain a Button and a TMP_Text in its children.")]
        [SerializeField] private GameObject loadItemPrefab;

        [Header("Clear Confirmation UI")]
        [Tooltip("Panel shown when Clear is pressed. Wire its YES button to ConfirmClear and NO to CancelClear.")]
        [SerializeField] private GameObject clearConfirmPanel;

        private readonly List<GameObject> _spawnedItems = new List<GameObject>();

        private void Start()
        {
            if (clearConfirmPanel != null) clearConfirmPanel.SetActive(false);
        }

        // ------------------------------------------------------------------ save / undo / clear

        /// <summary>Call from the save button. Uses designNameInput when wired.</summary>
        public void OnSavePressed()
        {
            if (saveSystem == null) return;
            // An empty field is still passed as its text; only an unassigned field passes null to
            // SaveDesign.
            string desired = designNameInput != null ? designNameInput.text : null;
            var record = saveSystem.SaveDesign(desired);
            // The list is rebuilt only when the save returned a record, so a failed save leaves
            // the rows as they were.
            if (record != null) RefreshLoadList();
        }

        /// <summary>Call from the undo button.</summary>
        public void OnUndoPressed()
        {
            if (drawingSystem != null) drawingSystem.UndoLastStroke();
        }

        /// <summary>Call from the clear button. Opens a confirmation panel if wired.</summary>
        public void OnClearPressed()
        {
            // Without a confirm panel, Clear wipes the canvas immediately with no second step.
            if (clearConfirmPanel != null) clearConfirmPanel.SetActive(true);
            else ConfirmClear();
        }

        /// <summary>Call from the confirm panel's YES button.</summary>
        public void ConfirmClear()
        {
            if (drawingSystem != null) drawingSystem.ClearCanvas();
            if (clearConfirmPanel != null) clearConfirmPanel.SetActive(false);
        }

        /// <summary>Call from the confirm panel's NO button.</summary>
        public void CancelClear()
        {
            if (clearConfirmPanel != null) clearConfirmPanel.SetActive(false);
        }

        // ------------------------------------------------------------------ load list

        /// <summary>
        /// Rebuilds the saved-design list. Wire the load button's OnClick to this
        /// (before/with opening the list panel).
        /// </summary>
        public void RefreshLoadList()
        {
            // Any missing reference makes this a no-op, leaving the previously spawned rows in
            // place.
            if (loadSystem == null || loadListContent == null || loadItemPrefab == null) return;

            // Old rows are destroyed first so each refresh shows one row per saved design, not
            // duplicates.
            ClearSpawnedItems();

            foreach (var design in loadSystem.ListDesigns())
            {
                var go = Instantiate(loadItemPrefab, loadListContent);
                // Activated explicitly so a prefab stored inactive as a template still shows.
                go.SetActive(true);
                _spawnedItems.Add(go);

                // Fill the row's text with the design name & date.
                var label = go.GetComponentInChildren<TMP_Text>();
                if (label != null)
                    label.text = design.designName + "\n<size=60%>" + design.createdDate + "</size>";

                // Bind the row's button to LoadById(design.id).
                var button = go.GetComponentInChildren<Button>();
                if (button != null)
                {
                    // Copying the id into a local means each row's lambda keeps its own design's
                    // id.
                    string id = design.id; // capture for closure
                    // Clears listeners the prefab may carry so a row loads only its own design.
                    button.onClick.RemoveAllListeners();
                    button.onClick.AddListener(() => LoadById(id));
                }
            }
        }

        /// <summary>Wire a row (or the load button) to this with a literal id to load a saved drawing.</summary>
        public void LoadById(string id)
        {
            if (loadSystem != null) loadSystem.LoadDesign(id, true);
        }

        /// <summary>Wire a row's delete button to this with a literal id.</summary>
        public void DeleteById(string id)
        {
            // The list is rebuilt only when DeleteDesign reports success.
            if (loadSystem != null && loadSystem.DeleteDesign(id)) RefreshLoadList();
        }

        private void ClearSpawnedItems()
        {
            for (int i = 0; i < _spawnedItems.Count; i++)
            {
                // Null checks cover rows already destroyed elsewhere; Destroy takes effect at the
                // end of the frame.
                if (_spawnedItems[i] != null) Destroy(_spawnedItems[i]);
            }
            _spawnedItems.Clear();
        }
    }
}
