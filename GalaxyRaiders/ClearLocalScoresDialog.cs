/*
 * Builds a yes/no confirmation dialog on the shared options-dialog base. When the player confirms,
 * it deletes the locally stored high score file named Raiders_LocalBoard, and either answer then
 * closes the dialog.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TelleFen;
using Microsoft.Xna.Framework.Input.Touch;
using Tellenex.ArcadeCollection;

namespace GalaxyRaiders
{
    public class ClearLocalScoresDialog : OptionsDialogBase
    {
        public ClearLocalScoresDialog(Scene Owner, CloseHandler CloseAction)
            : base(Owner, CloseAction)
        { }

        public void Initialize(Texture2D Background, Texture2D ButtonSource, SpriteFont Font)
        {
            base.Initialize(Background, Font, "Clear High Scores");

            // Both captions are centred at half the screen width and sit 20 pixels apart
            // vertically.
            AddCaption("ClearLabel1", Font, "Clear High Scores on This Phone?",
                new Vector2(Constants.ScreenWidth / 2f, 240f), Color.White, 1f, 0.5f, DialogText.Alignment.Center, true);
            AddCaption("ClearLabel2", Font, "(Web scores will not be affected)",
                new Vector2(Constants.ScreenWidth / 2f, 260f), Color.White, 1f, 0.5f, DialogText.Alignment.Center, true);
            AddButton("YesButton", HandleButtonTouch, ButtonSource, Color.White, Font, "Yes", Color.Black, 
                new Vector2(25f, 300f), 0.5f, true);
            AddButton("NoButton", HandleButtonTouch, ButtonSource, Color.White, Font, "No", Color.Black,
                new Vector2(Constants.ScreenWidth - 25f - 120f, 300f), 0.5f, true);
        }

        /// <summary>
        /// Only the Yes label deletes the file; No, or any other label, just closes the dialog by
        /// passing an empty string to Deactivate.
        /// </summary>
        protected override void HandleButtonTouch(string ButtonPressed)
        {
            if (ButtonPressed == "Yes")
                FileHandler.DeleteFile("Raiders_LocalBoard");
            Deactivate("");
        }
    }
}
