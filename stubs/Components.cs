// Stand-in for Unity's animation, audio, rendering and camera components (UnityEngine). They keep
// their state so it can be read; the Animator also sends the animation events a prefab names, as
// a clip would when its state is entered.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Animator : Behaviour
    {
        /// <summary>Animation events: state, trigger or bool name -> function sent to the object.</summary>
        public Dictionary<string, string> events = new Dictionary<string, string>();
        private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        private readonly Dictionary<string, int> triggerFrames = new Dictionary<string, int>();
        public string state { get; private set; } = "";
        public List<string> triggers { get; } = new List<string>();

        public bool GetBool(string name) => bools.TryGetValue(name, out var value) && value;
        public void SetBool(string name, bool value)
        {
            bool was = GetBool(name);
            bools[name] = value;
            if (value && !was) Event(name);
        }
        /// <summary>A trigger set again on the next frame stays in the clip it started.</summary>
        public void SetTrigger(string name)
        {
            bool fresh = !triggerFrames.TryGetValue(name, out var frame) || frame < Time.frameCount - 1;
            triggerFrames[name] = Time.frameCount;
            if (!fresh) return;
            triggers.Add(name);
            state = name;
            Event(name);
        }
        public void Play(string stateName)
        {
            state = stateName;
            Event(stateName);
        }
        private void Event(string name)
        {
            if (enabled && events.TryGetValue(name, out var function)) gameObject.SendMessage(function);
        }
        public override string ToString() => string.Join(" ", new[] { state }.Concat(bools.Where(b => b.Value).Select(b => b.Key)).Where(s => s != ""));
    }

    public sealed class AudioClip : Object { }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public int timesPlayed { get; private set; }
        public void Play() => timesPlayed++;
        public void PlayOneShot(AudioClip clip) => timesPlayed++;
    }

    public sealed class AudioListener : Behaviour { }

    public sealed class SpriteRenderer : Component
    {
        public bool flipX;
        public string sortingLayerName = "Default";
    }

    public sealed class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public sealed class Camera : Behaviour { }

    /// <summary>Draws nothing: there is no editor view.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }
}
