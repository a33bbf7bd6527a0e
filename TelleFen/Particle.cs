/*
 * A reusable particle built on MobileObject that moves, spins and scales each update using
 * per-update multipliers and a gravity offset, fades its alpha from a start value to a middle
 * value and then to an end value, and resets itself when its lifespan runs out. Callers set it up
 * through the Set methods, and SetLifespan must come before Activate because Activate works out
 * the first fade step from the remaining lifespan. Update then applies the multipliers, switches
 * to the second fade phase at the split point and counts down.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace TelleFen
{
    public class Particle : MobileObject
    {
        /// <summary>
        /// Multipliers applied every update; 1 keeps the speed, and 0.9 removes a tenth of it each
        /// update.
        /// </summary>
        private float _VelocityChangeRate = 0;
        private float _SpinSpeedChangeRate = 0;
        private float _ScaleSpeedChangeRate = 0;

        /// <summary>
        ///  this represents the colour alpha value - it must go from the start value to
        ///  the middle value over half the lifespan then to the end value over the
        ///  remaining half of the lifespan.
        /// </summary>
        private Vector3 _AlphaTargetValues = new Vector3(0, 0, 0);
        private int _RemainingLifespan = 0;
        /// <summary>
        /// The remaining-lifespan count at which fading switches from the start-to-middle phase to
        /// the middle-to-end phase.
        /// </summary>
        private int _AlphaSplitUpdate = 0;
        private float _AlphaStep = 0;
        /// <summary>
        /// Alpha is kept as a float so that fractional steps add up; stepping the byte in Fade.A
        /// directly would lose them to truncation.
        /// </summary>
        private float _Alpha = 0;

        public Vector2 GravityDirection { get; set; }

        public Particle(Scene Owner)
            : base(Owner, "", "")
        {
            Reset();
        }

        #region Mobile Object Interface

        public override void Update()
        {
            base.Update();

            if (Active)
            {
                // Damping comes before gravity is added, so the gravity added in this update is
                // not damped until the next one.
                Velocity *= _VelocityChangeRate;
                Velocity += GravityDirection;

                Spin *= _SpinSpeedChangeRate;
                ScaleDelta *= _ScaleSpeedChangeRate;

                // At the split point the step is recomputed over the updates that remain; with a
                // lifespan of 60 and a split of 30, each phase lasts 30 updates.
                if (_RemainingLifespan == _AlphaSplitUpdate)
                {
                    CalculateAlphaStep(_RemainingLifespan, true);
                }
                _Alpha = MathHelper.Clamp(_Alpha + _AlphaStep, 0f, 255f);
                Fade.A = (byte)_Alpha;

                // Pre-decrement means a lifespan of 1 resets after a single update.
                if (--_RemainingLifespan < 1)
                {
                    Reset();
                }
            }
        }

        #endregion Mobile Object Interface

        public void SetStartValues(Vector2 OriginPoint, float Angle, float Size)
        {
            Position = OriginPoint;
            Rotation = Angle;
            Scale = Size;
        }

        public void SetSpeedValues(float HorizontalSpeed, float VerticalSpeed, float SpinSpeed, float ScaleSpeed)
        {
            Velocity.X = HorizontalSpeed;
            Velocity.Y = VerticalSpeed;
            Spin = SpinSpeed;
            ScaleDelta = ScaleSpeed;
        }

        public void SetSpeedChangeValues(float VelocityChangeRate, float SpinChangeRate, float ScaleChangeRate)
        {
            _VelocityChangeRate = VelocityChangeRate;
            _SpinSpeedChangeRate = SpinChangeRate;
            _ScaleSpeedChangeRate = ScaleChangeRate;
        }

        public void SetLifespan(int Lifespan)
        {
            _RemainingLifespan = Lifespan;
            // Integer division sets the default split at half; a lifespan of 7 gives 3, so the
            // first phase runs 4 updates and the second runs 3.
            _AlphaSplitUpdate = Lifespan / 2;
        }

        public void SetRenderingValues(string TextureName, int LayerIndex, Color Colour,
            float StartAlpha, float MiddleAlpha, float EndAlpha)
        {
            SetTexture(TextureName, LayerIndex);
            Fade = Colour;

            _AlphaTargetValues.X = StartAlpha;
            _AlphaTargetValues.Y = MiddleAlpha;
            _AlphaTargetValues.Z = EndAlpha;
        }

        public void Activate()
        {
            Fade.A = (byte)_AlphaTargetValues.X;
            _Alpha = _AlphaTargetValues.X;
            CalculateAlphaStep(_RemainingLifespan - _AlphaSplitUpdate, false);
            Active = true;
            Visible = true;
        }

        public void Activate(float AlphaSplit)
        {
            // AlphaSplit is the fraction of the lifespan given to the first phase; a lifespan of
            // 100 and a split of 0.25 give 75 here, so the fade-in lasts 25 updates and the
            // fade-out 75.
            _AlphaSplitUpdate = (int)(_RemainingLifespan * (1 - AlphaSplit));
            Activate();
        }

        /// <summary>
        ///  this is to allow for the fact that the default pop / alpha isn't useful here
        /// </summary>
        public override void Reset()
        {
            Position = Vector2.Zero;
            Rotation = 0;
            Scale = 1;

            Velocity = Vector2.Zero;
            Spin = 0;
            ScaleDelta = 1;

            _VelocityChangeRate = 1;
            _SpinSpeedChangeRate = 1;
            _ScaleSpeedChangeRate = 1;

            _RemainingLifespan = 0;
            // Vector3.Up is (0, 1, 0), so the default targets start at 0, rise to 255 and return
            // to 0.
            _AlphaTargetValues = Vector3.Up * 255;
            _AlphaSplitUpdate = 0;

            GravityDirection = Vector2.Zero;
            base.Reset();
        }

        public void UpdatePosition(Vector2 Offset)
        {
            Position += Offset;
        }

        private void CalculateAlphaStep(int UpdatesForTransition, bool FadingOut)
        {
            if (!FadingOut)
            {
                // With a start of 0, a middle of 255 and 30 updates, the step is 8.5 per update.
                _AlphaStep = (_AlphaTargetValues.Y - _AlphaTargetValues.X) / UpdatesForTransition;
            }
            else
            {
                _AlphaStep = (_AlphaTargetValues.Z - _AlphaTargetValues.Y) / UpdatesForTransition;
            }
        }
    }
}
