using UnityEngine;

namespace BatikVR
{
    /// <summary>
    /// Quit button with a two-step confirmation popup.
    ///
    /// Wire the main "QUIT" button's OnClick to <see cref="RequestQuit"/>. The
    /// confirmation panel (a child GameObject with the message + a YES button
    /// and a NO button) must itself contain the YES button OnClick bound to
    /// <see cref="ConfirmQuit"/> and the NO button bound to <see cref="CancelQuit"/>.
    /// </summary>
    public class BatikQuitButton : MonoBehaviour
    {
        [Tooltip("Confirmation dialog shown before quitting. Hidden on Start.")]
        [SerializeField] private GameObject confirmPanel;

        /// <summary>
        /// Hiding in Start means the panel can be left visible in the editor and still start
        /// closed.
        /// </summary>
        private void Start()
        {
            if (confirmPanel != null) confirmPanel.SetActive(false);
        }

        /// <summary>Called from the main QUIT button. Opens the dialog (or quits straight away).</summary>
        public void RequestQuit()
        {
            // With no panel assigned there is nothing to confirm, so the press quits at once.
            if (confirmPanel != null) confirmPanel.SetActive(true);
            else ConfirmQuit();
        }

        /// <summary>Called from the dialog's NO button. Closes the dialog.</summary>
        public void CancelQuit()
        {
            if (confirmPanel != null) confirmPanel.SetActive(false);
        }

        /// <summary>Called from the dialog's YES button. Quits the application.</summary>
        public void ConfirmQuit()
        {
            Debug.Log("[Batik] Quit confirmed.");
            // Application.Quit does nothing in the editor, so only the log line shows there.
            Application.Quit();
        }
    }
}
