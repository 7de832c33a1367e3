// Stand-in for the RevMob ad SDK: it starts only on Android, so here Start gives null.
using System.Collections.Generic;

public class RevMob {
	public static RevMob Start(Dictionary<string, string> appIds, string gameObjectName) {
		return null;
	}

	public RevMobFullscreen CreateFullscreen() {
		return new RevMobFullscreen();
	}
}

public class RevMobFullscreen {
	public void Show() { }
	public void Hide() { }
}
