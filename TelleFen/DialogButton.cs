/*
 * A dialog button made of a background texture and one or more text lines centred on it. Each
 * Update tests the first touch point against the button's on-screen rectangle and fires the touch
 * callback and sound when a touch newly lands inside while the button is more than half faded in;
 * Held reports whether the touch stays inside. Draw stacks the lines vertically around the
 * texture's centre.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TelleFen
{
    public class DialogButton : DialogItem
    {
        #region Constants
        public delegate void TouchHandler(string Caption);
        #endregion
        #region Fields
        InputHandler _InputHandler;
        Texture2D _Source;
        Color _BGTint;
        SpriteFont _Font;
        string[] _Text;
        Color _TextTint;
        TouchHandler _TouchAction;
        bool _WasTouched;
        #endregion
        #region Readonly Fields
        string _Caption;
        float _TotalCaptionHeight;
        #endregion
        #region Properties
        public string TouchSound { get; set; }
        public bool Held { get { return _WasTouched; } }
        #endregion
        #region Constructors
        public DialogButton(InputHandler Input, TouchHandler TouchAction, Texture2D Source, Color BGTint, SpriteFont Font, string[] Text, Color TextTint, Vector2 Position, float Depth, bool StartsVisible)
            : base(Position, BGTint, Depth, StartsVisible)
        {
            _InputHandler = Input;
            _TouchAction = TouchAction;
            _Source = Source;
            _BGTint = BGTint;
            _Font = Font;
            _Text = Text;
            _TextTint = TextTint;
            _Caption = "";
            _TotalCaptionHeight = 0f;
            for (int i = 0; i < _Text.Length; i++)
            {
                // The lines joined by spaces form the caption passed to the callback, so {"Play",
                // "Again"} gives "Play Again".
                _Caption += _Text[i] + " ";
                // Math.Sign(i) is 0 for the first line, so this sums every line but the first;
                // three 20-pixel lines give 40, and Draw lifts the first line by 20 so the lines
                // centre on the button.
                _TotalCaptionHeight += Font.MeasureString(_Text[i]).Y * Math.Sign(i);
            }
            _Caption = _Caption.Trim();
            _WasTouched = false;
        }
        #endregion
        #region Methods
        public override void Update(Vector2 DialogPosition)
        {
            // An X of negative infinity means no touch; releasing clears _WasTouched so the next
            // press can fire.
            if (_InputHandler.TouchLocation(0).X != float.NegativeInfinity)
            {
                // Uses the texture size at scale 1, matching what Draw renders.
                Rectangle myBounds = new Rectangle((int)(DialogPosition.X + _RelativePosition.X), (int)(DialogPosition.Y + _RelativePosition.Y), _Source.Width, _Source.Height);
                // While faded to 0.5 or less a touch inside only sets _WasTouched, so that press
                // never fires; sliding out and back in while held fires again.
                if ((!_WasTouched) && (_InternalFade > 0.5f))
                {
                    if (myBounds.Contains((int)_InputHandler.TouchLocation(0).X, (int)_InputHandler.TouchLocation(0).Y))
                    {
                        _WasTouched = true;
                        if (_TouchAction != null)
                            _TouchAction(_Caption);
                        if (!String.IsNullOrEmpty(this.TouchSound))
                            AudioHandler.PlaySound(this.TouchSound);
                    }
                }
                else
                    _WasTouched = myBounds.Contains((int)_InputHandler.TouchLocation(0).X, (int)_InputHandler.TouchLocation(0).Y);
            }
            else
                _WasTouched = false;
            base.Update(DialogPosition);
        }
        public override void Draw(SpriteBatch Renderer, Vector2 DialogPosition, float MasterFade)
        {
            Renderer.Draw(_Source, _RelativePosition + DialogPosition, null, _BGTint * MasterFade * _InternalFade, 0f, Vector2.Zero, 1f, SpriteEffects.None, _Depth);
            Vector2 captionPos = _RelativePosition + DialogPosition + (new Vector2(_Source.Bounds.Width, _Source.Bounds.Height) / 2f);
            captionPos.Y -= _TotalCaptionHeight / 2f;
            for (int i = 0; i < _Text.Length; i++)
            {
                // Half the measured size as origin centres each line on captionPos, and the extra
                // 0.01 depth separates text from the background.
                Renderer.DrawString(_Font, _Text[i], captionPos, _TextTint * MasterFade * _InternalFade, 0f, _Font.MeasureString(_Text[i]) / 2f, 1f, SpriteEffects.None, _Depth + 0.01f);
                captionPos.Y += _Font.MeasureString(_Text[i]).Y;
            }
        }
        #endregion
    }
}
