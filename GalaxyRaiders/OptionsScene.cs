/*
 * Hosts the options menu as a set of named dialogs, with the main menu as the hub: choosing an
 * entry there opens the matching sub-dialog, and closing any sub-dialog returns to the main menu.
 * The constructor registers every dialog under a string key, and CompleteInitialization looks each
 * one up by that key to give it textures, font and configuration. Every dialog reports its closing
 * through the same callback. The back button either closes the current sub-dialog or, from the
 * main menu, leaves for the title scene.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;
using TelleFen;
using Tellenex.ArcadeCollection;

namespace GalaxyRaiders
{
    public class OptionsScene : AdminScene
    {
        public OptionsScene(ArcadeGame Owner)
            : base(Owner)
        {
            // These keys must match the lookups in CompleteInitialization and the ActivateDialog
            // calls in CompleteDialogClose; a mismatched key throws when the dictionary is read,
            // and a dialog of another type makes the as-cast there return null.
            AddDialog("MainMenu", new MainMenuDialog(this, CompleteDialogClose));
            AddDialog("ControlMenu", new ControlOptionsDialog(this, CompleteDialogClose));
            AddDialog("SoundMenu", new SoundOptionsDialog(this, CompleteDialogClose));
            AddDialog("ClearLocalScoresMenu", new ClearLocalScoresDialog(this, CompleteDialogClose));
            AddDialog("HowToPlayDialog", new HowToPlayDialog(this, CompleteDialogClose));
            AddDialog("AboutDialog", new TextFromFileDialog(this, CompleteDialogClose));

            InitialDialog = "MainMenu";
        }

        /// <summary>
        /// Scene visuals and the exit target are set before the base call at the end, and every
        /// dialog is initialized before the loop applies the button touch sound to all of them.
        /// </summary>
        public override void CompleteInitialization()
        {
            BackgroundSource = TextureHandler.WhitePixel;
            BackgroundTint = new Color(0f, 0.29f, 0.5f, 1f);
            LogoSource = TextureHandler.Textures["LACC_OptionsLogo"];
            ExitScene = "TitleScene";

            (_Dialogs["MainMenu"] as MainMenuDialog).CreditManager = CreditManager;
            (_Dialogs["MainMenu"] as MainMenuDialog).Initialize(TextureHandler.WhitePixel, TextureHandler.Textures["LACC_Button"], Font);

            (_Dialogs["ControlMenu"] as ControlOptionsDialog).Config = Game.Services.GetService(typeof(Configuration)) as Configuration;
            (_Dialogs["ControlMenu"] as ControlOptionsDialog).Initialize( TextureHandler.WhitePixel, TextureHandler.Textures["LACC_Button"], Font);
            
            (_Dialogs["SoundMenu"] as SoundOptionsDialog).Config = Game.Services.GetService(typeof(Configuration)) as Configuration;
            (_Dialogs["SoundMenu"] as SoundOptionsDialog).Initialize(TextureHandler.WhitePixel, TextureHandler.Textures["LACC_Button"], Font);

            (_Dialogs["ClearLocalScoresMenu"] as ClearLocalScoresDialog).Initialize(TextureHandler.WhitePixel, TextureHandler.Textures["LACC_Button"], Font);

            (_Dialogs["HowToPlayDialog"] as HowToPlayDialog).Initialize(
                TextureHandler.WhitePixel, TextureHandler.Textures["LACC_Button"], Font, @"Content\Text Files\Instructions.txt");

            (_Dialogs["AboutDialog"] as TextFromFileDialog).Initialize(
                TextureHandler.WhitePixel, TextureHandler.Textures["LACC_Button"], Font, "About the Collection", @"Content\Text Files\About.txt",
                new Vector2(10f, 75f));

            foreach (KeyValuePair<string, Dialog> NamedDialog in _Dialogs)
                NamedDialog.Value.SetButtonTouchSound("LACC_Button");

            base.CompleteInitialization();
        }

        public override void Update(GameTime gameTime)
        {
            // Back is handled only while the scene is running. From the main menu it switches to
            // the exit scene; otherwise it closes the open dialog with the SYS_BackButton label
            // rather than a button caption.
            if (Input.BackButtonTapped && Status == SceneStatus.Running)
            {
                if (_RunningDialog == "MainMenu")
                    _Owner.SceneManager.ActivateScene(_ExitScene);
                else
                    _Dialogs[_RunningDialog].Deactivate("SYS_BackButton");
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }

        /// <summary>
        /// Configuration is stored on every dialog close, whichever dialog it was, so control and
        /// sound changes are saved as soon as a dialog closes.
        /// </summary>
        private void CompleteDialogClose(string ButtonPressed)
        {
            (Game.Services.GetService(typeof(Configuration)) as Configuration).Store();
            switch (_RunningDialog){
                case "MainMenu":
                    // Labels must match the main menu's button captions exactly; a label not
                    // listed here opens no dialog.
                    switch (ButtonPressed)
                    {
                        case "How To Play":
                            ActivateDialog("HowToPlayDialog");
                            break;
                        case "About the Collection":
                            ActivateDialog("AboutDialog");
                            break;
                        case "Controls":
                            ActivateDialog("ControlMenu");
                            break;
                        case "Sound":
                            ActivateDialog("SoundMenu");
                            break;
                        case "Clear Your Highscores":
                            ActivateDialog("ClearLocalScoresMenu");
                            break;
                        default:
                            break;
                    }
                    break; 
                // Any sub-dialog closing, whatever button closed it, leads back to the main menu.
                default:
                    ActivateDialog("MainMenu");
                    break;    
            }
        }


    }
}
