// Stand-in for the PlayMaker plug-in: only its namespace, which the game names in a using directive.
namespace HutongGames.PlayMaker {
	public static class PlayMakerPlaceholder { }
}
