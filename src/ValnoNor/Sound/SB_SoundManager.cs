using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ValnoNor.Sound
{
	/// <summary>
	/// Plays the app's sounds from Resources paths. Sound effects play on numbered channels (one
	/// AudioSource each), music loops on its own source, and voice-overs queue on theirs, one after
	/// another. The manager lives on an object kept across scenes, made on first use.
	/// </summary>
	public class SB_SoundManager : MonoBehaviour
	{
		//////////////// CONSTS ////////////////
		private const int CHANNEL_COUNT = 8;

		//////////////// VARIABLES ////////////////
		private static SB_SoundManager _instance;

		private List<AudioSource> _channels = new List<AudioSource>();
		private AudioSource _musicSource;
		private AudioSource _voiceSource;

		// queued voice-over paths and volumes
		private Queue<KeyValuePair<string, float>> _voiceQueue = new Queue<KeyValuePair<string, float>>();

		private bool _muted;

		public static SB_SoundManager instance
		{
			get
			{
				if (_instance == null)
				{
					GameObject soundObject = new GameObject("SB_SoundManager");
					DontDestroyOnLoad(soundObject);
					_instance = soundObject.AddComponent<SB_SoundManager>();
				}
				return _instance;
			}
		}

		/// <summary>
		/// Mutes or unmutes every channel, the music and the voice-overs.
		/// </summary>
		public bool muted
		{
			get { return _muted; }
			set
			{
				_muted = value;
				foreach (AudioSource source in gameObject.GetComponents<AudioSource>()) source.mute = value;
			}
		}

		//////////////// INIT METHODS ////////////////
		private void Awake()
		{
			for (int i = 0; i < CHANNEL_COUNT; i++) _channels.Add(gameObject.AddComponent<AudioSource>());

			_musicSource = gameObject.AddComponent<AudioSource>();
			_musicSource.loop = true;

			_voiceSource = gameObject.AddComponent<AudioSource>();
		}

		//////////////// PUBLIC METHODS ////////////////
		/// <summary>
		/// The AudioSource of a sound channel, for callers that play their own clips on it.
		/// </summary>
		public AudioSource GetSoundChannel(int channel)
		{
			return _channels[channel];
		}

		/// <summary>
		/// Plays a sound effect on the channel given, or with -1 on the first channel not playing
		/// (channel 0 when all are busy).
		/// </summary>
		public void PlaySound(string path, float volume = 1, int channel = -1)
		{
			AudioClip clip = LoadClip(path);
			if (clip == null) return;

			if (channel < 0)
			{
				channel = 0;
				for (int i = 0; i < CHANNEL_COUNT; i++)
				{
					if (!_channels[i].isPlaying)
					{
						channel = i;
						break;
					}
				}
			}

			Play(_channels[channel], clip, volume);
		}

		public void PlaySoundDelayed(string path, float delay, float volume = 1, int channel = -1)
		{
			StartCoroutine(PlaySoundAfter(path, delay, volume, channel));
		}

		/// <summary>
		/// Replaces the music that is playing with the clip, looping.
		/// </summary>
		public void PlayNewMusic(string path, float volume = 1)
		{
			AudioClip clip = LoadClip(path);
			if (clip == null) return;

			Play(_musicSource, clip, volume);
		}

		/// <summary>
		/// Queues a voice-over; it plays once the voice-overs before it have finished.
		/// </summary>
		public void PlayVoiceQueued(string path, float volume = 1)
		{
			_voiceQueue.Enqueue(new KeyValuePair<string, float>(path, volume));
		}

		/// <summary>
		/// Stops the voice-over that is playing and drops those queued.
		/// </summary>
		public void ClearVOQueue()
		{
			_voiceQueue.Clear();
			_voiceSource.Stop();
		}

		//////////////// UPDATE ////////////////
		private void Update()
		{
			if (_voiceQueue.Count > 0 && !_voiceSource.isPlaying)
			{
				KeyValuePair<string, float> voice = _voiceQueue.Dequeue();
				AudioClip clip = LoadClip(voice.Key);
				if (clip != null) Play(_voiceSource, clip, voice.Value);
			}
		}

		//////////////// PRIVATE METHODS ////////////////
		private IEnumerator PlaySoundAfter(string path, float delay, float volume, int channel)
		{
			yield return new WaitForSeconds(delay);

			PlaySound(path, volume, channel);
		}

		private AudioClip LoadClip(string path)
		{
			AudioClip clip = (AudioClip)Resources.Load(path, typeof(AudioClip));
			if (clip == null) Debug.LogWarning("[SB_SoundManager] No sound " + path);
			return clip;
		}

		private void Play(AudioSource source, AudioClip clip, float volume)
		{
			source.Stop();
			source.clip = clip;
			source.volume = volume;
			source.Play();
		}
	}
}
