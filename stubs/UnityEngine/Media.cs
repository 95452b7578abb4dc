// Stand-in for Unity's engine: audio, animation, physics, particles and video as plain state (Play sets isPlaying ...).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        float _length;
        internal AudioClip(string name, float length) { this.name = name; _length = length; }
        public float length => _length;
    }

    public class AudioBehaviour : Behaviour { }

    /// <summary>PlayedOneShots records every PlayOneShot clip.</summary>
    public sealed class AudioSource : AudioBehaviour
    {
        [SerializeField] AudioClip m_audioClip;
        bool _playing, _paused;
        public readonly List<AudioClip> PlayedOneShots = new List<AudioClip>();
        public AudioClip clip { get => m_audioClip; set => m_audioClip = value; }
        public bool isPlaying => _playing && !_paused;
        public void Play() { _playing = clip != null; _paused = false; }
        public void Pause() => _paused = true;
        public void PlayOneShot(AudioClip clip) => PlayedOneShots.Add(clip);
    }

    public sealed class AudioListener : AudioBehaviour
    {
        public static bool pause { get; set; }
        public static float volume { get; set; } = 1f;
    }

    /// <summary>Play records the state it was asked to play (CurrentState).</summary>
    public class Animator : Behaviour
    {
        public string CurrentState { get; private set; }
        public void Play(string stateName) => CurrentState = stateName;
    }

    public class Rigidbody : Component
    {
        [SerializeField] bool m_IsKinematic;
        public bool isKinematic { get => m_IsKinematic; set => m_IsKinematic = value; }
    }

    public class Collider : Component
    {
        [SerializeField] bool m_IsTrigger;
        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        /// <summary>World box from the transform's position and scale.</summary>
        public virtual Bounds bounds => new Bounds(transform.position, transform.lossyScale);
    }

    public class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_Center, m_Size = Vector3.one;
        public override Bounds bounds => new Bounds(transform.TransformPoint(m_Center), Vector3.Scale(m_Size, transform.lossyScale));
    }

    public class MeshCollider : Collider { }

    /// <summary>What a collision message carries; the host makes one for EngineHost.Send(obj, "OnCollisionEnter", collision).</summary>
    public class Collision
    {
        public Collision(GameObject gameObject) { this.gameObject = gameObject; }
        public GameObject gameObject { get; }
    }

    public sealed class ParticleSystem : Component
    {
        [SerializeField] float m_Duration = 5f;
        [SerializeField] bool m_EmissionEnabled = true;
        public EmissionModule emission => new EmissionModule(this);
        public MainModule main => new MainModule(this);

        public struct EmissionModule
        {
            readonly ParticleSystem _ps;
            internal EmissionModule(ParticleSystem ps) { _ps = ps; }
            public bool enabled { get => _ps.m_EmissionEnabled; set => _ps.m_EmissionEnabled = value; }
        }

        public struct MainModule
        {
            readonly ParticleSystem _ps;
            internal MainModule(ParticleSystem ps) { _ps = ps; }
            public float duration { get => _ps.m_Duration; set => _ps.m_Duration = value; }
        }
    }

    public class ParticleEmitter : Component
    {
        [SerializeField] bool m_Emit = true;
        public bool emit { get => m_Emit; set => m_Emit = value; }
    }
    public class EllipsoidParticleEmitter : ParticleEmitter { }
}

namespace UnityEngine.Video
{
    /// <summary>Prepare raises prepareCompleted on the next frame; Play sets isPlaying. A file URL (file:// or a path)
    /// prepares and plays only while its file exists; otherwise the player stays unprepared, as on Unity's error.</summary>
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        [SerializeField] string m_Url = "";
        public string url { get => m_Url; set => m_Url = value; }
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public event EventHandler prepareCompleted;
        public event EventHandler started;

        bool _preparing;
        public void Prepare()
        {
            if (isPrepared || _preparing) return;
            _preparing = true;
            Engine.Post(() => { _preparing = false; if (!this || !Playable) return; isPrepared = true; prepareCompleted?.Invoke(this); });
        }
        bool Playable => Uri.TryCreate(url, UriKind.Absolute, out var uri) && !uri.IsFile || System.IO.File.Exists(uri?.LocalPath ?? url);
        public void Play()
        {
            if (!Playable) return;
            isPrepared = true;
            isPlaying = true;
            started?.Invoke(this);
        }
        public void Stop() { isPlaying = false; isPrepared = false; }
    }
}
