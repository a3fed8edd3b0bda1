/*
 * Plays short sound effects on a pool of AudioSources already attached to the GameObject and loops
 * background music on one more AudioSource added at Start. Clips are loaded from Resources under
 * "Audio/<name>" and cached by name for both kinds. Both mute flags are stored in PlayerPrefs and
 * read back at Start. Update drives fadeOutIn, which fades the current track out and the next one
 * in when PlayBackgroundFile asks for a fade, and StopAllAudio sets a flag that stops playback,
 * fading and later play calls until ResumeAllAudio.
 */
namespace bubbleraider
{
    using UnityEngine;

    using System.Collections.Generic;

    public class Sfx : MonoBehaviour
    {

        /// <summary>
        /// Full background volume; fades stop here and unmuting restores it.
        /// </summary>
        private const float BACKGROUND_VOLUME = 0.7f;
        /// <summary>
        /// Volume change per second, so a fade from 0.7 down to 0 takes about 0.7 s and the fade
        /// back in about the same.
        /// </summary>
        private const float BACKGROUND_FADE_RATE = 1.0f;

        /// <summary>
        /// Shared by effects and music, keyed by the name given without the "Audio/" prefix.
        /// </summary>
        private Dictionary<string, AudioClip> sfxCache = new Dictionary<string, AudioClip>();// map of sfx's already loaded

        /// <summary>
        /// Captured in Start before the music source is added, so the pool holds only the effect
        /// sources.
        /// </summary>
        private AudioSource[] audiosources;

        private bool muteSounds = false;
        private bool mutebackground = false;

        private AudioSource backgroundMusic;
        private string backgroundMusicName;
        /// <summary>
        /// fadeOut and fadeIn are the two stages of a crossfade; fadeMode is true while either
        /// stage is pending.
        /// </summary>
        bool fadeOut;
        bool fadeIn;
        bool fadeMode;

        private AudioClip fadeInClip;

        /// <summary>
        /// While true, playFile, PlayBackgroundFile and fadeOutIn return at once.
        /// </summary>
        protected bool audioOffOverrider = false;


        void Start()
        {
            DontDestroyOnLoad(this.gameObject);
            // Must run before AddComponent below so the music source stays out of the effect pool.
            audiosources = this.GetComponents<AudioSource>();
            //load preferences
            if (PlayerPrefs.HasKey("backgroundMute"))
            {
                mutebackground = (PlayerPrefs.GetInt("backgroundMute") == 0) ? false : true;
            }

            if (PlayerPrefs.HasKey("soundsMute"))
            {
                muteSounds = (PlayerPrefs.GetInt("soundsMute") == 0) ? false : true;
            }

            this.backgroundMusic = gameObject.AddComponent<AudioSource>();
            this.backgroundMusic.loop = true;

            PlayBackgroundFile("music_intromenu");
        }

        void Update()
        {
            this.fadeOutIn();
        }

        /// <summary>
        /// Muted or overridden calls return before loading, so no clip is cached for them.
        /// </summary>
        public void playFile(string name, float volume = 1.0f)
        {

            try
            {

                //check if its muted
                if (name is null || muteSounds || audioOffOverrider)
                {
                    return;
                }

                AudioClip clip = null;
                if (sfxCache.ContainsKey(name) == false)
                {

                    //load the clip
                    try
                    {
                        clip = (AudioClip)Resources.Load("Audio/" + name);
                    }
                    catch (UnityException ex)
                    {
                        Debug.Log("Cannot Load: " + name + "  Error - " + ex);
                        return;
                    }
                    //put it in the cache
                    sfxCache.Add(name, clip);

                }
                else
                {
                    //get the clip from the list
                    clip = sfxCache[name];
                }

                this.chooseAudioSources(clip, volume);

            }
            catch (UnityException ex)
            {
                Debug.Log("ERROR: sound file playing error - " + ex);
            }
        }

        /// <summary>
        /// Asking for the track already named returns early, so repeated calls do not restart it.
        /// When music is muted the clip still plays at volume 0, so unmuting only has to raise the
        /// volume. A fade only sets the flags and the clip; the switch happens frame by frame in
        /// fadeOutIn.
        /// </summary>
        public void PlayBackgroundFile(string name, bool fade = false)
        {

            try
            {

                //check if its muted
                if (name is null || backgroundMusicName == name || audioOffOverrider)
                {
                    return;
                }

                // Set before the clip is loaded, so a later call with the same name returns early
                // even if this load fails.
                backgroundMusicName = name;

                Debug.Log("playing sound: " + name);

                AudioClip clip = null;
                if (sfxCache.ContainsKey(name) == false)
                {

                    //load the clip
                    try
                    {
                        clip = (AudioClip)Resources.Load("Audio/" + name);
                    }
                    catch (UnityException ex)
                    {
                        Debug.Log("Cannot Load: " + name + "  Error - " + ex);
                        return;
                    }
                    //put it in the cache
                    sfxCache.Add(name, clip);

                }
                else
                {
                    //get the clip from the list
                    clip = sfxCache[name];
                }

                if (this.mutebackground)
                {
                    this.backgroundMusic.volume = 0.0f;
                    this.backgroundMusic.clip = clip;
                    this.backgroundMusic.Play();
                }
                else
                {
                    if (fade == false)
                    {
                        this.backgroundMusic.clip = clip;
                        this.backgroundMusic.volume = BACKGROUND_VOLUME;
                        this.backgroundMusic.Play();
                    }
                    else
                    {

                        fadeInClip = clip;
                        fadeOut = true;
                        fadeIn = false;
                        fadeMode = true;

                    }
                }

            }
            catch (UnityException ex)
            {
                Debug.Log("ERROR: sound file playing error - " + ex);
            }
        }

        /// <summary>
        /// Runs every frame. The fade out lowers volume by the rate times deltaTime, about 0.0167
        /// per frame at 60 fps; once volume reaches 0 the new clip starts at volume 0 and the fade
        /// in raises it in the same steps until it reaches 0.7 and is clamped.
        /// </summary>
        void fadeOutIn()
        {

            if (audioOffOverrider)
            {
                return;
            }

            if (this.fadeMode)
            {

                if (this.backgroundMusic == null)
                {
                    this.fadeMode = false;
                    return;
                }

                if (fadeOut)
                {

                    if (this.backgroundMusic.volume > 0.0f)
                    {
                        this.backgroundMusic.volume -= BACKGROUND_FADE_RATE * Time.deltaTime;
                    }
                    else
                    {

                        fadeOut = false;
                        if (this.fadeInClip == null)
                        { //no music is comming, we're done
                            this.fadeMode = false;
                        }

                        //start the fade into the other one
                        this.backgroundMusic.clip = fadeInClip;
                        this.backgroundMusic.volume = 0.0f;
                        this.backgroundMusic.Play();
                        this.fadeIn = true;

                    }
                }

                if (fadeIn)
                {

                    // Muted music stays silent; unmuting sets the full volume and ends the fade.
                    if (this.backgroundMusic.volume < BACKGROUND_VOLUME && !this.mutebackground)
                    {
                        this.backgroundMusic.volume += BACKGROUND_FADE_RATE * Time.deltaTime;
                    }
                    else if (this.backgroundMusic.volume >= BACKGROUND_VOLUME)
                    {

                        this.backgroundMusic.volume = BACKGROUND_VOLUME;
                        fadeIn = false;
                        fadeMode = false;
                    }

                }
            }
        }

        /// <summary>
        /// Plays on the first source that is not playing; when every source in the pool is busy the
        /// sound is dropped.
        /// </summary>
        void chooseAudioSources(AudioClip clip, float volume)
        {
            foreach (var source in audiosources)
            {
                if (source.isPlaying == false)
                {
                    if (muteSounds)
                    {
                        source.volume = 0;
                    }
                    else
                    {
                        source.volume = volume;

                    }
                    source.clip = clip;
                    source.Play();
                    break;
                }

            }
        }

        /// <summary>
        /// Resets every effect source to 0 or 1.0; playFile then sets its own volume per play, so
        /// the 1.0 only lasts until the next sound.
        /// </summary>
        public void muteSound(bool isMute)
        {
            this.muteSounds = isMute;
            PlayerPrefs.SetInt("soundsMute", isMute ? 1 : 0);
            PlayerPrefs.Save();

            foreach (var source in audiosources)
            {
                if (isMute)
                {
                    source.volume = 0;
                }
                else
                {
                    source.volume = 1.0f;
                }
            }
        }

        /// <summary>
        /// Unmuting restores full volume at once and restarts the track if it stopped, unless
        /// StopAllAudio is in force.
        /// </summary>
        public void muteBackgroundMusic(bool isMute)
        {
            this.mutebackground = isMute;
            PlayerPrefs.SetInt("backgroundMute", isMute ? 1 : 0);
            PlayerPrefs.Save();

            if (isMute)
            {
                this.backgroundMusic.volume = 0;
            }
            else
            {
                this.backgroundMusic.volume = BACKGROUND_VOLUME;
                if (this.backgroundMusic.isPlaying == false && audioOffOverrider == false)
                {
                    this.backgroundMusic.Play();
                }
            }

        }
        public bool getIsSoundMute()
        {
            return this.muteSounds;
        }
        public bool getIsBackgroundMute()
        {
            return this.mutebackground;
        }

        /// <summary>
        /// Stops only the effect pool; background music runs on a separate source and keeps
        /// playing.
        /// </summary>
        public void stopMusic()
        {
            foreach (var source in audiosources)
            {
                source.Stop();
            }
        }


        public void StopAllAudio()
        {
            this.audioOffOverrider = true;
            this.stopMusic();
            this.backgroundMusic.Stop();
        }
        /// <summary>
        /// Clears the override and plays the current track; if music is muted it plays at volume 0.
        /// </summary>
        public void ResumeAllAudio()
        {
            this.audioOffOverrider = false;
            this.backgroundMusic.Play();
        }
    }
}
