/*
 * Each test boots the game with Play.Boot, adds a small test component through Add<T>, and
 * advances time with Engine.Run or scripted Play.Do steps. It then compares the component's log
 * with an exact expected sequence. The timer, message and touch tests depend on frame counts read
 * from Time.frameCount before and after those runs. Most tests end with Play.NoErrors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Rules of the game's own base classes and helpers: timers, frame gaps, the per-name messages,
/// touch watches, scene messages, screens and texts. Base-class rules run on a small subclass added
/// to the booted scene, so the engine drives it.
/// </summary>
public class FrameworkTests
{
	/// <summary>
	/// Makes the protected timer methods public so tests can call them; log holds every firing in
	/// order.
	/// </summary>
	class Timers : MonoBehaviourExtension
	{
		public List<string> log = new List<string>();
		public int chain;

		public void A() { log.Add("A"); }
		public void B() { log.Add("B"); }
		public void Data(object d) { log.Add("D" + d); }
		/// <summary>
		/// Logs whether Chain is still pending while it runs, then re-arms itself until chain
		/// reaches 3, giving three entries 0.1 s apart.
		/// </summary>
		public void Chain() { log.Add("chain " + IsInvoke(Chain)); if (++chain < 3) Invoke(Chain, 0.1f); }

		public void Later(Action a, float s) { Invoke(a, s); }
		public void Later(Action<object> a, object d, float s) { Invoke(a, d, s); }
		public void Again(Action a, float s) { ReInvoke(a, s); }
		public bool Pending(Action a) { return IsInvoke(a); }
		public void Cancel(Action a) { CancelInvoke(a); }
		public void CancelAll() { CancelInvoke(); }
	}

	/// <summary>
	/// Both hooks are private, so Derived cannot override them; the test shows which of the two a
	/// subclass hides.
	/// </summary>
	class Base : MonoBehaviourExtension
	{
		public List<string> log = new List<string>();
		private void OnStart() { log.Add("base start"); }
		private void OnUpdate() { log.Add("base update"); }
	}

	class Derived : Base
	{
		private void OnStart()
		{
			log.Add("start " + Time.frameCount);
			// The outer callback runs one frame after OnStart and the nested one a frame later:
			// start on f, gap on f + 1, nested on f + 2.
			GapInvoke(() => { log.Add("gap " + Time.frameCount); GapInvoke(() => log.Add("nested " + Time.frameCount)); });
		}
	}

	class Watcher : MonoBehaviourExtension
	{
		public List<string> log = new List<string>();
		/// <summary>
		/// Touch callbacks reach this object only after it opts in here.
		/// </summary>
		private void OnAwake() { UseTouchEventExtension(); }
		protected override ReturnTouchState OnTouch_Began(Touch t)
		{
			log.Add("began");
			// Only touches that begin left of x 640 are watched.
			return t.position.x < 640 ? ReturnTouchState.ADD_WATCH : ReturnTouchState.NOTHING;
		}
		protected override ReturnTouchState OnTouch_Exists(Touch t)
		{
			log.Add("exists " + Time.frameCount);
			// Moving past x 1000 drops the watch.
			return t.position.x > 1000 ? ReturnTouchState.REMOVE_WATCH : ReturnTouchState.NOTHING;
		}
		protected override void OnTouch_Finish(Touch t) { log.Add("finish"); }
	}

	static T Add<T>() where T : Component
	{
		// A fresh object named after the type, so the component joins the booted scene and gets
		// the engine's messages.
		return new GameObject(typeof(T).Name).AddComponent<T>();
	}

	[Fact]
	public void Invoke_RunsOnRealTimeWhilePaused_OncePerCall()
	{
		Play.Boot();
		Timers t = Add<Timers>();
		// With time paused the timers still fire on real time: nothing after 0.4 s, all four by
		// 0.6 s. Both identical A calls fire, in the order they were queued.
		Time.timeScale = 0;
		t.Later(t.A, 0.5f);
		t.Later(t.A, 0.5f);
		t.Later(t.Data, 1, 0.5f);
		t.Later(t.Data, 2, 0.5f);
		Engine.Run(0.4f);
		Assert.Empty(t.log);
		Engine.Run(0.2f);
		Assert.Equal(new[] { "A", "A", "D1", "D2" }, t.log);
		Assert.False(t.Pending(t.A));

		// A chain that re-arms itself sees its own entry gone while it runs.
		t.log.Clear();
		t.Chain();
		Engine.Run(1);
		// Run(1) leaves enough time for both 0.1 s re-arms.
		Assert.Equal(new[] { "chain False", "chain False", "chain False" }, t.log);
		Play.NoErrors();
	}

	[Fact]
	public void ReInvokeAndCancel_MatchEqualDelegates()
	{
		Play.Boot();
		Timers t = Add<Timers>();
		t.Again(t.B, 0.2f);
		// An equal delegate replaces the 0.2 s entry, so B fires once, at 0.3 s: nothing by 0.25
		// s, one B by 0.35 s.
		t.Again(new Action(t.B), 0.3f);
		t.Later(t.A, 0.2f);
		t.Later(t.A, 0.3f);
		Assert.True(t.Pending(new Action(t.A)));
		// A separate but equal delegate cancels both queued A entries.
		t.Cancel(new Action(t.A));
		Assert.False(t.Pending(t.A));
		Engine.Run(0.25f);
		Assert.Empty(t.log);
		Engine.Run(0.1f);
		Assert.Equal(new[] { "B" }, t.log);

		t.Later(t.A, 0.1f);
		t.Later(t.Data, 1, 0.1f);
		// Clears plain and data timers alike, so only the earlier B stays in the log.
		t.CancelAll();
		Engine.Run(0.5f);
		Assert.Equal(new[] { "B" }, t.log);
		Play.NoErrors();
	}

	[Fact]
	public void Messages_MostDerivedOnly_UpdateWhilePaused_GapInvokeOnLaterFrames()
	{
		Play.Boot();
		Derived d = Add<Derived>();
		Time.timeScale = 0;
		int f = Time.frameCount;
		// Four paused frames: f start then update, f + 1 gap, f + 2 nested, f + 3 update only.
		Engine.Run(4 / 60f);
		// Base's private OnStart is hidden by Derived's; its OnUpdate runs on every paused frame.
		Assert.Equal(new[] { "start " + f, "base update", "gap " + (f + 1), "base update", "nested " + (f + 2), "base update", "base update" }, d.log);
		Play.NoErrors();
	}

	[Fact]
	public void TouchWatch_ExistsEveryFrameUntilLiftOrRemove()
	{
		Play.Boot();
		Watcher w = Add<Watcher>();
		int began = Time.frameCount;
		Play.Do("down 100 100", "move 200 120");
		// The frame before the lift; Exists is expected on each frame from began + 1 to last,
		// which is last - began entries.
		int last = Time.frameCount - 1;
		Play.Do("up");
		List<string> expected = new List<string> { "began" };
		expected.AddRange(Enumerable.Range(began + 1, last - began).Select(f => "exists " + f));
		expected.Add("finish");
		Assert.Equal(expected, w.log);

		// REMOVE_WATCH ends the watch without Finish; a touch not watched gets neither.
		w.log.Clear();
		Play.Do("down 100 100");
		w.log.Clear();
		int moved = Time.frameCount;
		// Moving to x 1100 gives one Exists on frame moved, and the lift sends no Finish. The
		// touch at x 900 is not watched, so it logs only began.
		Play.Do("move 1100 100", "up", "down 900 100", "up");
		Assert.Equal(new[] { "exists " + moved, "began" }, w.log);
		Play.NoErrors();
	}

	[Fact]
	public void MessageManager_HandlerRemovingItselfDuringSend_DuplicateListenIgnored()
	{
		Play.Boot();
		List<string> log = new List<string>();
		Action<MessageEvent> once = null;
		// Removes itself in the middle of the first Send, so it logs once.
		once = e => { log.Add("once"); Ref.mess.Remove(999, once); };
		Action<MessageEvent> every = e => log.Add("every " + e.Get<string>());
		Ref.mess.Listen(999, once);
		Ref.mess.Listen(999, every);
		Ref.mess.Listen(999, every);
		// every logs once per Send although it was listened twice; Get<string> picks "x" out of
		// (1, "x").
		Ref.mess.Send(999, new MessageEvent(1, "x"));
		Ref.mess.Send(999, new MessageEvent("y"));
		Assert.Equal(new[] { "once", "every x", "every y" }, log);
		// One Remove undoes any number of Listens.
		Ref.mess.Remove(999, every);
		Assert.False(Ref.mess.IsListen(999, every));
		Play.NoErrors();
	}

	[Fact]
	public void Screens_FindInactiveSubScreens_MissingPathsGiveNull()
	{
		Play.Boot();
		// After seven seconds the back key opens the quit sub-screen over the menu.
		Play.Do("wait 7", "back");
		Assert.Contains("sub-screen MenuScreen/QuitSubScreen (open)", Play.Screen());
		MenuScreen menu = Reference.Get<MenuScreen>();
		// The loading sub-screen is inactive but is still found.
		Assert.NotNull(menu.GetSubScreen<LoadingSubScreen>());
		Assert.Null(menu.Get("AllState/NoSuch"));
		Assert.Null(menu.Get<TextMesh>("AllState/NoSuch"));
		Play.NoErrors();
	}

	[Fact]
	public void Texts_SuffixTrimmedOnce_MissingKeyGivesKey_ArgsFormatted()
	{
		Assert.Equal("Cancel", "CancelButton".TrimEndN("Button"));
		// Only one trailing suffix goes; "Buttons" does not end with it, so it stays whole.
		Assert.Equal("Button", "ButtonButton".TrimEndN("Button"));
		Assert.Equal("Buttons", "Buttons".TrimEndN("Button"));
		Play.Boot();
		Assert.Equal("noSuchKey", Localization.Get("noSuchKey"));
		// The argument fills the text's {0}; without arguments the placeholder stays as it is.
		Assert.Equal("Purchase failed: x", Localization.Get("buyCrystalFail", "x"));
		Assert.Equal("Purchase failed: {0}", Localization.Get("buyCrystalFail"));
		// A manager in a later scene finds the texts loaded and reports the font picked at boot.
		Font font = Reference.Get<LocalizationManager>().selectFonts;
		Assert.NotNull(font);
		// A new manager returns the very same Font object rather than picking another.
		Assert.Same(font, new GameObject("LocalizationManager").AddComponent<LocalizationManager>().selectFonts);
	}
}
