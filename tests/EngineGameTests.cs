/*
 * Checks TelleFen's Scene fades and ParticleSystem emitters inside the shared game, running each
 * body on the game thread through Do. Objects built there take the running scene and its content.
 * Counts are traced in updates or frames, and private fields such as _AlphaLevel, _Emitters and
 * _Particles are read by name through GameFixture.Get, so renaming them breaks these tests.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using TelleFen;
using Xunit;

namespace GalaxyRaiders.Tests
{
    /// <summary>
    /// TelleFen's scene changes and particle emitters, in the running game.
    /// </summary>
    [Collection("Game")]
    public class EngineGameTests
    {
        private readonly GameFixture _Game;
        public EngineGameTests(GameFixture Game) { _Game = Game; }

        /// <summary>
        /// Only the second half of the first test uses it. The two flags passed to Scene make it
        /// fade out without fading in.
        /// </summary>
        private class FadesOutOnly : Scene { public FadesOutOnly(GameWrapper Owner) : base(Owner, false, true) { } }

        [Fact]
        public void RunningSceneFadesOutBeforeTheNextFadesIn()
        {
            TitleScene Title = _Game.Show<TitleScene>("TitleScene");
            OptionsScene Options = _Game.SceneNamed<OptionsScene>("OptionsScene");
            // The whole loop runs inside one Do. Because Do runs work directly when already on the
            // game thread, the nested Frames call steps the game right there instead of waiting on
            // itself.
            int Frames = _Game.Do(() =>
            {
                int Count = 0;
                while (Options.Status == Scene.SceneStatus.Inactive)
                {
                    // Asked again while exiting, as IntroScene asks, the fade goes on
                    _Game.Game.SceneManager.ActivateScene("OptionsScene");
                    // During the first 16 frames the title must still be exiting. After that, the
                    // loop only waits for the options scene to leave Inactive.
                    Assert.True(Title.Status == Scene.SceneStatus.Exiting || Count >= 16);
                    _Game.Frames(1);
                    Count++;
                }
                return Count;
            });
            // The fade-out takes 16 to 18 frames before the next scene begins.
            Assert.InRange(Frames, 16, 18);
            Assert.Equal(Scene.SceneStatus.Inactive, Title.Status);
            Assert.False(Title.Enabled || Title.Visible);
            // The new scene has only started its fade-in and is not yet running.
            Assert.Equal(Scene.SceneStatus.Starting, Options.Status);
            _Game.Until(() => Options.Status == Scene.SceneStatus.Running, 20);
            // Returns to the title so the next test finds the game as expected.
            _Game.Show<TitleScene>("TitleScene");

            // A scene that fades out but not in is clear of its last fade when it runs again
            _Game.Do(() =>
            {
                Scene Plain = new FadesOutOnly(_Game.Game);
                Plain.Activate();
                Plain.Deactivate();
                // Sixteen updates take the fade-out to Exited.
                for (int i = 0; i < 16; i++) Plain.Update(new GameTime());
                Assert.Equal(Scene.SceneStatus.Exited, Plain.Status);
                Plain.Activate();
                Assert.Equal(Scene.SceneStatus.Running, Plain.Status);
                Assert.Equal(0, GameFixture.Get<int>(Plain, "_AlphaLevel"));
            });
        }

        /// <summary>
        /// Counts active particles in the first emitter only. Each system in these tests is built
        /// with one emitter.
        /// </summary>
        private int Live(ParticleSystem Particles)
        {
            Emitter First = GameFixture.Get<Emitter[]>(Particles, "_Emitters")[0];
            return GameFixture.Get<Particle[]>(First, "_Particles").Count(Particle => Particle.Active);
        }

        private void Run(ParticleSystem Particles, int Updates) { for (int i = 0; i < Updates; i++) Particles.Update(); }

        [Fact]
        public void EmitterFiresItsBurstsAfterItsDelayThenStopsWhenItsParticlesDie()
        {
            _Game.Do(() =>
            {
                ParticleSystem Particles = new ParticleSystem(_Game.Scene, 1);
                // The asserts below trace it: nothing in the first two updates, a burst of 4 on
                // the third, another 4 three updates later for 8, no more bursts after that, and
                // every particle gone within 20 further updates.
                int Index = Particles.InitialiseEmitter(10, 4, 2, 3, new Point(20, 20));
                Particles.SetRenderingValues("FX_Fireball", 1, 255, 255, 0);
                Particles.ActivateEmitter(2);
                Run(Particles, 2);
                Assert.Equal(0, Live(Particles));
                Run(Particles, 1);
                Assert.Equal(4, Live(Particles));
                Run(Particles, 3);
                Assert.Equal(8, Live(Particles));
                Run(Particles, 10);
                Assert.Equal(8, Live(Particles));
                Run(Particles, 20);
                Assert.Equal(0, Live(Particles));
                Assert.False(Particles.EmitterIsRunning(Index));
            });
        }

        [Fact]
        public void PersistentEmitterRunsForItsDurationOrUntilStoppedAndShutdownClearsIt()
        {
            _Game.Do(() =>
            {
                ParticleSystem Particles = new ParticleSystem(_Game.Scene, 1);
                int Index = Particles.InitialiseEmitter(30, 1, 1, 0, new Point(50, 50));
                Particles.SetRenderingValues("FX_Fireball", 1, 255, 255, 0);
                // With a duration of 5, twenty updates end with 5 live particles.
                Particles.SetEmitterPersistant(5);
                Particles.ActivateEmitter();
                Run(Particles, 20);
                Assert.Equal(5, Live(Particles));

                Particles.ShutdownEmitter(Index);
                Assert.False(Particles.EmitterIsRunning(Index));
                // After shutdown, a new emitter is set up again, and its index is taken afresh.
                Index = Particles.InitialiseEmitter(30, 1, 1, 0, new Point(50, 50));
                Particles.SetRenderingValues("FX_Fireball", 1, 255, 255, 0);
                Particles.SetEmitterPersistant();
                Particles.ActivateEmitter();
                Run(Particles, 40);
                // With no duration, the count levels off at 30 after 40 updates.
                Assert.Equal(30, Live(Particles));
                // Deactivating stops new particles. The live ones die out, and 60 updates later
                // the emitter no longer runs.
                Particles.DeactivateEmitter(Index);
                Run(Particles, 60);
                Assert.False(Particles.EmitterIsRunning(Index));
            });
        }

        [Fact]
        public void ParticleAlphaGoesFromStartThroughMiddleToEnd()
        {
            _Game.Do(() =>
            {
                // Half a step an update in, and a fall from start to middle followed by a rise to the end
                Particle Slow = new Particle(_Game.Scene), Turning = new Particle(_Game.Scene);
                Slow.SetLifespan(100);
                Slow.SetRenderingValues("FX_Fireball", 1, Color.White, 0, 25, 0);
                Slow.Activate(0.5f);
                Turning.SetLifespan(100);
                Turning.SetRenderingValues("FX_Fireball", 1, Color.White, 225, 25, 125);
                Turning.Activate(0.5f);
                for (int i = 0; i < 50; i++) { Slow.Update(); Turning.Update(); }
                // After 50 updates both particles sit at their middle value, 25. Slow climbs there
                // from 0 and Turning falls there from 225.
                Assert.Equal(25, Slow.Fade.A);
                Assert.Equal(25, Turning.Fade.A);
                for (int i = 0; i < 49; i++) Turning.Update();
                // After 99 updates Turning is at 123, two short of its end value, 125.
                Assert.Equal(123, Turning.Fade.A);
            });
        }

        [Fact]
        public void MovingTheOriginCarriesTheLiveParticles()
        {
            _Game.Do(() =>
            {
                ParticleSystem Particles = new ParticleSystem(_Game.Scene, 1);
                int Index = Particles.InitialiseEmitter(5, 5, 1, 0, new Point(10, 10));
                Particles.SetPositionAndDirection(new Vector2(100, 100), 0, 0);
                Particles.SetRenderingValues("FX_Fireball", 1, 255, 255, 0);
                Particles.ActivateEmitter();
                Run(Particles, 1);
                // Moving the origin takes every particle with it.
                Particles.UpdatePositionAndDirection(Index, new Vector2(150, 100), MathHelper.PiOver2);
                Assert.Equal(new Vector2(150, 100), Particles.GetOrigin(Index));
                Particle[] Live = GameFixture.Get<Particle[]>(GameFixture.Get<Emitter[]>(Particles, "_Emitters")[0], "_Particles");
                // Checks every slot of the emitter's particle array, live or not.
                Assert.All(Live, Particle => Assert.Equal(new Vector2(150, 100), Particle.Position));
            });
        }
    }
}
