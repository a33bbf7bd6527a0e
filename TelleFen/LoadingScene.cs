/*
 * Shows a loading screen: a centred caption, a spinning icon and "Loading..." text, while its
 * Update loads game assets one per update. After a fixed delay it works through textures, then
 * sound effects, then music, asking TextureHandler and AudioHandler to load the next item until
 * each reports it is complete. When all three phases finish it completes the scene manager's
 * initialization and activates the game's starting scene. Draw renders its sprites in one batch
 * and then calls the base Draw, so any fader overlay or diagnostics go on top.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TelleFen
{
    public class LoadingScene:Scene
    {
        /// <summary>
        /// Number of updates to wait before loading begins, so the screen appears before the
        /// loading work starts.
        /// </summary>
        private const int UpdatesToLoadStart = 40;
        private const float SpinnerAngleStepSize = 0.15f;

        /// <summary>
        /// Loading phases run in declaration order; Done stops all further loading work.
        /// </summary>
        private enum Loading {Textures, SoundEffects, Music, Done};

        private Texture2D _CaptionSource;
        private Texture2D _IconSource;
        private int _UpdatesToLoadStart;

        private float _SpinnerAngle;
        private Loading _LoadingType;

        public LoadingScene(GameWrapper Owner, Texture2D LogoSource, Texture2D SpinnerSource) : base(Owner)
        {
            _CaptionSource = LogoSource;
            _IconSource = SpinnerSource;
            _LoadingType = Loading.Textures;
            _SpinnerAngle = 0;
            _UpdatesToLoadStart = UpdatesToLoadStart;
        }

        public override void Update(GameTime gameTime)
        {
            // The spinner turns every update, even during loading, because each update loads only
            // one asset.
            _SpinnerAngle += SpinnerAngleStepSize;

            base.Update(gameTime);

            // The counter drops every update and the Max only clamps the compared value. From 40
            // it reaches 0 on the 40th update, so loading begins then and continues on every later
            // update until Done.
            if(Math.Max(--_UpdatesToLoadStart,0) < 1 && _LoadingType != Loading.Done)
            {
                // Each case either loads one more item or, once its handler reports complete,
                // moves to the next phase; a phase change costs one extra update.
                switch(_LoadingType)
                {
                    case Loading.Textures:
                        if(TextureHandler.LoadComplete) _LoadingType = Loading.SoundEffects; 
                            else TextureHandler.LoadNextTexture();                                                                                    
                        break;

                    case Loading.SoundEffects:
                        if(AudioHandler.EffectsLoaded) _LoadingType = Loading.Music;
                            else AudioHandler.LoadNextEffect();
                        break;

                    case Loading.Music:
                        if(AudioHandler.MusicLoaded) _LoadingType = Loading.Done;
                            else AudioHandler.LoadNextTrack();
                        break;
                }

                // Reaching Done makes the outer condition false from then on, so initialization
                // and scene activation happen once.
                if(_LoadingType == Loading.Done)
                {
                    _Owner.SceneManager.CompleteInitialization();
                    // once finished, activate the starting scene
                    _Owner.SceneManager.ActivateScene(_Owner.StartingSceneName);                    
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {            
            SpriteRenderer.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);

            // Caption is centred horizontally with its top at y=160, drawn at depth 0.
            SpriteRenderer.Draw(_CaptionSource,new Rectangle((Constants.ScreenWidth-_CaptionSource.Width)/2,160,
                _CaptionSource.Width,_CaptionSource.Height),_CaptionSource.Bounds,
                new Color(255,255,255),0,Vector2.Zero,SpriteEffects.None,0f);

            // The origin at the icon's centre makes it rotate in place around (ScreenWidth/2,
            // 350).
            SpriteRenderer.Draw(_IconSource,new Vector2(Constants.ScreenWidth/2.0f,350),null,
                new Color(255,255,255),_SpinnerAngle,
                new Vector2(_IconSource.Width,_IconSource.Height)/2.0f,1.0f,SpriteEffects.None,0.4f);

            // Text is centred on the same point as the spinner; under BackToFront sorting its 0.5
            // depth puts it behind the spinner at 0.4.
            SpriteRenderer.DrawString(Font,"Loading...",new Vector2(Constants.ScreenWidth/2.0f,350),
                new Color(255,255,255),0,Font.MeasureString("Loading...")/2f,1.0f,SpriteEffects.None,0.5f);

            SpriteRenderer.End();

            base.Draw(gameTime);
        }
    }
}
