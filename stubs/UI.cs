// Stand-ins for Unity's UI (UnityEngine.UI, UnityEngine.EventSystems), scene management
// (UnityEngine.SceneManagement) and TextMeshPro (TMPro): the members the scripts use, keeping their
// state so it can be read. The start plays the EventSystem's part by calling the handlers.
using UnityEngine;

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text = "";
        public Color color = Color.white;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public bool IsInteractable() => interactable;
    }

    public class Toggle : Selectable
    {
        public bool isOn;
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour { }
    public class StandaloneInputModule : MonoBehaviour { }
    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
    }
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
}

namespace UnityEngine.SceneManagement
{
    using System.Linq;

    public struct Scene
    {
        public string name { get; internal set; }
    }

    /// <summary>LoadScene clears the running scene at the end of the frame, as Unity does.</summary>
    public static class SceneManager
    {
        private static string active = "", loading;
        internal static void Reset(string sceneName) { active = sceneName; loading = null; }
        public static Scene GetActiveScene() => new Scene { name = active };
        public static void LoadScene(string sceneName) => loading = sceneName;
        internal static void Flush()
        {
            if (loading == null) return;
            foreach (var o in Host.objects.Where(o => !o.outside && !o.transform.parent).ToList()) Host.Remove(o);
            active = loading;
            loading = null;
        }
    }
}

namespace TMPro
{
    public class TextMeshPro : MonoBehaviour
    {
        public string text = "";
        public void SetText(string sourceText) => text = sourceText;
    }
}
