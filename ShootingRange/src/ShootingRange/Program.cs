using ShootingRange;

namespace ShootingRange
{
#if WINDOWS || XBOX
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		static void Main(string[] args)
		{
			using (GameShell game = new GameShell())
			{
				game.Run();
			}
		}
	}
#endif
}
