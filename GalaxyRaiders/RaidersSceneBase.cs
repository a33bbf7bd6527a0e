/*
 * Base for the game's scenes, giving typed access to the owning game and to the Configuration and
 * GameData fetched from game services on every read.
 */
using TelleFen;

namespace GalaxyRaiders
{
	public class RaidersSceneBase : Scene
	{
		public const float LineHeight = 20;

		public Configuration Config
		{
			get { return (Configuration)Game.Services.GetService(typeof(Configuration)); }
		}

		public GameData CurrentGame
		{
			get { return (GameData)Game.Services.GetService(typeof(GameData)); }
		}

		public Raiders Owner
		{
			get { return (Raiders)_Owner; }
		}

		public RaidersSceneBase(Raiders Owner) : base(Owner, true, true)
		{
		}
	}
}
