// Stand-in for the RevMob ad SDK: Start gives a session whose fullscreen ad prints when shown.
using System.Collections.Generic;
using UnityEngine;

public class RevMob {
	public static RevMob Start(Dictionary<string, string> appIds, string gameObjectName) {
		return new RevMob();
	}

	public RevMobFullscreen CreateFullscreen() {
		return new RevMobFullscreen();
	}
}

public class RevMobFullscreen {
	public void Show() { Debug.Log("RevMob: fullscreen ad shown"); }
	public void Hide() { }
}
