namespace Photon.Chat.UtilityScripts
{
    using UnityEngine;

    /// <summary>
    /// Asynchron Demo uGUI Utility helps destroying GOs when joining or leaving rooms
    /// </summary>
    public class OnStartDelete : MonoBehaviour
    {
        /// <summary>
        /// Destroys the GameObject for this component, usually called when joining rooms.
        /// </summary>
        private void Start()
        {
            // The object is removed on its first active frame. This only happens if the component
            // is enabled so Start runs.
            Destroy(gameObject);
        }
    }
}
