/*
 * Keeps named images, captions and buttons in one ordered list and runs them through a fade-in,
 * display and fade-out cycle. Activate resets the items and starts fading in, and each Update
 * steps the shared fade until it reaches 1, after which items receive updates only while
 * Displaying. Deactivate stores a caption and fades out; when the fade reaches 0 the close
 * callback receives that caption. Draw renders every item in one sprite batch scaled by the shared
 * fade, then calls a hook for subclasses.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TelleFen
{
    public class Dialog
    {
        #region Constants

        public enum DialogState
        {
            Starting,
            Displaying,
            Closing,
            Closed
        }
        /// <summary>
        /// Called with the caption given to Deactivate, only after the fade-out has reached zero.
        /// </summary>
        public delegate void CloseHandler(string ButtonCaption);

        #endregion

        #region Fields

        protected Scene _Owner;

        CloseHandler _CloseAction;
        
        /// <summary>
        /// Holds every added item in insertion order for Update and Draw; the three dictionaries
        /// hold the same objects by name.
        /// </summary>
        List<DialogItem> _Items;

        protected DialogState _State;

        Dictionary<string, DialogText> _Captions;
        Dictionary<string, DialogButton> _Buttons;
        Dictionary<string, DialogImage> _Images;

        Vector2 _MasterPosition;
        /// <summary>
        /// Ranges from 0 to 1 and multiplies every item's tint in Draw; _FadeDirection is +1 while
        /// starting, -1 while closing, otherwise 0.
        /// </summary>
        protected float _MasterFade;
        int _FadeDirection;
        string _LastButtonCaption;

        #endregion

        #region Properties

        public DialogState State { get { return _State; } }

        public Dictionary<string, DialogText> Captions { get { return _Captions; } }
        public Dictionary<string, DialogImage> Images { get { return _Images; } }
        public Dictionary<string, DialogButton> Buttons { get { return _Buttons; } }

        /// <summary>
        /// Fade change per Update call; the default 1 completes a transition in one call, while
        /// 0.25 takes four Starting updates to go from 0 to 1.
        /// </summary>
        public float FadeStep { get; set; }

        #endregion

        #region Constructors

        public Dialog(Scene Owner, CloseHandler CloseAction)
            : this(Owner, CloseAction, Vector2.Zero)
        {
        }
        public Dialog(Scene Owner, CloseHandler CloseAction, Vector2 MasterPosition)
        {
            _Owner = Owner;
            _Items = new List<DialogItem>();
            _Captions = new Dictionary<string, DialogText>();
            _Images = new Dictionary<string, DialogImage>();
            _Buttons = new Dictionary<string, DialogButton>();
            // New dialogs are Closed, so nothing is drawn or updated until Activate.
            _State = DialogState.Closed;

            _CloseAction = CloseAction;
            _LastButtonCaption = "";
            
            _MasterPosition = MasterPosition;
             
            _FadeDirection = 0;
            FadeStep = 1f;
        }

        #endregion

        #region Methods

        public virtual void Update()
        {
            // Items are updated only when fully shown, so buttons cannot be touched during either
            // fade.
            if (_State == DialogState.Displaying)
                for (int i = 0; i < _Items.Count; i++)
                    _Items[i].Update(_MasterPosition);
            if ((_State == DialogState.Starting) || (_State == DialogState.Closing))
                CheckAndUpdateStatus();
        }
        public void Draw()
        {
            if (_State != DialogState.Closed)
            {
                // The dialog opens and closes its own batch, so Draw must be called while the
                // owner's SpriteRenderer is not already between Begin and End.
                _Owner.SpriteRenderer.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend);
                for (int i = 0; i < _Items.Count; i++)
                    _Items[i].Draw(_Owner.SpriteRenderer, _MasterPosition, _MasterFade);
                _Owner.SpriteRenderer.End();
                // Runs after End, outside the dialog's batch.
                DrawAdditionalContent();
            }
        }
        /// <summary>
        /// Returns to Closed at zero fade without calling the close callback.
        /// </summary>
        public virtual void Reset()
        {
            for (int i = 0; i < _Items.Count; i++)
                _Items[i].Reset();
            _LastButtonCaption = "";
            _MasterFade = 0f;
            _State = DialogState.Closed;
        }
        public virtual void Activate()
        {
            // Ignored while Starting or Displaying; from Closing it restarts the fade-in from 0
            // and the pending close callback is never called.
            if ((_State != DialogState.Displaying) && (_State != DialogState.Starting))
            {
                Reset();
                _State = DialogState.Starting;
                _FadeDirection = 1;
            }
        }
        public void AddBackground(Texture2D Source, Color Tint, Point Dimensions)
        {
            // Stretches the whole texture to Dimensions; a second call throws because the fixed
            // key is already in the dictionary.
            _Images.Add("SYS_Background", new DialogImage(Source, Vector2.Zero, Tint, 0.01f, new Rectangle(0, 0, Source.Width, Source.Height), new Point(Dimensions.X, Dimensions.Y), true));
            _Items.Add(_Images["SYS_Background"]);
        }
        /// <summary>
        /// Dictionary.Add throws on a name already used for the same item type.
        /// </summary>
        public void AddImage(string Name, Texture2D Source, Vector2 Position, Color Tint, float Depth, Rectangle Area, Point Dimensions, bool StartsVisible)
        {
            _Images.Add(Name, new DialogImage(Source, Position, Tint, Depth, Area, Dimensions, StartsVisible));
            _Items.Add(_Images[Name]);
        }
        public void AddCaption(string Name, SpriteFont Font, string Text, Vector2 Position, Color Tint, float Scale, float Depth, DialogText.Alignment Align, bool StartsVisible)
        {
            _Captions.Add(Name, new DialogText(Font, Text, Position, Tint, Scale, Depth, Align, StartsVisible));
            _Items.Add(_Captions[Name]);
        }
        /// <summary>
        /// Wraps the single string as a one-line caption.
        /// </summary>
        public void AddButton(string Name, DialogButton.TouchHandler TouchAction, Texture2D Source, Color BGTint, SpriteFont Font, string Text, Color TextTint, Vector2 Position, float Depth, bool StartsVisible)
        {
            // Buttons read touch input from the owner's Input.
            _Buttons.Add(Name, new DialogButton(_Owner.Input, TouchAction, Source, BGTint, Font, new string[] { Text }, TextTint, Position, Depth, StartsVisible));
            _Items.Add(_Buttons[Name]);
        }
        public void AddButton(string Name, DialogButton.TouchHandler TouchAction, Texture2D Source, Color BGTint, SpriteFont Font, string[] Text, Color TextTint, Vector2 Position, float Depth, bool StartsVisible)
        {
            _Buttons.Add(Name, new DialogButton(_Owner.Input, TouchAction, Source, BGTint, Font, Text, TextTint, Position, Depth, StartsVisible));
            _Items.Add(_Buttons[Name]);
        }
        /// <summary>
        /// Affects only buttons already added.
        /// </summary>
        public void SetButtonTouchSound(string SoundName)
        {
            foreach(KeyValuePair<string, DialogButton> btn in _Buttons)
                btn.Value.TouchSound = SoundName;
        }
        public void SetButtonTouchSound(string ButtonName, string SoundName)
        {
            // Unknown names are ignored.
            if (_Buttons.ContainsKey(ButtonName))
                _Buttons[ButtonName].TouchSound = SoundName;
        }
        /// <summary>
        /// From Closed, the next Update clamps 0 minus FadeStep back to 0, switches to Closed again
        /// and calls the close callback at once.
        /// </summary>
        public virtual void Deactivate(string Caption)
        {
            _LastButtonCaption = Caption;
            _State = DialogState.Closing;
            _FadeDirection = -1;
        } 

        #endregion

        #region Support Methods

        protected virtual void DrawAdditionalContent()
        {
        }
        /// <summary>
        /// With FadeStep 0.5 while Closing from 1, the fade goes 0.5 then 0, which sets Closed and
        /// passes the stored caption to the callback; exact comparisons work because Clamp returns
        /// the bounds themselves.
        /// </summary>
        void CheckAndUpdateStatus()
        {
            _MasterFade = MathHelper.Clamp(_MasterFade + FadeStep * _FadeDirection, 0f, 1f);
            if (_MasterFade == 1f)
            {
                _FadeDirection = 0;
                _State = DialogState.Displaying;
            }
            else if (_MasterFade == 0f)
            {
                _FadeDirection = 0;
                _State = DialogState.Closed;
                if (_CloseAction != null)
                    _CloseAction(_LastButtonCaption);
            }
        }

        #endregion
    }
}
