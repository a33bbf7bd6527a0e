/*
 * Draws one source region of a texture stretched to fixed dimensions at a position relative to the
 * dialog, with its tint scaled by the master fade.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TelleFen
{
    public class DialogImage : DialogItem
    {
        #region Fields
        Texture2D _Source;
        protected Point _Dimensions;
        Rectangle _Area;
        #endregion
        #region Constructors
        public DialogImage(Texture2D Source, Vector2 Position, Color Tint, float Depth, Rectangle Area, Point Dimensions, bool StartsVisible)
            : base(Position, Tint, Depth, StartsVisible)
        {
            _Source = Source;
            _Dimensions = Dimensions;
            _Area = Area;
        }
        #endregion
        #region Methods
        public override void Draw(SpriteBatch Renderer, Vector2 DialogPosition, float MasterFade)
        {
            // The destination size comes from _Dimensions, so _Area is scaled to fit it; the
            // position is truncated to whole pixels.
            Renderer.Draw(_Source, new Rectangle((int)(_RelativePosition.X + DialogPosition.X), (int)(_RelativePosition.Y + DialogPosition.Y), _Dimensions.X, _Dimensions.Y), _Area, FadedTint(MasterFade), 0f, Vector2.Zero, SpriteEffects.None, _Depth);
        }
        #endregion
    }
}
