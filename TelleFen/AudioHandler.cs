using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.GamerServices;
using System.IO;

namespace TelleFen
{
    /// <summary>
    /// This class stores references to all audio effects and music tracks and controls playback.
    /// </summary>
    public static class AudioHandler
    {
        #region Constant Values ===============================================
        // Indices of parameters for media player buttons
        private const int MusicStopButton = 0;
        private const int MusicPlayButton = 1;
        private const int GameExitButton = 2;
        #endregion

        #region Embeded Class =================================================
        /// <summary>
        /// Information used to manage an audio effect.
        /// </summary>
        private class AudioEffect
        {
            public SoundEffect Effect; // Reference to actual sound data
            public SoundEffectInstance Instance; // Reference to recently triggered instance of this effect

            public bool SelectivelyMutable; // Does this effect remain on in response to muting?
            public bool AllowMultipleInstances; // Is this a standing effect or a one-shot?
            public bool IsLooped; // Is this a looping effect?

            /// <summary>
            /// Primary break constructor
            /// </summary>
            /// <param name="SoundSource">The loaded Sound resource.</param>
            /// <param name="CanMute">can this effect be muted by the system?</param>
            /// <param name="MultipleInstances">Can multiple instances be layered?</param>
            /// <param name="Looped">Is this sound looped?</param>
            public AudioEffect(SoundEffect SoundSource, bool CanMute, bool MultipleInstances, bool Looped)
            {
                // Store given references
                Effect = SoundSource;
                // One instance is created at load. Effects without AllowMultipleInstances reuse it
                // on every PlaySound.
                Instance = SoundSource.CreateInstance();
                SelectivelyMutable = CanMute;
                AllowMultipleInstances = MultipleInstances;
                IsLooped = Looped;
                Instance.IsLooped = Looped;
            }
        }
        #endregion

        #region Attributes ====================================================
        // Sound effect storage
        static Game _Owner;
        static Dictionary<string, string> _SoundsList;
        static Dictionary<string, AudioEffect> _Sounds;
        static float _SoundVolume;
        static float _BaseSoundVolume;

        // Media track storage
        static Dictionary<string, string> _TunesList;
        static Dictionary<string, Song> _Tunes;
        static float _BaseMusicVolume;
        #endregion

        #region Properties ====================================================
        /// <summary>
        /// The master sound effect playback volume
        /// </summary>
        public static float SoundVolume
        {
            get { return _BaseSoundVolume; }
            // Writing this also overrides a Mute in force, because the effective volume is
            // replaced directly.
            set { _BaseSoundVolume = value; _SoundVolume = value; }
        }

        /// <summary>
        /// The master media playback volume
        /// </summary>
        public static float MusicVolume
        {
            get { return _BaseMusicVolume; }
            // Applied at once, even while ExternalMusic or PCAndZune is set, unlike the other
            // MediaPlayer calls here.
            set { _BaseMusicVolume = value; MediaPlayer.Volume = value; }
        }

        /// <summary>
        /// Reads the state of the media player.
        /// </summary>
        public static MediaState TuneState { get { return MediaPlayer.State; } }

        /// <summary>
        /// True when all registered effects have been loaded in; false otherwise.
        /// </summary>
        public static bool EffectsLoaded { get { return _SoundsList.Count <= _Sounds.Count; } }

        /// <summary>
        /// True when all registered tunes have been loaded in; false otherwise.
        /// </summary>
        public static bool MusicLoaded { get { return _TunesList.Count <= _Tunes.Count; } }

        /// <summary>
        /// Use to toggle PC audio restriction bypass
        /// </summary>
        public static bool PCAndZune = false;

        /// <summary>
        /// Used to indicate external media playback from the media player
        /// </summary>
        public static bool ExternalMusic = false;
        #endregion

        #region Public Methods ================================================
        /// <summary>
        /// Prepare for use
        /// </summary>
        /// <param name="Owner">The game owning this component</param>
        /// <param name="EffectsFileNameAndPath">Sound effect list file location</param>
        /// <param name="TracksFileNameAndPath">Music effect list file location</param>
        public static void Initialise(Game Owner, string EffectsFileNameAndPath, string TracksFileNameAndPath)
        {
            // Initialize sound effect storage
            _Owner = Owner;
            _SoundsList = FileHandler.LoadLocalTextFile(EffectsFileNameAndPath).ListToDictionary();
            _Sounds = new Dictionary<string, AudioEffect>();

            // Initialize media storage
            _TunesList = FileHandler.LoadLocalTextFile(TracksFileNameAndPath).ListToDictionary();
            _Tunes = new Dictionary<string, Song>();

            // Set default volumes
            _SoundVolume = 1; _BaseSoundVolume = 1;
            _BaseMusicVolume = 1;

            // Reset muting
            _SelectiveMuteOn = false;

            // Set flags
            PCAndZune = false;
            ExternalMusic = false;
        }

        /// <summary>
        /// Cleanup responsibilities
        /// </summary>
        public static void Dispose()
        {
            // Dispose of all loaded sounds
            foreach (KeyValuePair<string, AudioEffect> pair in _Sounds)
            {
                if (pair.Value.Instance != null) pair.Value.Instance.Dispose();
                if (pair.Value.Effect != null) pair.Value.Effect.Dispose();
            }

            // Dispose of all loaded music
            foreach (KeyValuePair<string, Song> pair in _Tunes) if (pair.Value != null) pair.Value.Dispose();
        }

        /// <summary>
        /// Add a new sound to those available.
        /// </summary>
        /// <param name="SoundName">Chosen name by which to refer to the sound.</param>
        /// <param name="FileName">The sound file's location.</param>
        /// <param name="Mutable">Is this sound mutable?</param>
        public static void AddSound(string SoundName, string FileName, bool Mutable)
        {
            AddSound(SoundName, FileName, Mutable, false, false);
        }

        /// <summary>
        /// Add a new sound to those available.
        /// </summary>
        /// <param name="SoundName">Chosen name by which to refer to the sound.</param>
        /// <param name="FileName">The sound file's location.</param>
        /// <param name="Mutable">Is this sound mutable?</param>
        /// <param name="AllowMultipleInstances">Does the effect wait until ready, or layer?</param>
        /// <param name="Looped">Is this a looped effect?</param>
        public static void AddSound(string SoundName, string FileName, bool Mutable, bool AllowMultipleInstances, bool Looped)
        {
            // Declare temporary sound reference
            Stream SoundDataStream;

            // Load sound into stream, pass reference to sound creation, then flush local stream
            SoundDataStream = TitleContainer.OpenStream(FileName);
            // A name that is already registered makes Dictionary.Add throw. The stream is closed
            // only after FromStream has read it.
            _Sounds.Add(SoundName, new AudioEffect(SoundEffect.FromStream(SoundDataStream), Mutable, AllowMultipleInstances, Looped));
            SoundDataStream.Close();
        }

        /// <summary>
        /// Begin playback of a specific sound.
        /// </summary>
        /// <param name="SoundName">The designated reference name for the sound.</param>
        public static SoundEffectInstance PlaySound(string SoundName)
        {
            // Create a fresh instance if required
            if (_Sounds[SoundName].AllowMultipleInstances)
            {
                // A layered effect gets a fresh instance per call. Earlier instances play on
                // unreferenced, so EndLoopedSound stops only the latest one.
                _Sounds[SoundName].Instance = _Sounds[SoundName].Effect.CreateInstance();
                _Sounds[SoundName].Instance.IsLooped = _Sounds[SoundName].IsLooped;
            }

            _Sounds[SoundName].Instance.Volume = 0;
            // Under selective mute, effects flagged SelectivelyMutable play at 0. All others keep
            // the effect volume.
            if (!_SelectiveMuteOn || !_Sounds[SoundName].SelectivelyMutable)
                _Sounds[SoundName].Instance.Volume = Math.Max(_SoundVolume, 0.0001f);
            else _Sounds[SoundName].Instance.Volume = 0;


            _Sounds[SoundName].Instance.Play();

            return _Sounds[SoundName].Instance;
        }

        /// <summary>
        /// Stops playing a looped sound
        /// </summary>
        /// <param name="SoundName">The designated reference name for the sound.</param>
        public static void EndLoopedSound(string SoundName)
        {
            _Sounds[SoundName].Instance.Stop();
        }

        /// <summary>
        /// Advance loading the next sound effect from the background.
        /// </summary>
        public static void LoadNextEffect()
        {
            // One entry is loaded per call, so loading can be spread across frames until
            // EffectsLoaded is true.
            if (!EffectsLoaded)
            {
                // Temporary holding variables. Set default values.
                string Content = ""; bool CanMute = true, Looped = false, Multiple = false;
                // Retrieve next sound that has not yet been loaded
                KeyValuePair<string, string> NextPair = _SoundsList.ElementAt(_Sounds.Count);
                // Extract information from the dictionary, stepping when the identifier is found
                for (int i = 0; i < NextPair.Value.Split('|').Length; i++)
                    switch (i)
                    {
                        // Entry value format is "file|mute|multiple|loop". Missing fields keep
                        // their defaults: mutable, single instance, not looped. A flag is on when
                        // it starts with "y" in any case. For example, "laser|N|yes" gives CanMute
                        // false, Multiple true, Looped false.
                        case 0: Content = NextPair.Value.Split('|')[0]; break;
                        case 1: CanMute = NextPair.Value.Split('|')[1].ToLower().StartsWith("y"); break;
                        case 2: Multiple = NextPair.Value.Split('|')[2].ToLower().StartsWith("y"); break;
                        case 3: Looped = NextPair.Value.Split('|')[3].ToLower().StartsWith("y"); break;
                    }
                // Pass through sound loading
                AddSound(NextPair.Key, Content, CanMute, Multiple, Looped);
            }
        }

        /// <summary>
        /// Add a new tune to those available.
        /// </summary>
        /// <param name="TuneName">Chosen name by which to refer to the track.</param>
        /// <param name="FileName">The tune's location.</param>
        public static void AddTune(string TuneName, string FileName)
        {
            // Unlike sounds, tunes go through the game's ContentManager, so the value is a content
            // asset name rather than a file path.
            _Tunes.Add(TuneName, _Owner.Content.Load<Song>(FileName));
        }

        /// <summary>
        /// Instructs Xna's media player to play a new track.
        /// </summary>
        /// <param name="BankName">The designated name for the track to be played.</param>
        /// <param name="Repeating">Whether the track should loop.</param>
        public static void PlayTune(string BankName, bool Repeating)
        {
            // While PCAndZune or ExternalMusic is set, the request is dropped, not queued.
            if (!PCAndZune && !ExternalMusic)
            { 
                MediaPlayer.IsRepeating = Repeating;
                MediaPlayer.Volume = Math.Max(_BaseMusicVolume, 0.0001f);
                MediaPlayer.Play(_Tunes[BankName]);
            }
        }

        /// <summary>
        /// Reverses the current state of playback.
        /// </summary>
        public static void TuneTogglePause()
        {
            if (!PCAndZune && !ExternalMusic)
            {
                // A stopped player is left stopped.
                if (MediaPlayer.State == MediaState.Playing) MediaPlayer.Pause();
                else if (MediaPlayer.State == MediaState.Paused) MediaPlayer.Resume();
            }
        }

        /// <summary>
        /// Instructs Xna's media player to stop playback immediately.
        /// </summary>
        public static void StopTune()
        {
            if (!PCAndZune && !ExternalMusic) MediaPlayer.Stop();
        }

        /// <summary>
        /// Advance loading the next tune from the background.
        /// </summary>
        public static void LoadNextTrack()
        {
            if (!MusicLoaded)
            {
                KeyValuePair<string, string> NextPair = _TunesList.ElementAt(_Tunes.Count);
                // Same positional rule as effects: _Tunes.Count is the index of the next entry.
                AddTune(NextPair.Key, NextPair.Value);
            }
        }
        #endregion

        #region Muting Methods ================================================
        /// <summary>
        /// Mute all playback.
        /// </summary>
        public static void Mute()
        {
            // Only later PlaySound calls pick up the zero volume. Instances already playing keep
            // their volume.
            _SoundVolume = 0;
            if (!PCAndZune && !ExternalMusic) MediaPlayer.IsMuted = true;
        }

        /// <summary>
        /// Allow certain SFX to remain while in a muted state. Undone by Unmute().
        /// </summary>
        public static void SelectiveMute() { _SelectiveMuteOn = true; }

        /// <summary>
        /// End muting and selective muting, restoring audio.
        /// </summary>
        public static void Unmute()
        {
            // Restores whatever SoundVolume last set, and clears selective mute too.
            _SoundVolume = _BaseSoundVolume;
            _SelectiveMuteOn = false;
            if (!PCAndZune && !ExternalMusic) MediaPlayer.IsMuted = false;
        }

        /// <summary>
        /// Reset to false again by Initialise.
        /// </summary>
        private static bool _SelectiveMuteOn = false; // Selective mute status
        #endregion

        #region External Music ================================================
        /// <summary>
        /// External music callback method.
        /// </summary>
        /// <param name="Result">The triggering asynchronous result.</param>
        public static void HandleAlreadyPlaying(IAsyncResult Result)
        {
            // Null when the box is dismissed without a button. That matches neither constant, so
            // it falls through to keeping the external music.
            int? ButtonIndex = Guide.EndShowMessageBox(Result);  // Get the button chosen

            if (ButtonIndex == MusicStopButton)
            {
                MediaPlayer.Stop(); // Stop external music playback
            }
            else if (ButtonIndex == GameExitButton) _Owner.Exit(); // Exit the game
            else
            {
                ExternalMusic = true; // Possession of music playback relinquished
                // MusicVolume also reads 0 from now on. StopExternalMusic does not restore it, so
                // later tunes play at the 0.0001 floor until MusicVolume is set again.
                _BaseMusicVolume = 0; // Any track intended to play will not have its volume updated from 0
            }
        }

        /// <summary>
        /// Halt external music playback and recommence with tunes triggered by this class.
        /// </summary>
        public static void StopExternalMusic()
        {
            MediaPlayer.Stop();
            ExternalMusic = false;
        }
        #endregion
    }
}
