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
        [SerializeField] bool m_PlayOnAwake = true, m_Loop, m_Mute;
        [SerializeField] float m_Volume = 1f;
        bool _playing, _paused;
        public readonly List<AudioClip> PlayedOneShots = new List<AudioClip>();
        public AudioClip clip { get => m_audioClip; set => m_audioClip = value; }
        public bool playOnAwake { get => m_PlayOnAwake; set => m_PlayOnAwake = value; }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public bool mute { get => m_Mute; set => m_Mute = value; }
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        public bool isPlaying => _playing && !_paused;
        public void Play() { _playing = clip != null; _paused = false; }
        public void Pause() => _paused = true;
        public void UnPause() => _paused = false;
        public void Stop() { _playing = false; _paused = false; }
        public void PlayOneShot(AudioClip clip) => PlayedOneShots.Add(clip);
        public void PlayOneShot(AudioClip clip, float volumeScale) => PlayedOneShots.Add(clip);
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
        public float speed { get; set; } = 1f;
        public void Play(string stateName) => CurrentState = stateName;
        public void Play(string stateName, int layer) => CurrentState = stateName;
        public void Play(string stateName, int layer, float normalizedTime) => CurrentState = stateName;
    }

    public class Rigidbody : Component
    {
        [SerializeField] bool m_IsKinematic, m_UseGravity = true;
        public bool isKinematic { get => m_IsKinematic; set => m_IsKinematic = value; }
        public bool useGravity { get => m_UseGravity; set => m_UseGravity = value; }
        public Vector3 velocity { get; set; }
    }

    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true, m_IsTrigger;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        /// <summary>World box from the transform's position and scale.</summary>
        public virtual Bounds bounds => new Bounds(transform.position, transform.lossyScale);
    }

    public class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_Center, m_Size = Vector3.one;
        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Size; set => m_Size = value; }
        public override Bounds bounds => new Bounds(transform.TransformPoint(m_Center), Vector3.Scale(m_Size, transform.lossyScale));
    }

    public class MeshCollider : Collider { }

    /// <summary>What a collision message carries; the host makes one for EngineHost.Send(obj, "OnCollisionEnter", collision).</summary>
    public class Collision
    {
        public Collision(GameObject gameObject) { this.gameObject = gameObject; }
        public GameObject gameObject { get; }
        public Transform transform => gameObject?.transform;
        public Collider collider => gameObject?.GetComponent<Collider>();
    }

    public sealed class ParticleSystem : Component
    {
        [SerializeField] float m_Duration = 5f;
        [SerializeField] bool m_EmissionEnabled = true, m_Looping = true;
        bool _playing;
        public bool isPlaying => _playing;
        public void Play() => _playing = true;
        public void Play(bool withChildren) => _playing = true;
        public void Stop() => _playing = false;
        public void Stop(bool withChildren) => _playing = false;
        public void Pause() => _playing = false;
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
            public bool loop { get => _ps.m_Looping; set => _ps.m_Looping = value; }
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
    /// <summary>Prepare raises prepareCompleted on the next frame; Play sets isPlaying.</summary>
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        [SerializeField] string m_Url = "";
        [SerializeField] bool m_PlayOnAwake = true, m_IsLooping;
        public string url { get => m_Url; set => m_Url = value; }
        public bool playOnAwake { get => m_PlayOnAwake; set => m_PlayOnAwake = value; }
        public bool isLooping { get => m_IsLooping; set => m_IsLooping = value; }
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public RenderTexture targetTexture { get; set; }
        public event EventHandler prepareCompleted;
        public event EventHandler started;

        bool _preparing;
        public void Prepare()
        {
            if (isPrepared || _preparing) return;
            _preparing = true;
            Engine.Post(() => { _preparing = false; if (!this) return; isPrepared = true; prepareCompleted?.Invoke(this); });
        }
        public void Play()
        {
            isPrepared = true;
            isPlaying = true;
            started?.Invoke(this);
        }
        public void Pause() => isPlaying = false;
        public void Stop() { isPlaying = false; isPrepared = false; }
    }
}
