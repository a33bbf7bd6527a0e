/*
 * Sound-effects page of the options dialog. Initialize adds overlapping On and Off captions and
 * two buttons, Activate sets their fades from Config, and a button touch updates Config, the
 * global sound volume and the display. Config must be assigned before Activate or any touch,
 * because both read it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using TelleFen;

namespace GalaxyRaiders
{
    public class SoundOptionsDialog : Tellenex.ArcadeCollection.OptionsDialogBase
    {
        public Configuration Config   {   get;  set;  }

        public SoundOptionsDialog(Scene Owner, CloseHandler CloseAction)
            : base(Owner, CloseAction)
        {
            // No code required specifically for this constructor at present
        }

        public void Initialize(Texture2D Background, Texture2D ButtonSource, SpriteFont Font)
        {
            // Initiate the base dialog
            base.Initialize(Background, Font, "Sound");

            // Add the captions required specifically for this derived dialog.         
            AddCaption("SoundLabel", Font, "Sound Effects:", new Vector2(25.0f, 240.0f), Color.White, 1, 0.5f, DialogText.Alignment.Left, true);
            // Shares a position and right alignment with OffLabel. Activate and the handler fade
            // in only one of the two, so they read as one status label.
            AddCaption("OnLabel", Font, "On", new Vector2(Constants.ScreenWidth - 25, 240.0f), Color.White, 1, 0.5f, DialogText.Alignment.Right, false);
            AddCaption("OffLabel", Font, "Off", new Vector2(Constants.ScreenWidth - 25, 240.0f), Color.White, 1, 0.5f, DialogText.Alignment.Right, false);

            // Add the buttons required specifically for this derived dialog.
            AddButton("OnButton", HandleButtonTouch, ButtonSource, Color.White, Font, "Effects On", Color.Black, new Vector2(25.0f, 300.0f), 0.5f, false);
            AddButton("OffButton", HandleButtonTouch, ButtonSource, Color.White, Font, "Effects Off", Color.Black, new Vector2(Constants.ScreenWidth - 145.0f, 300.0f), 0.5f, false);
        }

        public override void Activate()
        {
            // Call the base-class activation first
            base.Activate();

            // Determine which buttons are currently inactive depending on the configuration.
            if (Config.SoundEffectsOn)
            {
                // Sets the opening state at once: the button for the current setting is half faded
                // and only the matching caption is visible.
                Buttons["OnButton"].Fade = 0.5f;
                Buttons["OffButton"].Fade = 1.0f;
                Captions["OnLabel"].Fade = 1.0f;
                Captions["OffLabel"].Fade = 0;
            }
            else
            {
                Buttons["OnButton"].Fade = 1.0f;
                Buttons["OffButton"].Fade = 0.5f;
                Captions["OnLabel"].Fade = 0;
                Captions["OffLabel"].Fade = 1.0f;
            }
        }

        /// <summary>
        /// The cases match the display text given to AddButton, not the keys OnButton and
        /// OffButton, so changing that text means changing these cases. Any other string does
        /// nothing.
        /// </summary>
        protected override void HandleButtonTouch(string ButtonPressed)
        {
            switch (ButtonPressed)
            {
                case "Effects On":
                    Config.SoundEffectsOn = true;
                    // The volume switches to full or silent at once. The controls then move over
                    // 0.1 through Dim, Show and Hide toward the layout Activate sets directly.
                    AudioHandler.SoundVolume = 1.0f;
                    Buttons["OnButton"].Dim(0.1f);
                    Buttons["OffButton"].Show(0.1f);
                    Captions["OnLabel"].Show(0.1f);
                    Captions["OffLabel"].Hide(0.1f);
                    break;
                case "Effects Off":
                    Config.SoundEffectsOn = false;
                    AudioHandler.SoundVolume = 0.0f;
                    Buttons["OnButton"].Show(0.1f);
                    Buttons["OffButton"].Dim(0.1f);
                    Captions["OnLabel"].Hide(0.1f);
                    Captions["OffLabel"].Show(0.1f);
                    break;
            }
        }
    }
}
