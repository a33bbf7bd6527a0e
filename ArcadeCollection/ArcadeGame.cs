using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TelleFen;

namespace Tellenex.ArcadeCollection
{
	/// <summary>
	/// Holds state shared by every arcade scene: the credit manager and the leaderboards, keyed by
	/// name.
	/// </summary>
	public class ArcadeGame : GameWrapper
	{
		/// <summary>
		/// Class for handling credit allocation and utilisation in the Arcade
		/// collection games. Transient object, set up at the start of every
		/// game. It's just all in one little class for ease of use, really.
		/// </summary>
		public CreditHandler CreditManager;

		/// <summary>
		/// Accessible from all scenes in all Arcade games, day can get/set to help
		/// manage the leaderboards.
		/// </summary>
		public Dictionary<string, Leaderboard> Leaderboards;

		/// <summary>
		/// Initializes a new instance of the <see cref="ArcadeGame"/> class.
		/// </summary>
		/// <param name="Orientation">The initial setup of the game window.</param>
		public ArcadeGame(DisplayOrientation Orientation)
			: base(Orientation)
		{
			Leaderboards = new Dictionary<string, Leaderboard>();
		}

		public void InitializeCreditManager(string GameNamespace, Guid WebKey, Guid SecretKey)
		{
			InitializeCreditManager(GameNamespace, WebKey, SecretKey, false);
		}

		/// <summary>
		/// Each call replaces CreditManager. SimulateWebFailure must be set before Initialize,
		/// because Initialize starts the first web exchange.
		/// </summary>
		public void InitializeCreditManager(string GameNamespace, Guid WebKey, Guid SecretKey, bool SimulateFail)
		{
			CreditManager = new CreditHandler(GameNamespace, WebKey, SecretKey);
			CreditManager.SimulateWebFailure = SimulateFail;
			CreditManager.Initialize();
		}
	}
}
