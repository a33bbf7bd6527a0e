using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TelleFen
{
    /// <summary>
    /// This class stores references to all textures and loads them, one at a time, from the textures list.
    /// </summary>
    public static class TextureHandler
    {
        #region Attributes ====================================================
        static Game _Owner;
        static Dictionary<string, string> _TexturesList;
        #endregion

        #region Properties ====================================================
        /// <summary>
        /// The loaded textures, by name.
        /// </summary>
        public static Dictionary<string, Texture2D> Textures;

        /// <summary>
        /// A single white pixel, made in code so that it is there before loading starts.
        /// </summary>
        public static Texture2D WhitePixel;

        /// <summary>
        /// True when all registered textures have been loaded in; false otherwise.
        /// </summary>
        public static bool LoadComplete { get { return _TexturesList.Count <= Textures.Count; } }
        #endregion

        #region Public Methods ================================================
        /// <summary>
        /// Prepare for use
        /// </summary>
        /// <param name="Owner">The game owning this component</param>
        /// <param name="TexturesFileNameAndPath">Texture list file location</param>
        public static void Initialise(Game Owner, string TexturesFileNameAndPath)
        {
            _Owner = Owner;
            _TexturesList = FileHandler.LoadLocalTextFile(TexturesFileNameAndPath).ListToDictionary();
            Textures = new Dictionary<string, Texture2D>();

            // Made in code so a solid-colour texture exists before any listed texture has loaded.
            WhitePixel = new Texture2D(Owner.GraphicsDevice, 1, 1);
            WhitePixel.SetData(new Color[] { Color.White });
        }

        /// <summary>
        /// Advance loading the next texture from the background.
        /// </summary>
        public static void LoadNextTexture()
        {
            if (!LoadComplete)
            {
                // Textures load in list order, so Textures.Count is also the index of the next
                // entry. This relies on _TexturesList keeping its enumeration order, and it is not
                // changed after Initialise.
                KeyValuePair<string, string> NextPair = _TexturesList.ElementAt(Textures.Count);
                // One texture is loaded per call, so loading can be spread over frames. The stream
                // is closed once the texture is built.
                using (Stream TextureDataStream = TitleContainer.OpenStream(NextPair.Value))
                    Textures.Add(NextPair.Key, Texture2D.FromStream(_Owner.GraphicsDevice, TextureDataStream));
            }
        }
        #endregion
    }
}
