// Stand-in for the Google Play Games plug-in: activation only; sign-in and reports go through the
// engine's Social, which answers for a local player.
namespace GooglePlayGames {
	public class PlayGamesPlatform {
		public static bool DebugLogEnabled;

		public static void Activate() { }
	}
}

namespace GooglePlayGames.BasicApi {
	// Only named by a using directive in the game.
	public static class BasicApiPlaceholder { }
}
