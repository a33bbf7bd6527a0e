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

        [Fact]
        public void RunningSceneFadesOutBeforeTheNextFadesIn()
        {
            TitleScene Title = _Game.Show<TitleScene>("TitleScene");
            OptionsScene Options = _Game.SceneNamed<OptionsScene>("OptionsScene");
            int Frames = _Game.Do(() =>
            {
                int Count = 0;
                while (Options.Status == Scene.SceneStatus.Inactive)
                {
                    // Asked again while exiting, as IntroScene asks, the fade goes on
                    _Game.Game.SceneManager.ActivateScene("OptionsScene");
                    Assert.True(Title.Status == Scene.SceneStatus.Exiting || Count >= 16);
                    _Game.Frames(1);
                    Count++;
                }
                return Count;
            });
            Assert.InRange(Frames, 16, 18);
            Assert.Equal(Scene.SceneStatus.Inactive, Title.Status);
            Assert.False(Title.Enabled || Title.Visible);
            Assert.Equal(Scene.SceneStatus.Starting, Options.Status);
            _Game.Until(() => Options.Status == Scene.SceneStatus.Running, 20);
            _Game.Show<TitleScene>("TitleScene");
        }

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
                Particles.SetEmitterPersistant(5);
                Particles.ActivateEmitter();
                Run(Particles, 20);
                Assert.Equal(5, Live(Particles));

                Particles.ShutdownEmitter(Index);
                Assert.False(Particles.EmitterIsRunning(Index));
                Index = Particles.InitialiseEmitter(30, 1, 1, 0, new Point(50, 50));
                Particles.SetRenderingValues("FX_Fireball", 1, 255, 255, 0);
                Particles.SetEmitterPersistant();
                Particles.ActivateEmitter();
                Run(Particles, 40);
                Assert.Equal(30, Live(Particles));
                Particles.DeactivateEmitter(Index);
                Run(Particles, 60);
                Assert.False(Particles.EmitterIsRunning(Index));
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
                Particles.UpdatePositionAndDirection(Index, new Vector2(150, 100), MathHelper.PiOver2);
                Assert.Equal(new Vector2(150, 100), Particles.GetOrigin(Index));
                Particle[] Live = GameFixture.Get<Particle[]>(GameFixture.Get<Emitter[]>(Particles, "_Emitters")[0], "_Particles");
                Assert.All(Live, Particle => Assert.Equal(new Vector2(150, 100), Particle.Position));
            });
        }
    }
}
