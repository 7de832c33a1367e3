// Stand-in for the Google Play Games plug-in: activation only; sign-in fails in the engine's Social.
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
