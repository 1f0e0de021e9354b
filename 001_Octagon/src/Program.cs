/*
 * Entry point: creates GameMain, runs its loop and disposes it on exit.
 */
namespace Octagon
{
	static class Program
	{
		static void Main(string[] args)
		{
			using(GameMain game = new GameMain())
			{
				game.Run();
			}
		}
	}
}
