/*
 * A text item inside a dialog stores a font, string, scale and alignment. It draws the string at
 * its position relative to the dialog, with the tint faded by the master fade. Alignment sets the
 * draw origin rather than moving the position.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TelleFen
{
    public class DialogText : DialogItem
    {
        #region Constants
        /// <summary>
        /// Center is an alias that shares Centre's value.
        /// </summary>
        public enum Alignment { Left, Centre, Right, Center = Centre }
        #endregion
        #region Fields
        SpriteFont _Font;
        float _Scale;
        Alignment _Align;
        #endregion
        #region Properties
        public string Text { get; set; }
        #endregion
        #region Constructors
        public DialogText(SpriteFont Font, string Text, Vector2 Position, Color Tint, float Scale, float Depth, Alignment Align, bool StartsVisible)
            : base(Position, Tint, Depth, StartsVisible)
        {
            _Font = Font;
            this.Text = Text;
            _Scale = Scale;
            _Align = Align;
        }
        #endregion
        #region Methods
        public override void Draw(SpriteBatch Renderer, Vector2 DialogPosition, float MasterFade)
        {
            Vector2 Adjustment = Vector2.Zero;
            // Centre puts the origin at half the measured width, so a string 100 pixels wide gets
            // origin X 50 and its middle sits at the position; Right puts the string's end there,
            // and Left keeps a zero origin.
            if (_Align == Alignment.Centre) Adjustment.X = _Font.MeasureString(Text).X / 2f;
            if (_Align == Alignment.Right) Adjustment.X = _Font.MeasureString(Text).X;

            Renderer.DrawString(_Font, Text, _RelativePosition + DialogPosition, FadedTint(MasterFade), 0f, Adjustment, _Scale, SpriteEffects.None, _Depth);
        }
        #endregion
    }
}
