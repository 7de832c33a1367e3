using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// The "screen" command: what the player would see, as text. Active screens and sub-screens,
/// every active text and button by object path, and in a level the field, one character per cell.
/// </summary>
static class View
{
	public static string Screen()
	{
		StringBuilder sb = new StringBuilder();
		sb.AppendLine("scene " + Application.loadedLevelName + ", " + Time.timeSinceLevelLoad.ToString("0.0") + " s in, time scale " + Time.timeScale + ", screen " + UnityEngine.Screen.width + "x" + UnityEngine.Screen.height);
		List<KeyValuePair<string, GameObject>> objects = new List<KeyValuePair<string, GameObject>>();
		_Collect(Engine.Roots().Select(r => r.transform), "", objects);
		foreach (KeyValuePair<string, GameObject> o in objects)
		{
			if (o.Value.GetComponent<UIScreen>() != null) sb.AppendLine("screen " + o.Key);
			UISubScreen sub = o.Value.GetComponent<UISubScreen>();
			if (sub != null) sb.AppendLine("sub-screen " + o.Key + (sub.isShow ? " (open)" : " (closed)"));
		}
		foreach (KeyValuePair<string, GameObject> o in objects)
		{
			TextMesh text = o.Value.GetComponent<TextMesh>();
			tk2dTextMesh tk2dText = o.Value.GetComponent<tk2dTextMesh>();
			string value = text != null ? text.text : tk2dText != null ? tk2dText.text : null;
			if (!string.IsNullOrEmpty(value)) sb.AppendLine("text " + o.Key + ": " + value.Replace("\n", "\\n"));
		}
		bool isLocked = Object.FindObjectOfType(typeof(tk2dUIManager)) == null;
		foreach (KeyValuePair<string, GameObject> o in objects)
		{
			tk2dUIToggleButton toggle = o.Value.GetComponent<tk2dUIToggleButton>();
			if (o.Value.GetComponent<tk2dUIItem>() != null) sb.AppendLine("button " + o.Key + (toggle != null ? (toggle.IsOn ? " (on)" : " (off)") : "") + (isLocked ? " (locked)" : ""));
		}
		foreach (string gui in Engine.guiButtons) sb.AppendLine("gui button " + gui);
		foreach (KeyValuePair<string, GameObject> o in objects.Where(o => SHOWN.IsMatch(o.Key)))
		{
			sb.AppendLine("shows " + o.Key);
			if (o.Key.EndsWith("FailScreen(Clone)/Animate3")) _Runner(sb, o.Value.transform);
		}
		string music = string.Join(", ", ((AudioSource[])Object.FindObjectsOfType(typeof(AudioSource)))
			.Where(a => a.isPlaying && a.clip != null && a.clip.name.StartsWith("Background")).Select(a => a.clip.name));
		sb.AppendLine("music: " + (music == "" ? "none" : music));
		_Level(sb);
		return sb.ToString();
	}

	/// <summary>
	/// Sprites a player looks for beside texts and buttons: stars of the level planes and of the
	/// win screen, locks, the secret plane, the rotate overlay, the tutorial hand and the fail
	/// screen's animation.
	/// </summary>
	static readonly Regex SHOWN = new Regex(@"(^|/)(Star\d|Lock|SecretPlane\(Clone\)|RotateSubScreen|Finger\(Clone\)|Animate\d)$|/Star(Stand|Move)/Sprite$|/StarScore/Star$");

	/// <summary>
	/// The fail screen's runner: heights above the screen's centre, and how far ahead of the
	/// runner each block and the Life are.
	/// </summary>
	static void _Runner(StringBuilder sb, Transform game)
	{
		Transform runner = game.Find("Packman");
		float centre = game.parent.Find("CenterPoint").localPosition.y;
		System.Func<Transform, string> at = t => Mathf.RoundToInt(t.localPosition.x - runner.localPosition.x) + "/" + Mathf.RoundToInt(t.localPosition.y - centre);
		sb.AppendLine("runner: height " + Mathf.RoundToInt(runner.localPosition.y - centre) + ", blocks (ahead/height) "
			+ string.Join(" ", game.Cast<Transform>().Where(t => t.name == "Block").Select(at)) + ", life " + at(game.Find("Life")));
	}

	/// <summary>
	/// Active objects depth first, each with its path from the root. A name that an earlier active
	/// sibling has already gets "#n", its place among them (as "click" takes it).
	/// </summary>
	static void _Collect(IEnumerable<Transform> level, string path, List<KeyValuePair<string, GameObject>> list)
	{
		Dictionary<string, int> seen = new Dictionary<string, int>();
		foreach (Transform t in level.Where(t => t.gameObject.activeSelf))
		{
			int n;
			seen[t.name] = n = seen.TryGetValue(t.name, out n) ? n + 1 : 1;
			string name = path + t.name + (n > 1 ? "#" + n : "");
			list.Add(new KeyValuePair<string, GameObject>(name, t.gameObject));
			_Collect(t.Cast<Transform>(), name + "/", list);
		}
	}

	/// <summary>
	/// The field from the top row down: '#' pixel, 'A' armor, 'S' strong, 'B' build, '.' empty;
	/// units by letter (see the legend), '*' a star.
	/// </summary>
	static void _Level(StringBuilder sb)
	{
		GridLevel grid = Object.FindObjectOfType(typeof(GridLevel)) as GridLevel;
		LevelManager level = Object.FindObjectOfType(typeof(LevelManager)) as LevelManager;
		if (grid == null || level == null) return;
		sb.AppendLine("level " + level.currentLevel + ", " + (level.isPlay ? "playing" : "paused") + ", cut " + Mathf.FloorToInt(level.complete01 * 100)
			+ "% of the goal, " + grid.pixelCounter + " pixels left, star score " + level.needScoreToStar);
		sb.AppendLine("bonuses: " + string.Join(", ", level.GetActiveBonus().Select(b => b.isTime ? b.id + " " + b.time.ToString("0") + " s" : b.id)));
		foreach (KeyValuePair<int, LevelManager.TouchDetail> line in level.touchLines)
		{
			sb.AppendLine("line " + line.Key + " from " + line.Value.startPoint + " to " + line.Value.endPoint + (line.Value.isBreak ? ", broken" : ""));
		}
		GridLevel.GridPixel[,] cells = grid.getNativeGrid;
		char[,] map = new char[cells.GetLength(0), cells.GetLength(1)];
		foreach (GridLevel.GridPixel p in cells)
		{
			map[p.pos.x, p.pos.y] = !p.isExists ? '.' : p.isArmor ? 'A' : p.isStrong ? 'S' : p.isBuild ? 'B' : '#';
		}
		List<string> kinds = new List<string>();
		List<string> legend = new List<string>();
		foreach (IGrouping<string, Enemy> kind in Enemy.enemyInsts.Where(e => e != null && e.GetComponent<Star>() == null).GroupBy(e => e.GetType().Name))
		{
			char letter = (char)('a' + kinds.Count % 26);
			kinds.Add(kind.Key);
			legend.Add(letter + " " + kind.Key + " x" + kind.Count());
			foreach (Enemy e in kind) _Mark(grid, map, e.transform, letter);
		}
		Star[] stars = (Star[])Object.FindObjectsOfType(typeof(Star));
		foreach (Star star in stars) _Mark(grid, map, star.transform, '*');
		if (stars.Length > 0) legend.Add("* star x" + stars.Length);
		sb.AppendLine("units: " + string.Join(", ", legend));
		for (int y = map.GetLength(1) - 1; y >= 0; y--)
		{
			for (int x = 0; x < map.GetLength(0); x++) sb.Append(map[x, y]);
			sb.AppendLine();
		}
	}

	static void _Mark(GridLevel grid, char[,] map, Transform unit, char letter)
	{
		IntVector2 c = grid.GetLocalByGlobal(unit.position);
		if (c.x >= 0 && c.y >= 0 && c.x < map.GetLength(0) && c.y < map.GetLength(1)) map[c.x, c.y] = letter;
	}
}
