using System.Linq;
using Microsoft.Xna.Framework;

namespace TelleFen
{
    // ParticleSystem is a secondary nested component with a pool of Emitter objects for particle rendering.
    public class ParticleSystem
    {
        /// <summary>
        /// Pool size used when none is given.
        /// </summary>
        private const int DefaultEmitterCount = 12;

        // _Owner is the parent scene, _Emitters is the pool of emitters, _EmitterCount is how many in the pool,
        // and _CurrentEmitterIndex is the Emitter that can receive parameters or the emitter that was just
        // initialised.
        private Scene _Owner;
        private Emitter[] _Emitters;
        private int _EmitterCount;
        private int _CurrentEmitterIndex;

        public ParticleSystem(Scene Owner) : this(Owner, DefaultEmitterCount)
        {

        }

        /// <summary>
        /// An EmitterCount of 0 gives an empty pool, where every InitialiseEmitter returns -1. A
        /// negative count throws when the array is created.
        /// </summary>
        public ParticleSystem(Scene Owner, int EmitterCount)
        {
            _Owner = Owner;
            _EmitterCount = EmitterCount;
            // The pool size is fixed here, so no more than EmitterCount emitters can run at once.
            _Emitters = new Emitter[_EmitterCount];
            // Each emitter is given its pool index.
            for(int Counter = 0; Counter < _EmitterCount; Counter++) _Emitters[Counter] = new Emitter(Owner, Counter);
            // -1 means no emitter is selected. Every method keyed on the current index does
            // nothing until InitialiseEmitter finds a free one.
            _CurrentEmitterIndex = -1;
        }

        public void Update()
        {
            // run update through each running emitter and do the update.
            for(int Counter = 0; Counter < _EmitterCount; Counter++)
            {
                // Idle emitters are skipped in both Update and Draw.
                if(_Emitters[Counter].Running) _Emitters[Counter].Update();
            }
        }

        public void Draw(int LayerIndex)
        {
            // run render through each running emitter and draw them.
            for(int Counter = 0; Counter < _EmitterCount; Counter++)
            {
                // LayerIndex is passed through unchanged to every running emitter.
                if(_Emitters[Counter].Running) _Emitters[Counter].Draw(LayerIndex);
            }
        }

        #region Emitter Wrapping Methods
        // Initialise an emitter from the pool, return its index so additional calls can be made. Must be followed
        // by calls to set the positioning, rendering, and dynamic parameters then a final call to Activate().
        public int InitialiseEmitter(int TotalParticles, int ParticlesPerBurst, int BurstCount, int BurstDelay,
            Point LifespanRange)
        {
            // Defaults to a single white tint.
            return InitialiseEmitter(TotalParticles, new Color[1] {Color.White}, ParticlesPerBurst, 
                BurstCount, BurstDelay, LifespanRange);            
        }

        // As above, but including a Tint so every particle from this emitter uses the same color value.
        public int InitialiseEmitter(int TotalParticles, Color Tint, int ParticlesPerBurst, int BurstCount, 
            int BurstDelay, Point LifespanRange)
        {
            return InitialiseEmitter(TotalParticles, new Color[1] {Tint}, ParticlesPerBurst, 
                BurstCount, BurstDelay, LifespanRange);            
        }

        // As above, but Tints is the upper and lower bounds of a random color, with a random alpha channel.
        public int InitialiseEmitter(int TotalParticles, Color[] Tints, int ParticlesPerBurst, int BurstCount, 
            int BurstDelay, Point LifespanRange)
        {
            // find an uninitialised emitter and overrule it.
            _CurrentEmitterIndex = -1;
            // First fit: the lowest-indexed emitter whose Running is false is taken. With every
            // emitter running the result stays -1, and all following Set and Activate calls are
            // ignored.
            for(int Counter = 0; Counter < _EmitterCount; Counter++)
            {
                if(!_Emitters[Counter].Running)
                {
                    // Only Running is checked, so an emitter initialised here whose Running is
                    // still false can be picked again by the next call.
                    _CurrentEmitterIndex = Counter;
                    break;
                }
            }

            // if we did find one, the overruling object is the caller, the emitter rebuilds itself, leaving the caller
            // free to set rendering, positioning, and dynamics.
            if(_CurrentEmitterIndex > -1)    
            {
                _Emitters[_CurrentEmitterIndex].Initialise(TotalParticles, ParticlesPerBurst, Tints, 
                    BurstCount, BurstDelay, LifespanRange);
            }

            // finally, the emitter won't do anything if it isn't started, but it can't be started until other 
            // settings have been specified, so return the index, not the start/stop state.
            return _CurrentEmitterIndex;
        }

        // Sets the points from which and direction in which the emitter's particles move.
        public void SetPositionAndDirection(Vector2 OriginPoint, float CentreLineAngle, float Sweep)
        {
            // These Set calls always target the emitter from the latest InitialiseEmitter call, so
            // an emitter must be fully configured before another is initialised.
            if(_CurrentEmitterIndex > -1) _Emitters[_CurrentEmitterIndex].SetPositionAndDirection(OriginPoint, 
                CentreLineAngle, Sweep);
        }

        // Sets the random range a particle's rotation and scale will be initialised to.
        public void SetStartRanges(Vector2 RotationRange, Vector2 ScaleRange)
        {
            if(_CurrentEmitterIndex > -1) _Emitters[_CurrentEmitterIndex].SetStartRanges(RotationRange, ScaleRange);
        }

        // Sets the random speed range a particle's movement, spin, and growth will be initialised to.
        public void SetSpeedRanges(Vector2 MoveSpeedRange, Vector2 SpinSpeedRange, Vector2 ScaleSpeedRange)
        {
            if(_CurrentEmitterIndex > -1) _Emitters[_CurrentEmitterIndex].SetSpeedRanges(
                MoveSpeedRange, SpinSpeedRange, ScaleSpeedRange);
        }
        // Sets the random speed change a particle's movement, spin, and growth will have.
        public void SetSpeedChangeRanges(Vector2 MoveSpeedChangeRange, Vector2 SpinSpeedChangeRange, 
            Vector2 ScaleSpeedChangeRange)
        {
            if(_CurrentEmitterIndex > -1) _Emitters[_CurrentEmitterIndex].SetSpeedChangeRanges(
                MoveSpeedChangeRange, SpinSpeedChangeRange, ScaleSpeedChangeRange);
        }

        // Sets rendering aspects for the emitter's particles. Allows for an alpha channel gradient from start[0],
        // through middle at AlphaSplit, and fading to a Fade-out at the set END of the particle's lifespan.
        public void SetRenderingValues(string TextureName, int LayerIndex, float StartAlpha, float MiddleAlpha, 
            float EndAlpha, float AlphaSplit)
        {
            if(_CurrentEmitterIndex > -1) _Emitters[_CurrentEmitterIndex].SetRenderingValues(TextureName, LayerIndex, 
                StartAlpha, MiddleAlpha, EndAlpha, AlphaSplit);
        }

        // As above, but creates a smooth fade by spliting the difference between alpha settings.
        // Make sure MiddleAlpha is critical to the particle's look, or this could look clunky!
        public void SetRenderingValues(string TextureName, int LayerIndex, float StartAlpha, float MiddleAlpha, 
            float EndAlpha)
        {
            // Passes 0.5 as AlphaSplit, placing MiddleAlpha halfway as described above.
            if(_CurrentEmitterIndex > -1) _Emitters[_CurrentEmitterIndex].SetRenderingValues(TextureName, LayerIndex, 
                StartAlpha, MiddleAlpha, EndAlpha, 0.5f);
        }

        // Sets attributes up to run this as a steady flow of particles forever.
        public void SetEmitterPersistant()
        {
            // -1 is passed as the duration for an endless flow.
            SetEmitterPersistant(-1);
        }

        // Sets attributes up to run this as a steady flow of particles for a specific duration
        public void SetEmitterPersistant(int EmitterLifeSpan)
        {
            if(_CurrentEmitterIndex > -1)
            {
                _Emitters[_CurrentEmitterIndex].Persistant = true;
                _Emitters[_CurrentEmitterIndex].PersistDuration = EmitterLifeSpan;
            }
        }

        // Sets the emitter to use a particular Sound Effect when it fires a burst.
        public void SetBurstSoundEffect(string EffectName)
        {
            if(_CurrentEmitterIndex > -1) _Emitters[_CurrentEmitterIndex].AudioTrigger = EffectName;
        }

        // Sets a global affect to bias the direction in which particles fall in addition to whatever gravity
        // belonging to the individual particles.
        public void SetGravity(Vector2 Direction)
        {
            if(_CurrentEmitterIndex > -1) _Emitters[_CurrentEmitterIndex].GravityDirection = Direction;
        }

        // Starts the emitter operating (or will start it after the PARTICLE delay has passed)
        public void ActivateEmitter()
        {
            // Same as ActivateEmitter(0): no start delay.
            if(_CurrentEmitterIndex > -1) _Emitters[_CurrentEmitterIndex].Activate(0);
        }

        // As above, but specifies a START delay due to game architecture (i.e. a two-section explosion where the
        // upper part has to fire before the bottom part for the final effect to look good).
        public void ActivateEmitter(int StartDelay)
        {
            if(_CurrentEmitterIndex > -1) _Emitters[_CurrentEmitterIndex].Activate(StartDelay);
        }

        // Stops the emitter's generation of new particles - useful to finalise a persistor.
        // Specify the index to allow other code to deactivate emitters in process.
        public void DeactivateEmitter(int EmitterIndex)
        {
            // Indices outside the pool, including -1 from a failed InitialiseEmitter, are ignored.
            if(EmitterIndex > -1 && EmitterIndex < _EmitterCount) _Emitters[EmitterIndex].Deactivate();
        }

        // Removes particles currently managed by the emitter, and de-registers the emitter with the handler.
        // Specify the index of the emitter to stop in order to allow any code to make use of this facility.
        public void ShutdownEmitter(int EmitterIndex)
        {
            if(EmitterIndex > -1 && EmitterIndex < _EmitterCount) _Emitters[EmitterIndex].Shutdown();
        }

        // Shuts down all emitters in the pool quickly
        public void Shutdown()
        {
            // Shuts down every pool entry whether running or not. It leaves _CurrentEmitterIndex
            // unchanged, so Set calls still reach the last selected emitter.
            for(int Counter = 0; Counter < _EmitterCount; Counter++) _Emitters[Counter].Shutdown();
        }

        // Reports if an emitter is running or not; useful to avoid updating or trying to update a dead emitter,
        //   and can make sure that an emitter's running particles aren't shutdown if more are running than expected.
        public bool EmitterIsRunning(int EmitterIndex)
        {
            // False for any out-of-range index, so -1 can be passed without a check.
            return (EmitterIndex > -1 && EmitterIndex < _EmitterCount && _Emitters[EmitterIndex].Running);
        }
        #endregion

        #region Dynamic Updates for Running Emitters

        // Emitter based attributes cannot be directly modified after being set during initialisation
        //    when the emitter is active (has been 'activated', even if its inactive).
        //  Motion dynamics and gravity can be though, and this allows changes to be made after initialisation.
        //  These are packaged as 'Update___' methods, as they imply a change will be made without any new
        //    settings being applied.  Either they do not make logical sense to create the emitter with
        //    (gravity manipulations) or they are fine-tunings of existing rotation or motion speeds.

        // Change an emitter's rotational quadrant and/or point of origin after it is active.
        public void UpdatePositionAndDirection(int EmitterIndex, Vector2 Location, float Angle)
        {
            // Unlike the Set methods this takes an explicit index, so a running emitter can be
            // changed after others have been initialised.
            if(EmitterIndex > -1 && EmitterIndex < _EmitterCount)
                _Emitters[EmitterIndex].UpdatePositionAndDirection(Location, Angle);            
        }

        public Vector2 GetOrigin(int EmitterIndex)
        {
            // Out-of-range indices return Vector2.Zero, which cannot be told apart from an emitter
            // whose origin really is zero.
            if(EmitterIndex > -1 && EmitterIndex < _EmitterCount) return _Emitters[EmitterIndex].Origin;

            return Vector2.Zero;
        }

        #endregion

    }
}
