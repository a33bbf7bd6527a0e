/*
 * Entry point: creates the Raiders game, runs it, and disposes it when Run returns.
 */
namespace GalaxyRaiders
{
	public static class Program
	{
		static void Main()
		{
			using (Raiders Game = new Raiders())
				Game.Run();
		}
	}
}
