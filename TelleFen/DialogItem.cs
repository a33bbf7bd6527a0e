using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TelleFen
{
    public class DialogItem
    {
        #region Members and Properties
        protected Vector2 _RelativePosition;
        protected Color _BaseTint;
        protected float _InternalFade;
        protected float _Depth;

        // Sets the state Reset() returns to - if shown that's ON, else if hidden that's OFF.
        private bool _StartsVisible;
        private float _TargetFade;

        // 1 for full FADE IN, 0.5 for a DIMMER appearance, 0 for a complete removal of display

        public float Fade
        {
            get {return _InternalFade;}
            set {_InternalFade = value;}
        }

        public virtual float FadeStep {get; set;}
        #endregion
        
        #region Update and Drawing Methods
        public DialogItem(Vector2 InternalPosition, Color BaseColour, float Depth, bool StartsVisible)
        {
            _RelativePosition = InternalPosition;
            _BaseTint = BaseColour;
            _Depth = Depth;
            _StartsVisible = StartsVisible;
            Reset();
        }

        public virtual void Update(Vector2 DialogPosition)
        {
            // update internal timers.
            float OriginalFade = _InternalFade;
            // Clamped to 0..1, so a step past either end stops there.
            _InternalFade = MathHelper.Clamp(_InternalFade + FadeStep,0,1f);

            // Snaps to the target once it is reached or overshot. A sign change between before and
            // after means the step crossed the target. E.g. fade 0.45, step 0.1, target 0.5 gives
            // 0.55, so the signs flip and fade becomes 0.5. FadeStep is zeroed, so later updates
            // change nothing until Show, Dim or Hide is called.
            if(_InternalFade == _TargetFade || Math.Sign(OriginalFade-_TargetFade) != Math.Sign(_InternalFade-_TargetFade))
            {
                // One loop difference, but removing float-point problems and speeding up the new fade-state
                _InternalFade = _TargetFade;
                FadeStep = 0;
            }  
        }

        public virtual void Draw(SpriteBatch Renderer, Vector2 DialogPosition, float MasterFade)
        {
            // nothing NEEDED or POSSIBLE for a base DialogItem
        }

        // Resets the state to the constructor's _StartsVisible state.
        public virtual void Reset()
        {
            if(_StartsVisible)
            {
                _InternalFade = 1.0f;
                _TargetFade = 1.0f;
            }
            else
            {
                _InternalFade = 0.0f;
                _TargetFade = 0.0f;
            }
            FadeStep = 0;
        }
        #endregion

        #region State Control methods
        public void Show(float StepSize)
        {
            // Ex: Was gone, now here.
            FadeStep = StepSize;
            _TargetFade = 1.0f;
        }

        public void Dim(float StepSize)
        {
            // A fade-stepper that can get the object to half-way ... from either side.
            if(_InternalFade > 0.5f)
            {
                FadeStep = -StepSize;
            }
            else
            {
                FadeStep = StepSize;
            }
            _TargetFade = 0.5f;
        }

        public void Hide(float StepSize)
        {
            // Ex: Was here, now gone
            FadeStep = -StepSize;
            _TargetFade = 0.0f;
        }
        #endregion

        #region Protected Internal Helpers

        protected Color FadedTint(float FadeLevel)
        {
            // Both levels scale every channel including alpha. E.g. FadeLevel 0.5 at a fade of 0.5
            // gives a quarter of _BaseTint.
            return _BaseTint * FadeLevel * _InternalFade;
        }
        #endregion
    }
}
