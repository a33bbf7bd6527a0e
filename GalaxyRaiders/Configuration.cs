/*
 * Holds the player's sound and control settings. The constructor fills in defaults and then loads
 * the saved collection if its file exists, so saved values replace the defaults through
 * RecoverFromRestore. Store writes the current values back. The keys used in PrepareForStorage and
 * RecoverFromRestore must match one for one.
 */
using System;
using Microsoft.Xna.Framework;
using TelleFen;

namespace GalaxyRaiders
{
    public class Configuration : StoreableObject
    {
        #region Constants

        public const bool DiagnosticsOn = false;
        public const bool DemoMode      = true;

        public const string ConfigFileName = "Tellenex_Raiders_Config";
        public const string ResumeFileName = "Tellenex_Raiders_GameState";
        public const string ScoreFileName = "Tellenex_Raiders_ScoreTemp";

        public const string MusicTrackReferenceFile = "Content\\Text Files\\References\\MusicTracks.txt";
        public const string SoundEffectsReferenceFile = "Content\\Text Files\\References\\SoundEffects.txt";
        public const string TexturesReferenceFile = "Content\\Text Files\\References\\Textures.txt";

        public const string InstructionsFile = "Content\\Text Files\\Instructions.txt";
        public const string AboutFile = "Content\\Text Files\\About.txt";

        private const bool DropConfiguration = false;
        
        #endregion
        #region Editable Parameters

        public bool SoundEffectsOn { get; set; }

        public Controller.Method ControlMethod { get; set; }
        public float AccelerometerSensitivity { get; set; }
        public Vector3 AccelerometerZeroPoint { get; set; }

        #endregion
        #region Initialize

        public Configuration()
            : base("Config", "Tellenex_Raiders_Config")
        {
            InitializeFromDefaults();
            Restore();
        }

        private void InitializeFromDefaults()
        {
            SoundEffectsOn = true;

            ControlMethod = Controller.Method.RightHandVirtualStick;
            AccelerometerSensitivity = 50;
            // The default zero point is (-1,-1,-1), but after a restore only X survives, because Y
            // and Z come back as 0.
            AccelerometerZeroPoint = -Vector3.One;
        }

        #endregion
        #region Save and Restore

        public override void PrepareForStorage()
        {
            base.PrepareForStorage();

            AddStoredSetting("SFXOn", SoundEffectsOn);
            // Stored as an int. Any int casts back to Controller.Method without error, and a value
            // outside its three members matches no case in Controller.Reset.
            AddStoredSetting("Controls", Convert.ToInt32(ControlMethod));
            AddStoredSetting("TiltX", AccelerometerZeroPoint.X);
            AddStoredSetting("TiltSense", AccelerometerSensitivity);
        }

        public override void RecoverFromRestore()
        {
            base.RecoverFromRestore();

            SoundEffectsOn = GetStoredSetting<bool>("SFXOn");
            ControlMethod = (Controller.Method)GetStoredSetting<int>("Controls");
            AccelerometerZeroPoint = new Vector3(GetStoredSetting<float>("TiltX"), 0, 0);
            AccelerometerSensitivity = GetStoredSetting<float>("TiltSense");
        }

        public void Store()
        {
            FileHandler.StoreCollectionAsFile(ConfigFileName, ConfigFileName);
        }

        private void Restore()
        {
            if (FileHandler.FileExists(ConfigFileName))
            {
                FileHandler.RestoreCollectionFromFile(ConfigFileName, ConfigFileName);
            }

            // Volume follows the flag whether it came from the defaults or the file, so muting
            // applies at construction. Changing SoundEffectsOn later does not alter the volume
            // here.
            if (SoundEffectsOn) { AudioHandler.SoundVolume = 1.0f; }
            else                { AudioHandler.SoundVolume = 0.0f; }
        }
        #endregion
    }
}
