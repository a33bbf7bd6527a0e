using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TelleFen
{
    /// <summary>
    /// Registers the game's scenes and runs one at a time, letting the running scene exit before the next starts.
    /// </summary>
    public class SceneHandler : GameComponent
    {
        #region Attributes ====================================================
        private Dictionary<string, Scene> _Scenes;
        private Scene _RunningScene;
        private string _NextSceneName;
        #endregion

        #region Properties ====================================================
        /// <summary>
        /// The scene that runs now, or is exiting.
        /// </summary>
        public Scene RunningScene { get { return _RunningScene; } }

        public bool DisplayDiagnostics
        {
            // Reaches only the scenes registered at the time it is set.
            set { foreach (Scene Registered in _Scenes.Values) Registered.DisplayDiagnostics = value; }
        }
        #endregion

        #region Methods =======================================================
        public SceneHandler(Game Owner)
            : base(Owner)
        {
            _Scenes = new Dictionary<string, Scene>();
            _RunningScene = null;
            _NextSceneName = null;
        }

        /// <summary>
        /// Register a scene, hidden and disabled until it is activated.
        /// </summary>
        public void AddScene(string SceneName, Scene ToAdd)
        {
            ToAdd.Enabled = false;
            ToAdd.Visible = false;
            // A duplicate name throws ArgumentException. Adding the scene to Game.Components is
            // what makes XNA call its Update and Draw once enabled.
            _Scenes.Add(SceneName, ToAdd);
            Game.Components.Add(ToAdd);
        }

        /// <summary>
        /// Give every scene the font loaded from the given asset.
        /// </summary>
        public void SetFont(string AssetName)
        {
            SpriteFont Font = Game.Content.Load<SpriteFont>(AssetName);
            foreach (Scene Registered in _Scenes.Values) Registered.Font = Font;
        }

        /// <summary>
        /// Give one scene the font loaded from the given asset.
        /// </summary>
        public void SetFont(string SceneName, string AssetName)
        {
            _Scenes[SceneName].Font = Game.Content.Load<SpriteFont>(AssetName);
        }

        /// <summary>
        /// Set the texture and tint every scene fades through.
        /// </summary>
        public void SetFader(Texture2D Source, Color Tint)
        {
            // Scenes added after this call keep their own fader settings.
            foreach (Scene Registered in _Scenes.Values)
            {
                Registered.FaderSource = Source;
                Registered.FaderTint = Tint;
            }
        }

        /// <summary>
        /// Let every scene prepare what it needs once loading is done.
        /// </summary>
        public void CompleteInitialization()
        {
            foreach (Scene Registered in _Scenes.Values) Registered.CompleteInitialization();
        }

        /// <summary>
        /// Exit the running scene, then activate the named one.
        /// </summary>
        public void ActivateScene(string SceneName)
        {
            // Only the latest request is kept. A second call before the swap replaces the stored
            // name without deactivating again.
            _NextSceneName = SceneName;
            if (_RunningScene != null && (_RunningScene.Status == Scene.SceneStatus.Starting || _RunningScene.Status == Scene.SceneStatus.Running))
                _RunningScene.Deactivate();
        }

        public override void Update(GameTime gameTime)
        {
            // The swap waits for Exited, so the old scene's fade-out finishes before the new
            // scene's Activate runs. With no running scene, the swap happens on the next update.
            if (_NextSceneName != null && (_RunningScene == null || _RunningScene.Status == Scene.SceneStatus.Exited))
            {
                if (_RunningScene != null) _RunningScene.AcknowledgeExit();
                // An unregistered name throws KeyNotFoundException here, at swap time, not in
                // ActivateScene.
                _RunningScene = _Scenes[_NextSceneName];
                _NextSceneName = null;
                _RunningScene.Activate();
            }

            base.Update(gameTime);
        }
        #endregion
    }
}
