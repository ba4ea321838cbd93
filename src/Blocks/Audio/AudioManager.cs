using UnityEngine;
using System.Collections.Generic;
using System.Collections;

namespace Blocks.Audio
{
    public class AudioManager : MonoBehaviour
    {
        private static AudioManager m_Instance;
        public AudioLoader loader;

        /// <summary>
        /// Serialized so it shows in the Inspector, but Awake overwrites it from PlayerPrefs;
        /// setting it through GlobalMusicVolume keeps the music source and the saved value in step.
        /// </summary>
        [SerializeField]
        float m_GlobalMusicVolume;

        [SerializeField]
        float m_GlobalSoundVolume;

        AudioSource musicSource;

        List<AudioSource> soundSources;

        /// <summary>
        /// Holds one source per nonzero layer; a new sound on a busy layer is either dropped or
        /// cuts off the current one, depending on useLast.
        /// </summary>
        Dictionary<int, AudioSource> layerSources;

        #region ComponentManager	
        /// <summary>
        /// Creates a GameObject carrying the manager when none exists yet; AddComponent runs Awake
        /// at once on the new active object, so the returned manager is already set up.
        /// </summary>
        public static AudioManager I
        {
            get
            {
                if (m_Instance == null)
                {
                    var go = new GameObject("AudioManager");
                    m_Instance = go.AddComponent<AudioManager>();
                }
                return m_Instance;
            }
        }

        void Awake()
        {
            // A manager kept from an earlier scene stays I, and a newer one removes itself.
            if (m_Instance != null && m_Instance != this)
            {
                Destroy(this);
                return;
            }
            m_Instance = this;
            loader = new AudioLoader();

            // The first AudioSource added here is reserved for music; sound sources are added
            // later by GetIdleSource.
            musicSource = gameObject.AddComponent<AudioSource>();
            musicSource.loop = true;

            soundSources = new List<AudioSource>();
            layerSources = new Dictionary<int, AudioSource>();

            DontDestroyOnLoad(this);

            // A missing key yields 1, which is full volume. The sound volume is only stored at
            // this point, because no sound source exists yet and sources created later copy it.
            m_GlobalMusicVolume = PlayerPrefs.GetFloat(AudioMusicVolumeKey, 1);
            m_GlobalSoundVolume = PlayerPrefs.GetFloat(AudioSoundVolumeKey, 1);

            musicSource.volume = m_GlobalMusicVolume;
        }
        #endregion

        #region Manager	
        private const string AudioMusicVolumeKey = "AUDIO_MUSIC_VOLUME_KEY";
        private const string AudioSoundVolumeKey = "AUDIO_SOUND_VOLUME_KEY";
        /// <summary>
        /// Each set applies the value to the music source immediately and writes it to PlayerPrefs;
        /// the value is not range-checked here.
        /// </summary>
        public float GlobalMusicVolume
        {
            get { return m_GlobalMusicVolume; }
            set
            {
                m_GlobalMusicVolume = value;
                musicSource.volume = value;
                PlayerPrefs.SetFloat(AudioMusicVolumeKey, m_GlobalMusicVolume);
            }
        }

        /// <summary>
        /// Updates every pooled source and every layer source, including ones playing now, then
        /// saves the value.
        /// </summary>
        public float GlobalSoundVolume
        {
            get { return m_GlobalSoundVolume; }
            set
            {
                m_GlobalSoundVolume = value;
                for (int i = 0; i < soundSources.Count; i++)
                {
                    soundSources[i].volume = value;
                }
                foreach (var layerSound in layerSources.Values)
                {
                    layerSound.volume = value;
                }
                PlayerPrefs.SetFloat(AudioSoundVolumeKey, m_GlobalSoundVolume);
            }
        }


        /// <summary>
        /// An empty name, a missing wrapper or a wrapper without clips leaves the current music as
        /// it is. With cover false, asking for the clip that is already playing does nothing; with
        /// cover true, the same clip restarts from its beginning.
        /// </summary>
        public void PlayMusic(string clipName, bool cover = true, bool fade = false)
        {
            if (string.IsNullOrEmpty(clipName)) { return; }
            var wrapper = loader.LoadWrapper(clipName);
            if (wrapper == null) { return; }
            var clip = wrapper.GetClip();
            if (clip == null) { return; }


            if (!cover)
            {
                if (musicSource.isPlaying)
                {
                    if (musicSource.clip == clip)
                    {
                        return;
                    }
                }
            }


            // A fade returns here, and MusicFade swaps the clip halfway through its frames.
            if (fade)
            {
                StartCoroutine(MusicFade(clip));
                return;
            }

            musicSource.clip = clip;
            musicSource.Play();
        }

        /// <summary>
        /// Lowers the volume by 2/30 each frame for frames 0 to 14, switches the clip at frame 15,
        /// then raises it for 15 frames, capped at the global volume. From 1.0, the volume reaches
        /// about 0 before the switch and climbs back to 1.0 by frame 29. The fade counts frames
        /// rather than seconds.
        /// </summary>
        IEnumerator MusicFade(AudioClip clip)
        {
            int max = 30;
            float variation = 2f / max;
            for (int i = 0; i < max; i++)
            {
                float v = i < max / 2 ? -variation : variation;
                musicSource.volume += v;
                if (musicSource.volume >= m_GlobalMusicVolume)
                {
                    musicSource.volume = m_GlobalMusicVolume;
                }

                if (i == max / 2)
                {
                    musicSource.clip = clip;
                    musicSource.Play();
                }

                yield return null;
            }
        }

        /// <summary>
        /// Layer 0 always plays, on an idle or new source; other layers may drop the sound, as
        /// GetIdleSource decides.
        /// </summary>
        public void PlaySound(string clipName, int layer = 0, bool useLast = false)
        {
            if (string.IsNullOrEmpty(clipName)) { return; }


            var wrapper = loader.LoadWrapper(clipName);
            if (wrapper == null) { return; }
            var clip = wrapper.GetClip();
            if (clip == null) { return; }
            // Taken once the clip is known, so useLast cuts nothing off for a name that fails.
            AudioSource source = GetIdleSource(layer, useLast);
            if (source == null) { return; }

            source.clip = clip;
            source.Play();
        }

        /// <summary>
        /// Stops the music and every sound source; the sources stay attached and are reused by
        /// later calls.
        /// </summary>
        public void StopAll()
        {
            musicSource.Stop();
            for (int i = 0; i < soundSources.Count; i++)
            {
                AudioSource sound = soundSources[i];
                if (!sound.isPlaying)
                {
                    continue;
                }
                sound.Stop();
            }
            foreach (var layerSound in layerSources.Values)
            {
                layerSound.Stop();
            }
        }

        /// <summary>
        /// Layer 0 reuses the first idle pooled source or adds a new one, so the pool grows to the
        /// largest number of sounds playing at once. Every other layer has one source: it is reused
        /// when idle, and when busy it is stopped and reused if useLast is set, otherwise null is
        /// returned. Each new source starts at the global sound volume.
        /// </summary>
        AudioSource GetIdleSource(int layer = 0, bool useLast = false)
        {
            AudioSource result;

            if (layer == 0)
            {
                for (int i = 0; i < soundSources.Count; i++)
                {
                    AudioSource sound = soundSources[i];
                    if (!sound.isPlaying)
                    {
                        return sound;
                    }
                }
                result = gameObject.AddComponent<AudioSource>();
                result.volume = GlobalSoundVolume;
                soundSources.Add(result);
                return result;
            }
            AudioSource layerSound;
            if (layerSources.TryGetValue(layer, out layerSound)
                && layerSound != null)
            {
                if (layerSound.isPlaying)
                {
                    if (useLast)
                    {
                        layerSound.Stop();
                        return layerSound;
                    }
                    return null;
                }
                return layerSound;
            }

            layerSound = gameObject.AddComponent<AudioSource>();
            layerSound.volume = GlobalSoundVolume;
            layerSources.Add(layer, layerSound);
            return layerSound;
        }

        #endregion
    }
}
