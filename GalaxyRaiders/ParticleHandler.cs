/*
 * Presets for particle effects built on ParticleSystem. Each method creates one emitter,
 * configures it, starts it and returns the value from InitialiseEmitter. The setter calls take no
 * emitter handle, so each preset keeps them between InitialiseEmitter and ActivateEmitter. The
 * presets differ only in their numbers: flame bursts and streams pass Angle with π/20 as the third
 * direction argument, while the rest pass 0 and π.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TelleFen;

namespace GalaxyRaiders
{
    public class ParticleHandler : ParticleSystem
    {
        public ParticleHandler(RaidersSceneBase Owner)
            : base(Owner)
        {
            // no code required
        }

        /// <summary>
        /// Passes BurstCount in the third slot and a lifetime Point of 2 to 6, much shorter than
        /// the other presets. The emitter is made persistent only when Persists is set.
        /// </summary>
        public int InitiateFlameBurst(string TextureName, int LayerIndex, int BurstCount, Vector2 Location, float Angle, bool Persists)
        {
            int newEmitter = InitialiseEmitter(30, 3, BurstCount, 0, new Point(2, 6));
            SetPositionAndDirection(Location, Angle, (float)(Math.PI / 20));
            SetStartRanges(new Vector2(0.0f, (float)(Math.PI * 2.0f)), new Vector2(0.85f, 0.975f));
            SetSpeedRanges(new Vector2(3.5f, 6.5f), new Vector2(0.025f, 0.15f), new Vector2(0.935f, 0.98f));
            SetSpeedChangeRanges(new Vector2(0.95f, 0.98f), new Vector2(0.99f, 1.01f), Vector2.One);
            SetRenderingValues(TextureName, LayerIndex, 0.0f, 255.0f, 0.0f, 0.05f);
            if (Persists)
            {
                SetEmitterPersistant();
            }
            ActivateEmitter();
            return newEmitter;
        }
        /// <summary>
        /// Shorter overload that passes a start delay of 1 and an empty burst sound name.
        /// </summary>
        public int InitiateFireball(string TextureName, int LayerIndex, Vector2 Location, int ParticleCount, int MinLife, int MaxLife)
        {
            return InitiateFireball(TextureName, LayerIndex, Location, ParticleCount, MinLife, MaxLife, 1, "");
        }
        public int InitiateFireball(string TextureName, int LayerIndex, Vector2 Location, int ParticleCount, int MinLife, int MaxLife, int StartDelay, string BurstSound)
        {
            // ParticleCount fills both of the first two slots, followed by 1 and 1, with MinLife
            // and MaxLife in the Point.
            int newEmitter = InitialiseEmitter(ParticleCount, ParticleCount, 1, 1, new Point(MinLife, MaxLife));
            SetPositionAndDirection(Location, 0.0f, (float)Math.PI);
            SetStartRanges(new Vector2(0.0f, (float)(Math.PI * 2.0f)), new Vector2(0.75f, 0.85f));
            SetSpeedRanges(new Vector2(2.0f, 3.5f), new Vector2(0.025f, 0.15f), new Vector2(0.99f, 1.025f));
            SetSpeedChangeRanges(new Vector2(0.9f, 0.925f), new Vector2(0.99f, 1.01f), Vector2.One);
            SetRenderingValues(TextureName, LayerIndex, 255.0f, 255.0f, 0.0f, 0.05f);
            SetBurstSoundEffect(BurstSound);
            // This is the only preset that delays activation, by StartDelay. It is also the only
            // one that sets a burst sound.
            ActivateEmitter(StartDelay);
            return newEmitter;
        }

        public int InitiateStarburst(string TextureName, int LayerIndex, Vector2 Location, Color Tint)
        {
            // Uses the tinted InitialiseEmitter overload with 15 particles and lifetimes of 30 to
            // 45.
            int newEmitter = InitialiseEmitter(15, Tint, 15, 1, 1, new Point(30, 45));
            SetPositionAndDirection(Location, 0.0f, (float)Math.PI);
            SetStartRanges(new Vector2(0.0f, (float)(Math.PI * 2.0f)), new Vector2(0.45f, 0.75f));
            SetSpeedRanges(new Vector2(2.5f, 5.0f), new Vector2(0.025f, 0.15f), Vector2.One);
            SetSpeedChangeRanges(new Vector2(0.95f, 0.98f), new Vector2(0.99f, 1.01f), Vector2.One);
            SetRenderingValues(TextureName, LayerIndex, 0.0f, 255.0f, 0.0f, 0.1f);
            ActivateEmitter();
            return newEmitter;
        }

        public int InitiateRockstorm(string TextureName, int LayerIndex, Vector2 Location)
        {
            // Shares the fireball's 255 rendering values but uses ten particles and a larger start
            // scale range of 0.5 to 1.25.
            int newEmitter = InitialiseEmitter(10, 10, 1, 1, new Point(25, 60));
            SetPositionAndDirection(Location, 0.0f, (float)Math.PI);
            SetStartRanges(new Vector2(0.0f, (float)(Math.PI * 2.0f)), new Vector2(0.5f, 1.25f));
            SetSpeedRanges(new Vector2(1.5f, 3.5f), new Vector2(0.025f, 0.15f), new Vector2(0.9f, 0.975f));
            SetSpeedChangeRanges(new Vector2(0.95f, 0.98f), new Vector2(0.99f, 1.01f), Vector2.One);
            SetRenderingValues(TextureName, LayerIndex, 255.0f, 255.0f, 0.0f, 0.1f);
            ActivateEmitter();
            return newEmitter;
        }

        /// <summary>
        /// Always persistent regardless of the caller. ParticlesPerBurst and UpdatesBetweenBursts
        /// set the emission rate.
        /// </summary>
        public int InitiateTrail(string TextureName, int LayerIndex, Vector2 Location, Color Tint, int ParticlesPerBurst, int UpdatesBetweenBursts)
        {
            int newEmitter = InitialiseEmitter(100, Tint, ParticlesPerBurst, 1, UpdatesBetweenBursts, new Point(30, 45));
            SetPositionAndDirection(Location, 0.0f, (float)Math.PI);
            SetStartRanges(new Vector2(0.0f, (float)(Math.PI * 2.0f)), new Vector2(0.5f, 1.25f));
            SetSpeedRanges(new Vector2(1.5f, 3.5f), new Vector2(0.025f, 0.15f), new Vector2(0.9f, 0.975f));
            SetSpeedChangeRanges(new Vector2(0.95f, 0.98f), new Vector2(0.99f, 1.01f), Vector2.One);
            SetRenderingValues(TextureName, LayerIndex, 0.0f, 255.0f, 0.0f, 0.25f);
            SetEmitterPersistant();
            ActivateEmitter();
            return newEmitter;
        }
        /// <summary>
        /// Directional counterpart of the trail: aimed along Angle with a π/20 argument, caller-set
        /// scale and lifespan, and always persistent.
        /// </summary>
        public int InitiateStream(string TextureName, int LayerIndex, Vector2 Location, float Angle, Vector2 StartScale,
            int ParticlesPerBurst, int UpdatesBetweenBursts, Point LifeSpan)
        {
            int newEmitter = InitialiseEmitter(100, ParticlesPerBurst, 1, UpdatesBetweenBursts, LifeSpan);
            SetPositionAndDirection(Location, Angle, (float)(Math.PI / 20));
            SetStartRanges(new Vector2(0.0f, (float)(Math.PI * 2.0f)), StartScale);
            SetSpeedRanges(new Vector2(2.5f, 5.5f), new Vector2(0.025f, 0.15f), new Vector2(0.99f, 1.025f));
            SetSpeedChangeRanges(new Vector2(0.95f, 0.98f), new Vector2(0.99f, 1.01f), Vector2.One);
            SetRenderingValues(TextureName, LayerIndex, 0.0f, 255.0f, 0.0f, 0.05f);
            SetEmitterPersistant();
            ActivateEmitter();
            return newEmitter;
        }
    }
}
