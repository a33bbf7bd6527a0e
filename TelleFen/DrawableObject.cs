using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace TelleFen
{
    /// <summary>
    /// Base Class for creating spritesheet-driven Entities
    /// </summary>
    public class DrawableObject : StoreableObject
    {
        #region Fields
        protected string _SourceTexture;
        protected Scene _Owner;
        protected Rectangle _SourceRect;
        protected Point _FrameSize;
        protected Vector2 _Origin;
        protected int _Layer;
        #endregion
        #region Properties
        public Point FrameSize { get { return _FrameSize; } }
        /// <summary>
        /// This is the number of whole frames in the texture, one more than the highest usable
        /// FrameNo. For example, a 256-wide texture with 64-pixel frames gives 4, so frames 0 to 3.
        /// </summary>
        public int LastFrame { get { return TextureHandler.Textures[_SourceTexture].Bounds.Width / _FrameSize.X; } }
        #endregion

        #region Variables
        public Vector2 Position;
        public Vector2 ScrollOffset;
        public float Rotation;
        public float Scale;
        public int FrameNo;
        public Color Fade;
        public float Depth;
        public bool Visible;
        #endregion

        #region Constructors
        public DrawableObject(Scene Owner)
            : this(Owner, "", "")
        {
        }
        public DrawableObject(Scene Owner, string ObjectName, string CollectionName)
            : base(ObjectName, CollectionName)
        {
            _Owner = Owner;
            _SourceRect = new Rectangle();
            Position = Vector2.Zero;
            Rotation = 0f;
            Scale = 1f;
            FrameNo = 0;
            Fade = Color.White;
            Depth = 0.5f;
            ScrollOffset = Vector2.Zero;
            // Objects start hidden, which also marks them as free for GetFirstAvailable and
            // GetRandomAvailable.
            Visible = false;
        }
        #endregion

        #region Minor Methods
        /// <summary>
        /// Draws this Drawable onto the specified layer, using SpriteEffects.None
        /// </summary>
        public virtual void Draw(int LayerIndex)
        {
            Draw(LayerIndex, SpriteEffects.None);
        }
        /// <summary>
        /// Draws this Drawable onto the specified layer, using the specified style
        /// </summary>
        public virtual void Draw(int LayerIndex, SpriteEffects Style)
        {
            // Callers pass every layer in turn, and each object draws only on its own layer.
            if ((LayerIndex == _Layer) && (Visible))
            {
                // Frames lie in a single row starting at x = 0. FrameNo 2 with 64-pixel frames
                // reads from x = 128.
                _SourceRect.X = FrameNo * _FrameSize.X;
                _SourceRect.Y = 0;
                // ScrollOffset is subtracted from the position. The origin is the frame centre, so
                // Position is the sprite's centre and rotation and scale pivot there.
                _Owner.SpriteRenderer.Draw(TextureHandler.Textures[_SourceTexture], Position - ScrollOffset, _SourceRect, Fade, Rotation, _Origin, Scale, Style, Depth);
            }
        }
        /// <summary>
        /// Deactivates this Drawable
        /// </summary>
        public virtual void Reset()
        {
            Visible = false;
        }
        /// <summary>
        /// Gets all fields of this object ready for serialization
        /// </summary>
        public override void PrepareForStorage()
        {
            base.PrepareForStorage();

            // Each key here must match a key and type read back in RecoverFromRestore. The colour
            // is kept as four separate bytes.
            AddStoredSetting("LPD_XPos", Position.X);
            AddStoredSetting("LPD_YPos", Position.Y);
            AddStoredSetting("LPD_XScroll", ScrollOffset.X);
            AddStoredSetting("LPD_YScroll", ScrollOffset.Y);
            AddStoredSetting("LPD_Rotation", Rotation);
            AddStoredSetting("LPD_Scale", Scale);
            AddStoredSetting("LPD_Frame", FrameNo);
            AddStoredSetting("LPD_FadeR", Fade.R);
            AddStoredSetting("LPD_FadeG", Fade.G);
            AddStoredSetting("LPD_FadeB", Fade.B);
            AddStoredSetting("LPD_FadeA", Fade.A);
            AddStoredSetting("LPD_Depth", Depth);
            AddStoredSetting("LPD_Visible", Visible);
        }
        /// <summary>
        /// Restores the fields of this object from deserialized values
        /// </summary>
        public override void RecoverFromRestore()
        {
            base.RecoverFromRestore();

            // The base class restores its own values first, mirroring the order in
            // PrepareForStorage.
            Position.X = GetStoredSetting<float>("LPD_XPos");
            Position.Y = GetStoredSetting<float>("LPD_YPos");
            ScrollOffset.X = GetStoredSetting<float>("LPD_XScroll");
            ScrollOffset.Y = GetStoredSetting<float>("LPD_YScroll");
            Rotation = GetStoredSetting<float>("LPD_Rotation");
            Scale = GetStoredSetting<float>("LPD_Scale");
            FrameNo = GetStoredSetting<int>("LPD_Frame");
            Fade = new Color(GetStoredSetting<byte>("LPD_FadeR"), GetStoredSetting<byte>("LPD_FadeG"), GetStoredSetting<byte>("LPD_FadeB"), GetStoredSetting<byte>("LPD_FadeA"));
            Depth = GetStoredSetting<float>("LPD_Depth");
            Visible = GetStoredSetting<bool>("LPD_Visible");
        }
        /// <summary>
        /// Specifies which Texture this object should use, and on which layer
        /// </summary>
        public virtual void SetTexture(string SourceName, int Layer)
        {
            // Uses the whole texture as a single frame.
            SetTexture(SourceName, TextureHandler.Textures[SourceName].Width, TextureHandler.Textures[SourceName].Height, Layer);
        }
        /// <summary>
        /// Specifies which Texture this object should use, and on which layer
        /// </summary>
        public void SetTexture(string SourceName, int Width, int Height, int Layer)
        {
            _SourceTexture = SourceName;
            _FrameSize = new Point(Width, Height);
            _SourceRect.Width = Width;
            _SourceRect.Height = Height;
            _Layer = Layer;
            // Origin is the frame centre, so later size changes must go through SetTexture to keep
            // it in step.
            _Origin = new Vector2(Width * 0.5f, Height * 0.5f);
        }
        #endregion
        #region Static Methods
        /// <summary>
        /// Returns the index of the first available DrawableObject in the passed-in array.
        /// Returns a -1 if none are available.
        /// </summary>
        public static int GetFirstAvailable(DrawableObject[] ListToCheck)
        {
            // Stays -1 when every entry is Visible or the array is empty.
            int available = -1;

            for (int i = 0; i < ListToCheck.Length; i++)
            {
                if (!ListToCheck[i].Visible)
                {
                    available = i;
                    break;
                }
            }

            return available;
        }
        /// <summary>
        /// Returns the index of a random available DrawableObject in the passed-in array.
        /// Returns a -1 if none are available.
        /// </summary>
        public static int GetRandomAvailable(DrawableObject[] ListToGetFrom)
        {
            List<int> Available = new List<int>();

            for (int i = 0; i < ListToGetFrom.Length; i++)
                if (!ListToGetFrom[i].Visible)
                    Available.Add(i);

            if (Available.Count > 0)
                return Available[Utility.GetNextRandom(Available.Count)];
            else
                return -1;
        }
        /// <summary>
        /// Draws all the Drawables in the array into the specified layer.
        /// </summary>
        public static void DrawList(DrawableObject[] ListToDraw, int LayerIndex)
        {
            for (int i = 0; i < ListToDraw.Length; i++)
                ListToDraw[i].Draw(LayerIndex);
        }
        /// <summary>
        /// Disables all of the Drawables in the array.
        /// </summary>
        public static void ResetList(DrawableObject[] ListToReset)
        {
            for (int i = 0; i < ListToReset.Length; i++)
                ListToReset[i].Reset();
        }
        #endregion
    }
}
