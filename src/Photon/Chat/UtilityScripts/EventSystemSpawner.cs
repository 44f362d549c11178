namespace Photon.Chat.UtilityScripts
{
    using UnityEngine;
    using UnityEngine.EventSystems;

    /// <summary>
    /// Asynchron Demo uGUI Utility
    /// </summary>
    public class EventSystemSpawner : MonoBehaviour
    {
        /// <summary>
        /// Spawns the Event System, if required.
        /// </summary>
        private void Start()
        {
            // The UI needs an EventSystem for pointer events. One is created only when the scene
            // has none, so none are duplicated.
            if (FindObjectOfType<EventSystem>() == null)
            {
                var obj = new GameObject("EventSystem");
                obj.AddComponent<EventSystem>();
                obj.AddComponent<StandaloneInputModule>();
            }
        }
    }
}
