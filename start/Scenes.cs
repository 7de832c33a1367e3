/*
 * Builds the game's scenes and templates in code. Build holds small helpers that make objects by
 * slash path and attach components. Prefabs makes every template once per boot, storing them in
 * static fields and two dictionaries. Scenes registers three scene builders that lay out the scene
 * roots and wire their fields. Roots are made inactive and queued, their fields are filled, and
 * only Build.Activate wakes them, in queue order. Prefabs.Make must run before any scene builds,
 * because Data.SetLabels and the builders read its fields and dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Makes scene objects and prefabs. A scene's roots stay inactive until Activate, so that their
/// components get the editor's fields before Awake, and wake in the order they were made.
/// </summary>
static class Build
{
	/// <summary>
	/// Roots made since the last Activate, in the order they were made.
	/// </summary>
	static readonly List<GameObject> _roots = new List<GameObject>();

	/// <summary>
	/// The root is inactive from the start, so the components added here and the fields the caller
	/// sets wait for Activate before any Awake runs. The root is queued for that call.
	/// </summary>
	public static GameObject Root(string name, params Type[] comps)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		_roots.Add(go);
		return Add(go, comps);
	}

	/// <summary>
	/// Wakes the queued roots in the order Root made them. A scene therefore lists its roots in the
	/// order their Awakes depend on, as Boot does by putting Config last.
	/// </summary>
	public static void Activate()
	{
		// Taken out first: the boot scene's Config loads the menu from its Awake, which builds anew.
		GameObject[] roots = _roots.ToArray();
		_roots.Clear();
		foreach (GameObject root in roots)
		{
			// A root destroyed before its turn compares equal to null under UnityEngine.Object's
			// equality and is skipped.
			if (root != null) root.SetActive(true);
		}
	}

	/// <summary>
	/// A template from the engine rather than a scene root, so it is not queued and Activate never
	/// touches it.
	/// </summary>
	public static GameObject Prefab(string name, params Type[] comps)
	{
		return Add(Engine.NewPrefab(name), comps);
	}

	/// <summary>
	/// Components are added in array order. Callers rely on that order, putting the component that
	/// needs the others last.
	/// </summary>
	public static GameObject Add(GameObject go, params Type[] comps)
	{
		foreach (Type type in comps) go.AddComponent(type);
		return go;
	}

	/// <summary>
	/// The object at path ("a/b/c") below parent, its missing parts made, with the components added.
	/// </summary>
	public static GameObject Obj(GameObject parent, string path, params Type[] comps)
	{
		// Example: once "AllState/CenterPoint" exists, Obj(s, "AllState/CenterPoint/Head") reuses
		// both and makes only "Head". Asking again for an existing path adds the components once
		// more to the same object.
		GameObject go = parent;
		foreach (string part in path.Split('/'))
		{
			// Find with a single name looks only at direct children, so each part steps exactly
			// one level down.
			Transform child = go.transform.Find(part);
			go = child != null ? child.gameObject : New(go, part);
		}
		return Add(go, comps);
	}

	/// <summary>
	/// A new child, even when one of that name exists.
	/// </summary>
	public static GameObject New(GameObject parent, string name, params Type[] comps)
	{
		// The local transform is reset, so the child sits at its parent's origin, unrotated and at
		// scale one, wherever the parent is placed.
		Transform child = new GameObject(name).transform;
		child.parent = parent.transform;
		child.localPosition = Vector3.zero;
		child.localRotation = Quaternion.identity;
		child.localScale = Vector3.one;
		return Add(child.gameObject, comps);
	}

	public static GameObject Off(GameObject go)
	{
		go.SetActive(false);
		return go;
	}

	public static GameObject At(GameObject go, float x, float y)
	{
		// Replaces the whole local position, so z becomes 0.
		go.transform.localPosition = new Vector3(x, y, 0);
		return go;
	}

	/// <summary>
	/// A blank sprite of the given size (1 unit = 1 pixel).
	/// </summary>
	public static GameObject Spr(GameObject parent, string path, float w = 32, float h = 32, Type type = null)
	{
		// The type must be one that GetComponent<tk2dBaseSprite> finds in Size; otherwise Size
		// fails on null. Example: Spr(go, "Eye", 16, 16) puts a 16 by 16 tk2dSprite at "Eye".
		return Size(Obj(parent, path, type ?? typeof(tk2dSprite)), w, h);
	}

	public static GameObject Size(GameObject go, float w, float h)
	{
		go.GetComponent<tk2dBaseSprite>().size = new Vector2(w, h);
		return go;
	}

	public static TextMesh Txt(GameObject parent, string path, string text = "")
	{
		// The text starts empty unless given; Loc and Counter build on this.
		TextMesh t = Obj(parent, path, typeof(TextMesh)).GetComponent<TextMesh>();
		t.text = text;
		return t;
	}

	/// <summary>
	/// A counter: an icon with its "Text".
	/// </summary>
	public static void Counter(GameObject parent, string path)
	{
		// Example: Counter(shop, "Head/TotalCrystalCounter") makes a 40 by 40 sprite there and a
		// TextMesh at "Head/TotalCrystalCounter/Text".
		Spr(parent, path, 40, 40);
		Txt(parent, path + "/Text");
	}

	/// <summary>
	/// A text the code fills through its localization.
	/// </summary>
	public static TextMesh Loc(GameObject parent, string path)
	{
		TextMesh t = Txt(parent, path);
		// The localization component goes on an empty text; Dialog sets the head's text on the
		// returned TextMesh afterwards.
		t.gameObject.AddComponent<TextMeshLocalization>();
		return t;
	}

	/// <summary>
	/// A tk2d button that sends its handlers by name, with itself, to target.
	/// </summary>
	public static GameObject Btn(GameObject parent, string path, GameObject target, string click, string down = "", string up = "")
	{
		// Every button is a 160 by 100 sprite. When the path names an existing object, as
		// ShopItem's "Container" does, that object itself becomes the button. The target may be
		// null, as for AdInPlay and the level plane.
		GameObject go = Spr(parent, path, 160, 100);
		tk2dUIItem item = go.AddComponent<tk2dUIItem>();
		item.sendMessageTarget = target;
		item.SendMessageOnClickMethodName = click;
		item.SendMessageOnDownMethodName = down;
		item.SendMessageOnUpMethodName = up;
		return go;
	}

	/// <summary>
	/// A button "&lt;id&gt;Button" whose click BroadcastUp on target passes on as id.
	/// </summary>
	public static GameObject Id(GameObject parent, string path, GameObject target)
	{
		// Example: Id(go, "Form/Buttons/Close", go) makes "Form/Buttons/CloseButton", whose click
		// calls OnClickButton on go.
		return Btn(parent, path + "Button", target, "OnClickButton");
	}

	public static GameObject Toggle(GameObject parent, string path, GameObject target, string toggle, string down = "", string up = "")
	{
		// The click name is empty, so a tap reaches the target only through the toggle's handler;
		// the down and up names still go through the item.
		GameObject go = Btn(parent, path, target, "", down, up);
		tk2dUIToggleButton button = go.AddComponent<tk2dUIToggleButton>();
		// The toggle is pointed at the same tk2dUIItem that Btn made.
		button.uiItem = go.GetComponent<tk2dUIItem>();
		button.sendMessageTarget = target;
		button.SendMessageOnToggleMethodName = toggle;
		return go;
	}

	/// <summary>
	/// An animator with the named clips (one "Default" when none), each of that many frames.
	/// </summary>
	public static GameObject Anim(GameObject go, int frames, params string[] clips)
	{
		// Example: Anim(go, 4, "Default", "PackmanDie") gives two clips of four frames each; with
		// no names it gives a single "Default" clip.
		go.AddComponent<tk2dSpriteAnimator>().clips = (clips.Length > 0 ? clips : new[] { "Default" })
			.Select(n => new tk2dSpriteAnimationClip { name = n, frames = new tk2dSpriteAnimationFrame[frames] }).ToArray();
		return go;
	}

	/// <summary>
	/// A box crossing z = 0, for the line raycast, and a body that moves by its velocity.
	/// </summary>
	public static GameObject Body(GameObject go, float size, bool isKinematic = false)
	{
		// The box is size by size across and 20 deep. In every call here, size matches the
		// sprite's own side.
		go.AddComponent<BoxCollider>().size = new Vector3(size, size, 20);
		// Left false, physics moves the body; Trace sets it to true afterwards for pieces their
		// owner places.
		go.AddComponent<Rigidbody>().isKinematic = isKinematic;
		return go;
	}
}

/// <summary>
/// Templates the code instantiates or spawns, made once per boot (prefabs outlive scene loads).
/// </summary>
static class Prefabs
{
	/// <summary>
	/// A 66 by 2 texture handed to MenuManager and AppManager.
	/// </summary>
	public static Texture2D spector;
	public static GameObject pixel8, pixel32, pixelScore, crystal, poleRed, poleYellow, touchPoint, touchLine, touchCircle, touchNot, finger;
	public static GameObject bonusScore, starStand, starMove, qblockRandom, qblockDestroy, qblockUnit, qblockStar, chartboost, adsEnemy;
	public static GameObject achievement, message, quit, buyBarrier, buyLocation, recharge, promocode, shop, itemShop, itemShopCrystal, itemShopPromo;
	public static GameObject menuPixel, levelPlace, levelPlaceLock, locationPlace, secretPlane, fail, failBlock;
	/// <summary>
	/// Keyed by prefab name, which is the class name unless Unit is given another name. Data looks
	/// units up by these keys.
	/// </summary>
	public static readonly Dictionary<string, GameObject> units = new Dictionary<string, GameObject>();
	/// <summary>
	/// Keyed by bonus id. Data.SetLabels reads it through Bonus, so Make has to run first.
	/// </summary>
	public static readonly Dictionary<string, GameObject> bonus = new Dictionary<string, GameObject>();

	/// <summary>
	/// The order here matters. pixel8 must exist before MakeUnits hands it to the stars, and the
	/// units must exist before QBlock and MetamorphEnemy read the dictionary. Both dictionaries are
	/// cleared so that entries from an earlier boot do not stay.
	/// </summary>
	public static void Make()
	{
		spector = new Texture2D(66, 2) { name = "spector" };
		pixel8 = Sprite("Pixel8", 8);
		pixel32 = Sprite("Pixel32", 32);
		pixelScore = Build.Anim(Sprite("PixelScore", 8), 3);
		crystal = Sprite("Crystal", 32);
		poleRed = Sprite("PixelPoleRed", 10);
		poleYellow = Sprite("PixelPoleYellow", 10);
		touchPoint = Sprite("TouchPoint", 32);
		touchLine = Build.Prefab("TouchLine", typeof(tk2dTiledSprite));
		touchCircle = Sprite("TouchCircle", 64);
		touchNot = Sprite("TouchNot", 32);
		finger = Build.Prefab("Finger");
		Build.Anim(Build.Spr(finger, "Sprite", 64, 64), 2);
		// "Tap" stays inactive; the next Obj call finds it and makes its own "Tap" child.
		Build.Off(Build.Obj(finger, "Tap", typeof(tk2dTextMesh))).GetComponent<tk2dTextMesh>().text = "Tap";
		Build.Obj(finger, "Tap/Tap", typeof(tk2dTextMesh)).GetComponent<tk2dTextMesh>().text = "Tap";
		bonusScore = Build.Prefab("BonusScore", typeof(TextMesh));
		chartboost = Build.Prefab("Chartboost");
		MakeAdsEnemy();
		bonus.Clear();
		foreach (string id in new[] { "life", "armor", "stop", "slow", "2x" })
		{
			// Each icon is "Bonus_<id>" with a Bonus component, a still front and an eight-frame
			// back.
			GameObject icon = bonus[id] = Build.Prefab("Bonus_" + id, typeof(Bonus));
			Build.Spr(icon, "Front", 64, 64);
			Build.Anim(Build.Spr(icon, "Back", 64, 64), 8);
		}
		MakeUnits();
		MakeDialogs();
		MakeMenu();
		MakeFail();
		achievement = Build.Prefab("AchievementVisual", typeof(AchievementVisual));
		Build.Spr(achievement, "Container", 600, 200);
		Build.Loc(achievement, "Container/Text");
		Build.Btn(achievement, "Container/CloseButton", achievement, "OnCloseButtonClick");
	}

	static GameObject Sprite(string name, float size)
	{
		// Every sprite template is square, with size as its side in units.
		GameObject go = Build.Prefab(name, typeof(tk2dSprite));
		go.GetComponent<tk2dSprite>().size = new Vector2(size, size);
		return go;
	}

	/// <summary>
	/// One prefab per unit class; the unit component comes last so that its Awake finds the rest.
	/// </summary>
	static GameObject Unit(Type type, float speed, float rotate = 0, float size = 32, string name = null)
	{
		// The object's name becomes the dictionary key, so passing a name lets one class make
		// several templates, as SnakeElementEnemy does. The cast requires type to derive from
		// Enemy.
		GameObject go = Build.Body(Sprite(name ?? type.Name, size), size);
		Enemy enemy = (Enemy)go.AddComponent(type);
		enemy.speed = speed;
		enemy.rotate = rotate;
		enemy.score = 50;
		enemy.isLevelScoreStar = true;
		// An assignment, so a later template with the same name replaces the earlier entry.
		return units[go.name] = go;
	}

	static void MakeUnits()
	{
		units.Clear();
		Unit(typeof(SimpleEnemy), 60);
		// PingPongEnemy, RotatePingPongEnemy and SnakeEnemy are the units marked with isBonus.
		Unit(typeof(PingPongEnemy), 120).GetComponent<Enemy>().isBonus = true;
		Unit(typeof(StopEnemy), 0);
		Unit(typeof(HorVerPingPongEnemy), 150);
		Unit(typeof(PerimeterEnemy), 100);
		Unit(typeof(RotatePingPongEnemy), 100, 16).GetComponent<Enemy>().isBonus = true;
		Unit(typeof(CooperateEnemy), 80);
		GameObject go = Unit(typeof(ScaleLinePingPongEnemy), 100, 20);
		// "Joint0/Joint" reuses the "Joint0" made just before, so each of the two joints gets a
		// child joint.
		foreach (string joint in new[] { "Joint0", "Joint0/Joint", "Joint1", "Joint1/Joint" }) Build.Spr(go, joint, 16, 16);
		go = Unit(typeof(SnakeEnemy), 120, 0, 24);
		go.GetComponent<Enemy>().isBonus = true;
		Build.Spr(go, "Jaw0", 16, 8);
		Build.Spr(go, "Jaw1", 16, 8);
		SnakeEnemy snake = go.GetComponent<SnakeEnemy>();
		// Three segment templates, each made kinematic by Trace; their names keep them apart in
		// the dictionary.
		snake.trace0 = Trace(Unit(typeof(SnakeElementEnemy), 0, 0, 24, "SnakeElement0"));
		snake.trace1 = Trace(Unit(typeof(SnakeElementEnemy), 0, 0, 24, "SnakeElement1"));
		snake.traceEnd = Trace(Unit(typeof(SnakeElementEnemy), 0, 0, 16, "SnakeElementEnd"));
		go = Unit(typeof(EyeEnemy), 100, 30, 48);
		Build.Spr(go, "Eye", 16, 16);
		Build.Spr(go, "Tail", 16, 32);
		Build.Spr(go, "Apple", 24, 24);
		Build.Anim(Build.Spr(go, "Line", 8, 8), 4);
		Build.Obj(go, "AttackPoint");
		// One "LinerShot" template is shared as prefab by PackmanEnemy and PlatformaEnemy.
		GameObject shot = Unit(typeof(LinerShotEnemy), 300, 0, 8, "LinerShot");
		Build.Anim(Unit(typeof(PackmanEnemy), 100), 4).GetComponent<PackmanEnemy>().prefab = shot;
		Unit(typeof(PlatformaEnemy), 100).GetComponent<PlatformaEnemy>().prefab = shot;
		Unit(typeof(Platforma2Enemy), 100);
		Unit(typeof(PoleEnemy), 100, 20).GetComponent<PoleEnemy>().attackPrefab = Trace(Unit(typeof(PoleAEnemy), 300, 0, 12, "PoleA"));
		Build.Anim(Unit(typeof(SpaceInvEnemy), 80), 2);
		// Named "Ship", so it does not replace "SimpleEnemy" in the dictionary. ShipEnemy is added
		// after the SimpleEnemy component.
		GameObject ship = Build.Add(Unit(typeof(SimpleEnemy), 60, 0, 16, "Ship"), typeof(ShipEnemy));
		Unit(typeof(MotherShipEnemy), 80, 10, 64).GetComponent<MotherShipEnemy>().objects = new[] { ship };
		// Both are read from the dictionary, so these units must already exist here.
		Unit(typeof(MetamorphEnemy), 0).GetComponent<MetamorphEnemy>().units = new[] { units["SimpleEnemy"], units["PingPongEnemy"] };
		go = Unit(typeof(FlowerEnemy), 80, 0, 64);
		// New rather than Obj, so three sibling "Bone" objects are made instead of one reused.
		for (int i = 0; i < 3; i++) Build.Size(Build.New(go, "Bone", typeof(tk2dSprite)), 16, 32);
		// The tentacle's boxes move with the body, so they are parts of it and not bodies of their own.
		go = Unit(typeof(OctoEnemy), 80, 0, 64);
		Build.Spr(go, "Body/Sprite", 64, 64);
		// Each path reuses the one before it, nesting the bones three deep under "Body".
		foreach (string bone in new[] { "Body/Bone", "Body/Bone/Bone", "Body/Bone/Bone/Bone" })
		{
			Build.Spr(go, bone + "/Sprite", 16, 32).AddComponent<BoxCollider>().size = new Vector3(16, 32, 20);
		}
		go = Unit(typeof(ImmortalityEnemy), 100, 0, 40);
		Build.Spr(go, "Impulse/Normal", 64, 64);
		Build.Spr(go, "Impulse/Last", 64, 64);
		// A plain sprite template, not made through Unit, so it has no body and no entry in the
		// dictionary.
		go.GetComponent<ImmortalityEnemy>().prefab = Sprite("ImmortalityLine", 8);

		GameObject back = Sprite("StarBack", 64);
		// One StarGet template, holding its back, serves both stars.
		GameObject scoreGet = Build.Prefab("StarGet", typeof(StarGet));
		scoreGet.GetComponent<StarGet>().back = back;
		Build.Spr(scoreGet, "Move", 48, 48);
		Build.Spr(scoreGet, "Stand", 48, 48);
		// The standing star is a physical SimpleEnemy. The moving star has no body and gets
		// SnapEnemy after its Star.
		starStand = MakeStar(Build.Add(Build.Body(Sprite("StarStand", 48), 48), typeof(SimpleEnemy)), Star.StarType.STAND, scoreGet);
		starMove = MakeStar(Sprite("StarMove", 48), Star.StarType.MOVE, scoreGet);
		Build.Add(starMove, typeof(SnapEnemy));
		qblockRandom = QBlock("QBlockRandom", QBlockEnemy.Type.RANDOM);
		qblockDestroy = QBlock("QBlockDestroy", QBlockEnemy.Type.DESTROY);
		qblockUnit = QBlock("QBlockUnit", QBlockEnemy.Type.UNIT);
		qblockStar = QBlock("QBlockStar", QBlockEnemy.Type.STAR);
	}

	/// <summary>
	/// Segments and poles are placed by their owner, so they do not push it.
	/// </summary>
	static GameObject Trace(GameObject go)
	{
		// Needs the Rigidbody that Body adds, so only templates made by Unit can pass through
		// here.
		go.GetComponent<Rigidbody>().isKinematic = true;
		return go;
	}

	static GameObject MakeStar(GameObject go, Star.StarType type, GameObject scoreGet)
	{
		Build.Spr(go, "Back", 64, 64);
		Star star = go.AddComponent<Star>();
		star.type = type;
		star.pixel8 = pixel8;
		star.scoreGet = scoreGet;
		return go;
	}

	static GameObject QBlock(string name, QBlockEnemy.Type type)
	{
		GameObject go = Build.Body(Sprite(name, 40), 40);
		// Example: i = 2 makes "Blocks/Block2/Sprite", a 20 by 20 clipped sprite, and
		// "Qblocks/Q2".
		for (int i = 0; i < 4; i++)
		{
			Build.Spr(go, "Blocks/Block" + i + "/Sprite", 20, 20, typeof(tk2dClippedSprite));
			Build.Spr(go, "Qblocks/Q" + i, 20, 20);
		}
		Build.Spr(go, "BlockCenter", 40, 40);
		Build.Off(Build.Spr(go, "TouchCircle", 64, 64));
		// The handlers are named but no target is set here. QBlockEnemy is added after the item.
		tk2dUIItem item = go.AddComponent<tk2dUIItem>();
		item.SendMessageOnDownMethodName = "OnDown";
		item.SendMessageOnUpMethodName = "OnUp";
		item.SendMessageOnClickMethodName = "OnClick";
		QBlockEnemy block = go.AddComponent<QBlockEnemy>();
		block.type = type;
		// The units the block holds come from the dictionary, so MakeUnits must have filled it.
		block.units = new[] { units["SimpleEnemy"], units["PingPongEnemy"] };
		block.score = 50;
		return go;
	}

	/// <summary>
	/// A dialog form: BroadcastUp on the root passes "&lt;id&gt;Button" clicks on as ids.
	/// </summary>
	static GameObject Dialog(string name, string head, params string[] ids)
	{
		// Every dialog gets a full 1280 by 720 background, a localized head and a sliced form
		// background.
		GameObject go = Build.Prefab(name, typeof(BroadcastUp));
		Build.Spr(go, "Background", 1280, 720);
		Build.Loc(go, "Form/Head").text = head;
		Build.Spr(go, "Form/Background", 80, 40, typeof(tk2dSlicedSprite));
		// Example: the ids "Exit" and "Cancel" give "Form/Buttons/ExitButton" and
		// "Form/Buttons/CancelButton", both targeting the root.
		foreach (string id in ids) Build.Id(go, "Form/Buttons/" + id, go);
		return go;
	}

	static void MakeDialogs()
	{
		message = Dialog("MessageScreen", "", "Close");
		quit = Dialog("QuitScreen", "Quit the game?", "Exit", "Cancel");
		buyBarrier = Dialog("BuyBarrierScreen", "Not enough stars", "BuyBarrier", "Shop", "Cancel");
		// Reuses the "BuyBarrierButton" that Dialog just made and gives it a localized label.
		Build.Loc(buyBarrier, "Form/Buttons/BuyBarrierButton/TextMesh");
		Build.Counter(buyBarrier, "Form/TotalCrystalCounter");
		buyLocation = Dialog("BuyLocationScreen", "Location is locked", "BuyLocation", "Shop", "Cancel");
		Build.Loc(buyLocation, "Form/Buttons/BuyLocationButton/TextMesh");
		Build.Counter(buyLocation, "Form/TotalCrystalCounter");
		recharge = Dialog("RechargeScreen", "Recharge the bonuses?", "Recharge", "Shop", "Cancel");
		// This counter sits one level deeper than in the other dialogs.
		Build.Counter(recharge, "Form/TotalCrystalCounter/TotalCrystalCounter");
		promocode = Dialog("PromocodeScreen", "Promo code", "A", "B", "C", "Up", "Left", "Right", "Cancel");
		Build.Txt(promocode, "Form/Buttons/Container/Enter");

		shop = Build.Prefab("ShopScreen", typeof(BroadcastUp));
		// Scrolls on the y axis only; its content container is a child of the area.
		tk2dUIScrollableArea area = Build.Obj(shop, "Scroll/LevelContainer", typeof(tk2dUIScrollableArea)).GetComponent<tk2dUIScrollableArea>();
		area.scrollAxes = tk2dUIScrollableArea.Axes.YAxis;
		area.contentContainer = Build.Obj(shop, "Scroll/LevelContainer/Content");
		Build.Add(Build.Spr(shop, "Head", 8, 8), typeof(BoxCollider));
		Build.Txt(shop, "Head/Text", "Shop");
		Build.Counter(shop, "Head/TotalCrystalCounter");
		Build.Spr(shop, "Head/SpriteDown", 16, 16);
		Build.Spr(shop, "Head/SpriteUp", 16, 16);
		Build.Spr(shop, "Background", 16, 16);
		// Makes "BackShopButton" on the shop root.
		Build.Id(shop, "BackShop", shop);
		Build.Obj(shop, "Locker", typeof(BoxCollider));
		itemShop = ShopItem("ItemShop", true);
		// Only the plain item tile has the "BuyThis" sprite.
		Build.Spr(itemShop, "Container/BuyThis", 100, 40);
		itemShopCrystal = ShopItem("ItemShopCrystal", true);
		itemShopPromo = ShopItem("ItemShopPromo", false);
	}

	/// <summary>
	/// A shop tile; the shop renames its Container "&lt;id&gt;Button".
	/// </summary>
	static GameObject ShopItem(string name, bool isPriced)
	{
		GameObject go = Build.Prefab(name, typeof(BroadcastUp));
		// Made first, so that the collider, the controller and then the button all land on this
		// one object.
		GameObject container = Build.Obj(go, "Container");
		Build.Spr(go, "Container/Click", 8, 8);
		Build.Spr(go, "Container/Background", 8, 8);
		Build.Spr(go, "Container/ScrollPane", 8, 8);
		Build.Loc(go, "Container/Head");
		Build.Loc(go, "Container/Head/Head");
		Build.Loc(go, "Container/Text");
		if (isPriced)
		{
			Build.Spr(go, "Container/Icon", 100, 100);
			Build.Counter(go, "Container/TotalCrystalCounter");
		}
		Build.Add(container, typeof(BoxCollider), typeof(ItemShopController));
		// Btn finds the existing Container and adds a 160 by 100 sprite and an item. The item
		// sends OnClick, OnDown and OnUp to the Container itself, where ItemShopController sits.
		Build.Btn(go, "Container", container, "OnClick", "OnDown", "OnUp");
		return go;
	}

	/// <summary>
	/// An in-play ad tile: the ad's icon and name.
	/// </summary>
	static GameObject AdInPlay(GameObject parent, string path)
	{
		// No target is given to the button; ChartboostBanner is added last.
		GameObject ad = Build.Btn(parent, path, null, "OnClick", "OnDown", "OnUp");
		Build.Add(Build.Spr(ad, "Icon", 160, 160), typeof(tk2dSpriteFromTexture));
		Build.Txt(ad, "Text");
		return Build.Add(ad, typeof(ChartboostBanner));
	}

	/// <summary>
	/// The in-level ad creature: a body with its ad tile, six flies, and a tail of word plates.
	/// </summary>
	static void MakeAdsEnemy()
	{
		// Each tail plate is a 2D body with a hinge joint; LevelAdsController receives this
		// template as its tail.
		GameObject plate = Build.Prefab("AdsTail", typeof(Rigidbody2D), typeof(HingeJoint2D));
		Build.Txt(plate, "Form/Text");
		Build.Spr(plate, "Form/Sprite", 8, 8, typeof(tk2dSlicedSprite));
		Build.Obj(plate, "Form/Point0");
		Build.Obj(plate, "Form/Point1");
		// The creature itself has a 3D Rigidbody, while its "Tail" child has a 2D one.
		adsEnemy = Build.Prefab("LevelAds", typeof(Rigidbody));
		// Six flies, "Flys/Fly0/Sprite" to "Flys/Fly5/Sprite".
		for (int i = 0; i < 6; i++) Build.Spr(adsEnemy, "Flys/Fly" + i + "/Sprite", 32, 16);
		Build.Obj(adsEnemy, "Tail", typeof(Rigidbody2D));
		Build.Spr(adsEnemy, "Body/Head/Eye", 16, 16);
		Build.Obj(adsEnemy, "Focus");
		AdInPlay(adsEnemy, "Body/AdInPlay");
		Build.Add(adsEnemy, typeof(LevelAdsController)).GetComponent<LevelAdsController>().tail = plate;
	}

	static void MakeMenu()
	{
		menuPixel = Sprite("MenuPixel", 10);
		GameObject plane = Build.Prefab("LevelPlane");
		Build.Btn(plane, "Container", null, "");
		Build.Spr(plane, "Container/Frontground", 200, 200);
		Build.Spr(plane, "Container/Background", 220, 220);
		Build.Txt(plane, "Container/Text");
		Build.Counter(plane, "Container/ScoreCounter");
		// Stars at x = (i - 1) * 50: i = 0, 1 and 2 give -50, 0 and 50, all at y = -120.
		for (int i = 0; i < 3; i++) Build.At(Build.Spr(plane, "Container/Star" + i, 40, 40), (i - 1) * 50, -120);
		levelPlace = Build.Prefab("LevelPlace", typeof(UILevelPlane));
		// The plane is handed to UILevelPlane rather than built into LevelPlace.
		levelPlace.GetComponent<UILevelPlane>().levelPlane = plane;

		levelPlaceLock = Build.Prefab("LevelPlaceLock");
		Build.Spr(levelPlaceLock, "Container/Lock/WithoutAd/Frontground", 200, 200);
		// The ad tile starts hidden.
		Build.Off(AdInPlay(levelPlaceLock, "Container/Lock/AdInPlay"));
		Build.Btn(levelPlaceLock, "Container/LockStar", null, "");
		Build.Spr(levelPlaceLock, "Container/LockStar/Background", 200, 200);
		Build.Txt(levelPlaceLock, "Container/LockStar/ScoreCounter/Text");
		Build.Counter(levelPlaceLock, "Container/LockStar/ScoreCounter/CrystalCounter");

		// UILocationPlane comes after tk2dUIItem, which its Awake hooks. Its nLocation setter
		// looks for the "Text" and "Lock" children made below.
		locationPlace = Build.Prefab("LocationPlace", typeof(tk2dSprite), typeof(tk2dUIItem), typeof(UILocationPlane));
		locationPlace.GetComponent<tk2dSprite>().size = new Vector2(400, 400);
		Build.Txt(locationPlace, "Text");
		Build.Spr(locationPlace, "Lock", 100, 100);
		secretPlane = Sprite("SecretPlane", 200);
	}

	static GameObject Packman(GameObject parent, string path, params string[] clips)
	{
		// Each is 64 by 48 with four-frame clips.
		return Build.Anim(Build.Spr(parent, path, 64, 48), 4, clips);
	}

	static void MakeFail()
	{
		failBlock = Sprite("FailBlock", 48);
		fail = Build.Prefab("FailScreen", typeof(BroadcastUp));
		// DownPoint, UpPoint and CenterPoint place themselves by the camera view through
		// ViewPoint.
		Build.Obj(fail, "DownPoint", typeof(DownPoint));
		Build.Obj(fail, "UpPoint", typeof(UpPoint));
		Build.Obj(fail, "LeftPoint", typeof(LeftPoint));
		Build.Obj(fail, "RightPoint", typeof(RightPoint));
		Build.Obj(fail, "CenterPoint", typeof(CenterPoint));
		Build.Spr(fail, "Background", 80, 26);
		Build.Spr(fail, "BackgroundUp", 1280, 64);
		Build.Spr(fail, "BackgroundDown", 1280, 64);
		Build.Id(fail, "BackMenu2", fail);
		Build.Id(fail, "RestartLevel2", fail);
		// Three next-button states, each named "NextButton/<name>Button".
		Build.Id(fail, "NextButton/Unlock2", fail);
		Build.Id(fail, "NextButton/BuyMore2", fail);
		Build.Id(fail, "NextButton/Lock2", fail);
		// Lock2Button, just made by Id, gets the score counter inside it.
		Build.Txt(fail, "NextButton/Lock2Button/ScoreCounter/Text");
		Build.Counter(fail, "NextButton/Lock2Button/ScoreCounter/CrystalCounter");
		Packman(fail, "Animate0/Packman", "Default", "PackmanDie");
		for (int i = 0; i < 4; i++) Build.Spr(fail, "Animate0/Point" + i, 16, 16);
		Build.Spr(fail, "Animate0/Down", 640, 20);
		// Three tiled blood sprites that start zero units tall.
		for (int i = 0; i < 3; i++) Build.Spr(fail, "Animate1/Down/Blood" + i, 16, 0, typeof(tk2dTiledSprite));
		Packman(fail, "Animate1/Packman");
		// Both blocks start hidden.
		Build.Off(Build.Spr(fail, "Animate1/Block1", 96, 96));
		Build.Off(Build.Spr(fail, "Animate1/Block2", 128, 128));
		Packman(fail, "Animate2/Packman", "Default", "PackmanDie2");
		Build.Spr(fail, "Animate2/Block", 96, 96);
		Build.Spr(fail, "Animate2/Down", 640, 20);
		Packman(fail, "Animate3/Packman", "Race", "RaceDie");
		Build.Spr(fail, "Animate3/Down", 640, 20, typeof(tk2dTiledSprite));
		Build.Spr(fail, "Animate3/Up", 640, 20, typeof(tk2dTiledSprite));
		Build.Spr(fail, "Animate3/Life", 48, 48);
	}
}

/// <summary>
/// The three scenes the scripts load: the boot scene (build index 0), "Menu" and "Main".
/// </summary>
static class Scenes
{
	/// <summary>
	/// Make runs before any builder is registered, since the builders and Data read the templates.
	/// </summary>
	public static void Register()
	{
		Prefabs.Make();
		Engine.RegisterScene("Boot", Boot);
		Engine.RegisterScene(AppManager.SCENE_MENU, Menu);
		Engine.RegisterScene(AppManager.SCENE_GAME, Game);
	}

	static void Boot()
	{
		// Loads the texts and picks the font in its first instance only, so it is made once and kept.
		GameObject localization = Build.Root("LocalizationManager", typeof(LocalizationManager));
		// One font per name in Data.fonts.
		localization.GetComponent<LocalizationManager>().fonts = Data.fonts.Select(n => new Font(n)).ToArray();
		UnityEngine.Object.DontDestroyOnLoad(localization);
		Build.Root("AchievementsManager", typeof(AchievementsManager)).GetComponent<AchievementsManager>().visualPrefab = Prefabs.achievement;
		// Config is queued last, so both managers are awake before its Awake runs.
		Build.Root("Config", typeof(Config));
		Build.Activate();
	}

	/// <summary>
	/// What both scenes hold, in the order their Awakes need: the shop before the camera, whose
	/// LevelCamera caches it.
	/// </summary>
	static void Common(params (Type type, GameObject screen)[] dialogs)
	{
		// Labels is queued first and filled while still inactive, so its data is in place before
		// the roots after it wake.
		Data.SetLabels(Build.Root("Labels", typeof(Labels)).GetComponent<Labels>());
		Build.Root("StorageProperty", typeof(StorageProperty));
		Build.Root("ShopManager", typeof(ShopManager));
		Build.Root("MessageManager", typeof(MessageManager));
		Build.Root("SpawnPool", typeof(SpawnPool));
		GameObject audio = Build.Root("Audio", typeof(AudioManager), typeof(Sounds));
		// Music long enough to be heard as playing, effects a second.
		audio.GetComponent<Sounds>().sounds = Data.clips.Select(n => AudioClip.Create(n, 44100 * (n.StartsWith("Background") ? 120 : 1), 1, 44100, false, false)).ToArray();
		// Sounds keeps the clips in Data.clips order, with the music first.
		Build.Add(audio, typeof(MusicPlayer));
		Build.Root("PortailScreen", typeof(PortailScreen));
		Build.Root("tk2dUIManager", typeof(tk2dUIManager));
		GameObject sub = Build.Root("SubScreens");
		SubScreen(sub, typeof(MessageSubScreen), Prefabs.message);
		SubScreen(sub, typeof(PromocodeSubScreen), Prefabs.promocode);
		// The per-scene dialogs follow the two shared ones under "SubScreens", each named after
		// its type.
		foreach ((Type type, GameObject screen) dialog in dialogs) SubScreen(sub, dialog.type, dialog.screen);
		ShopSubScreen shop = Build.Obj(sub, "ShopSubScreen", typeof(ShopSubScreen)).GetComponent<ShopSubScreen>();
		shop.screen = Prefabs.shop;
		shop.itemShop = Prefabs.itemShop;
		shop.itemShopCrystal = Prefabs.itemShopCrystal;
		shop.itemShopPromo = Prefabs.itemShopPromo;
		// Camera.main finds this camera by the "MainCamera" tag; ViewPoint and the stretch
		// components measure the view through it.
		GameObject cam = Build.Root("Camera", typeof(Camera), typeof(tk2dCamera), typeof(LevelCamera));
		cam.tag = "MainCamera";
		// Set 10 units back from z = 0.
		cam.transform.position = new Vector3(0, 0, -10);
		// Anchors at the lower-left and upper-right corners of the view.
		Build.Obj(cam, "Anchor (LowerLeft)", typeof(tk2dCameraAnchor)).GetComponent<tk2dCameraAnchor>().AnchorPoint = tk2dCameraAnchor.Anchor.LowerLeft;
		Build.Obj(cam, "Anchor (UpperRight)", typeof(tk2dCameraAnchor)).GetComponent<tk2dCameraAnchor>().AnchorPoint = tk2dCameraAnchor.Anchor.UpperRight;
		AdsManager ads = Build.Root("AdsManager", typeof(AdsManager)).GetComponent<AdsManager>();
		ads.chartboostPrefab = Prefabs.chartboost;
		ads.chartboostInPlayEnemy = Prefabs.adsEnemy;
		Build.Root("TapjoyManager", typeof(TapjoyManager));
	}

	static void SubScreen(GameObject parent, Type type, GameObject screen)
	{
		// The object is named after the type. The type must derive from UISubScreen; otherwise
		// GetComponent returns null and setting screen fails.
		Build.Obj(parent, type.Name, type).GetComponent<UISubScreen>().screen = screen;
	}

	/// <summary>
	/// Inactive until shown; the same in both scenes.
	/// </summary>
	static void Loading(GameObject screen)
	{
		// Hidden from the start, under the given screen.
		GameObject go = Build.Off(Build.Obj(screen, "LoadingSubScreen", typeof(LoadingSubScreen)));
		Build.Spr(go, "Background", 1280, 720);
		Build.Spr(go, "CenterPoint/LoadingFront", 64, 64);
	}

	static void Menu()
	{
		// The menu's extra dialogs, for buying a barrier and a location.
		Common((typeof(BuyBarrierSubScreen), Prefabs.buyBarrier), (typeof(BuyLocationSubScreen), Prefabs.buyLocation));
		MenuManager manager = Build.Root("MenuManager", typeof(MenuManager)).GetComponent<MenuManager>();
		manager.spector = Prefabs.spector;
		manager.pixel8 = Prefabs.pixel8;
		Build.Root("SocialManager", typeof(SocialManager));
		Build.Root("UISnapScreen", typeof(UISnapScreen));

		GameObject s = Build.Root("MenuScreen", typeof(MenuScreen));
		MenuScreen menu = s.GetComponent<MenuScreen>();
		menu.pixel = Prefabs.menuPixel;
		menu.levelPlace = Prefabs.levelPlace;
		menu.levelPlaceLock = Prefabs.levelPlaceLock;
		menu.locationPlace = Prefabs.locationPlace;
		menu.levelSecretAchievement = Prefabs.secretPlane;
		// Two CenterPoint anchors: one for the animated background, one for the head and the level
		// strip.
		Build.Obj(s, "AllState/BackgroundAnim/CenterPoint", typeof(CenterPoint));
		Build.Obj(s, "AllState/CenterPoint", typeof(CenterPoint));
		Build.Spr(s, "AllState/CenterPoint/Head", 600, 200);
		tk2dUIScrollableArea area = Build.Obj(s, "AllState/CenterPoint/LevelContainer", typeof(tk2dUIScrollableArea)).GetComponent<tk2dUIScrollableArea>();
		// The content container is made as a child of the area itself.
		area.contentContainer = Build.Obj(area.gameObject, "ScrollContainer");
		// The strip's width under the planes takes the finger that swipes it.
		area.backgroundUIItem = Build.Size(Build.Btn(area.gameObject, "Background", s, "", "_OnLevelScrollDown"), 1280, 400).GetComponent<tk2dUIItem>();
		// The background item reports its press and release, and the area reports each scroll, to
		// MenuScreen by method name.
		area.backgroundUIItem.SendMessageOnReleaseMethodName = "_OnLevelScrollRelease";
		area.SendMessageTarget = s;
		area.SendMessageOnScrollMethodName = "_OnLevelScroll";
		Build.Obj(s, "AllState/UpPoint", typeof(UpPoint));
		Build.Txt(s, "AllState/UpPoint/TotalScoreCounter/Text");
		Build.Counter(s, "AllState/UpPoint/TotalCrystalCounter");
		// Corner containers at x = -560 and 560, y = -300, holding the State0 and State1 button
		// groups.
		Build.At(Build.Obj(s, "AllState/DownLeftContainer"), -560, -300);
		Build.At(Build.Obj(s, "AllState/DownRightContainer"), 560, -300);
		Build.Btn(s, "AllState/DownLeftContainer/CrystalButton", s, "OnCoinButtonClick");
		Build.Btn(s, "AllState/DownLeftContainer/State1/BackButton", s, "OnBackButtonClick");
		Build.Toggle(s, "AllState/DownLeftContainer/State0/SoundCheck", s, "OnSoundButtonClick", "OnSoundButtonDown", "OnSoundButtonUp");
		Build.Btn(s, "AllState/DownRightContainer/State0/ShareSocialButton", s, "OnShareButtonClick");
		Build.Btn(s, "AllState/DownRightContainer/State0/LeaderboardButton", s, "OnLeaderboardButtonClick");
		Build.Btn(s, "AllState/DownRightContainer/State0/AchievementButton", s, "OnAchievemtButtonClick");
		// Starts hidden.
		Build.Off(Build.Spr(s, "AllState/RotateSubScreen", 1280, 720));
		Loading(s);
		// The quit dialog hangs under the menu screen, not under "SubScreens".
		SubScreen(s, typeof(QuitSubScreen), Prefabs.quit);
		Build.Activate();
	}

	static void Game()
	{
		// The game scene's extra dialog recharges the start bonuses.
		Common((typeof(RechargeSubScreen), Prefabs.recharge));
		// The level content: hidden while the fail screen plays, spun away on a win.
		GameObject level = Build.Root("Level", typeof(LevelObjects));
		// MainSurface and its "Enemy" child are given ids through RefGameObject.
		GameObject surface = Build.Obj(level, "MainSurface", typeof(RefGameObject), typeof(GridLevel));
		surface.GetComponent<RefGameObject>().id = "MainSurface";
		Data.SetGrid(surface.GetComponent<GridLevel>());
		Build.Obj(surface, "Enemy", typeof(RefGameObject)).GetComponent<RefGameObject>().id = "Enemy";
		// Queued after Level, so Level's Awake runs first.
		LevelManager levelManager = Build.Root("LevelManager", typeof(LevelManager)).GetComponent<LevelManager>();
		levelManager.pixelPoleRed = Prefabs.poleRed;
		levelManager.pixelPoleYellow = Prefabs.poleYellow;
		AppManager app = Build.Root("AppManager", typeof(AppManager)).GetComponent<AppManager>();
		app.spector = Prefabs.spector;
		app.pixel8 = Prefabs.pixel8;
		app.pixelScore = Prefabs.pixelScore;
		app.crystal = Prefabs.crystal;
		Build.Root("FpsCounter", typeof(FpsCounter));
		Build.Root("StartTimeBonusManager", typeof(StartTimeBonusManager));
		TutorialManager tutorial = Build.Root("TutorialManager", typeof(TutorialManager)).GetComponent<TutorialManager>();
		tutorial.finger = Prefabs.finger;
		tutorial.touchPoint = Prefabs.touchPoint;
		tutorial.touchLine = Prefabs.touchLine;
		tutorial.touchCirlce = Prefabs.touchCircle;
		tutorial.touchNot = Prefabs.touchNot;

		// UIState shows the child matching its state only when the state is set; "AllState" stays
		// shown.
		GameObject s = Build.Root("GameScreen", typeof(GameScreen), typeof(UIState));
		GameScreen game = s.GetComponent<GameScreen>();
		game.touchPoint = Prefabs.touchPoint;
		game.touchLine = Prefabs.touchLine;
		game.touchCirlce = Prefabs.touchCircle;
		game.bonusScore = Prefabs.bonusScore;
		game.pixel32 = Prefabs.pixel32;
		Build.At(Build.Obj(s, "AllState/UpRightContainer"), 500, 320);
		Build.Obj(s, "AllState/UpRightContainer/BonusContainer");
		GameObject bar = Build.Obj(s, "AllState/UpRightContainer/BlockLevel/ProgressBar", typeof(tk2dUIProgressBar));
		Build.Spr(bar, "Background", 200, 20);
		bar.GetComponent<tk2dUIProgressBar>().clippedSpriteBar = Build.Spr(bar, "Background/Bar", 200, 20, typeof(tk2dClippedSprite)).GetComponent<tk2dClippedSprite>();
		Build.Spr(s, "AllState/UpRightContainer/ScoreCounter/Icon", 32, 32);
		Build.Txt(s, "AllState/UpRightContainer/ScoreCounter/Text", "0000");
		Build.Off(Build.Spr(s, "AllState/UpRightContainer/ScoreStar", 64, 64));
		Build.At(Build.Obj(s, "AllState/UpLeftContainer"), -560, 320);
		Build.Toggle(s, "AllState/UpLeftContainer/LeftContainer/SoundCheck", s, "OnSoundButtonClick");
		Build.At(Build.Obj(s, "PlayState/UpLeftContainer"), -560, 320);
		Build.Btn(s, "PlayState/UpLeftContainer/PlayButton", s, "OnPauseButtonClick");
		// PauseState starts hidden because UIState's setter has not run yet; PlayState stays
		// active.
		GameObject pause = Build.Off(Build.Obj(s, "PauseState"));
		Build.Btn(pause, "PlayButton", s, "OnPlayButtonClick");
		// The menu and restart buttons sit 200 units left and right of the play button.
		Build.At(Build.Btn(pause, "MenuButton", s, "OnBackButtonClick"), -200, 0);
		Build.At(Build.Btn(pause, "RestartButton", s, "OnRestartButtonClick"), 200, 0);

		// The sub screens hang under GameScreen, so they wake with it.
		Begin(s);
		Loading(s);
		Win(s);
		FailSubScreen fail = Build.Obj(s, "FailSubScreen", typeof(FailSubScreen)).GetComponent<FailSubScreen>();
		fail.screen = Prefabs.fail;
		fail.pixel = Prefabs.pixel32;
		fail.prefabBlock = Prefabs.failBlock;
		// In this scene the buy dialogs hang under GameScreen, while Common puts the recharge
		// dialog under "SubScreens".
		SubScreen(s, typeof(BuyBarrierSubScreen), Prefabs.buyBarrier);
		SubScreen(s, typeof(BuyLocationSubScreen), Prefabs.buyLocation);
		Build.Activate();
	}

	/// <summary>
	/// The level's number tiles, the colour-line picker and the start-bonus slots.
	/// </summary>
	static void Begin(GameObject screen)
	{
		GameObject s = Build.Obj(screen, "BeginSubScreen", typeof(BeginSubScreen));
		s.GetComponent<BeginSubScreen>().pixel = Prefabs.pixel8;
		Build.Spr(s, "Background", 1280, 720);
		for (int i = 0; i < 2; i++)
		{
			// Two number tiles, "Number0" and "Number1", each with a front sprite and a text.
			Build.Spr(s, "Number" + i + "/Front", 160, 160);
			Build.Txt(s, "Number" + i + "/Text");
		}
		Build.Obj(s, "CenterPoint", typeof(CenterPoint));
		Build.Spr(s, "CenterPoint/LoadingIco/Loading", 64, 64);
		Build.Spr(s, "CenterPoint/LoadingIco/LoadingFront", 64, 64);
		Build.Obj(s, "RightPoint", typeof(RightPoint));
		// A hidden line picker under the right anchor.
		GameObject lines = Build.Off(Build.Obj(s, "RightPoint/SelectLine"));
		foreach (Labels.TypeLine line in Enum.GetValues(typeof(Labels.TypeLine)))
		{
			// One button per TypeLine value; its top object's name is ShopManager.ITEM_LINE
			// followed by the value.
			Build.Btn(lines, ShopManager.ITEM_LINE + line + "/Container/Button", s, "OnSelectLineButtonClick", "OnSelectLineButtonDown", "OnSelectLineButtonUp");
		}
		Build.Obj(s, "DownPoint", typeof(DownPoint));
		GameObject bonuses = Build.Off(Build.Obj(s, "DownPoint/SelectBonus"));
		foreach (string id in Data.startBonus)
		{
			// Each slot has closed and open backgrounds, a timer text under the closed one, a
			// description, a button and a hidden pressed background.
			GameObject slot = Build.Obj(bonuses, id + "_Bonus");
			Build.Spr(slot, "BackgroundClose", 200, 200);
			Build.Txt(slot, "BackgroundClose/Time");
			Build.Spr(slot, "BackgroundOpen", 200, 200);
			Build.Spr(slot, "Anim", 200, 200);
			Build.Spr(slot, "Desc", 200, 80);
			Build.Txt(slot, "Desc/Desc", id);
			Build.Btn(slot, "Button", s, "OnSelectBonusButtonClick", "OnSelectBonusButtonDown", "OnSelectBonusButtoUp");
			Build.Off(Build.Spr(slot, "BackgroundDown", 200, 200));
		}
		// Play and reload sit beside the slots; reload has an icon child.
		Build.Btn(bonuses, "PlayButton", s, "OnPlayButtonClick");
		Build.Spr(Build.Btn(bonuses, "ReloadButton", s, "OnReloadBonusButtonClick"), "Icon", 64, 64);
	}

	static void Win(GameObject screen)
	{
		GameObject s = Build.Obj(screen, "WinSubScreen", typeof(WinSubScreen), typeof(BroadcastUp));
		WinSubScreen win = s.GetComponent<WinSubScreen>();
		win.pixelScore = Prefabs.pixelScore;
		win.pixel = Prefabs.pixel8;
		// All the win content starts hidden.
		GameObject c = Build.Off(Build.Obj(s, "Container"));
		Build.Spr(c, "Background", 1280, 720);
		Build.Obj(c, "CenterPoint");
		// Plain objects at y = -360 and 360, half of 720 each way; they are not ViewPoint anchors.
		Build.At(Build.Obj(c, "DownPoint"), 0, -360);
		Build.At(Build.Obj(c, "UpPoint"), 0, 360);
		// Makes "NextButton/Unlock1Button"; together with Lock1 and BuyMore1 these are the win
		// screen's three next-button states.
		Build.Id(c, "NextButton/Unlock1", s);
		Build.Id(c, "NextButton/Lock1", s);
		Build.Txt(c, "NextButton/Lock1Button/ScoreCounter/Text");
		Build.Counter(c, "NextButton/Lock1Button/ScoreCounter/CrystalCounter");
		Build.Id(c, "NextButton/BuyMore1", s);
		Build.Id(c, "BackMenu1", s);
		Build.Id(c, "RestartLevel1", s);
		Build.Txt(c, "AlignContainer/TotalScoreCounter/Text");
		Build.Spr(c, "AlignContainer2/ScoreCounter/Icon", 32, 32);
		Build.Txt(c, "AlignContainer2/ScoreCounter/Text");
		Build.Txt(c, "AlignContainer2/ScoreCounter/AddText");
		Build.Spr(c, "AlignContainer2/ScoreCounter/AddText/TextIcon/SpriteLess", 32, 32);
		Build.Spr(c, "AlignContainer2/ScoreCounter/AddText/TextIcon/SpriteMore", 32, 32);
		Build.Spr(c, "AlignContainer3/StarStand/Sprite", 64, 64);
		Build.Spr(c, "AlignContainer3/StarMove/Sprite", 64, 64);
		GameObject star = Build.Obj(c, "AlignContainer3/StarScore", typeof(tk2dUIProgressBar));
		star.GetComponent<tk2dUIProgressBar>().clippedSpriteBar = Build.Spr(star, "Bar", 200, 20, typeof(tk2dClippedSprite)).GetComponent<tk2dClippedSprite>();
		Build.Spr(star, "Star", 64, 64);
		// Two tiled lines that UIStretchTiledWinner stretches across the view on Start.
		Build.Add(Build.Spr(c, "BackgroundLine1", 32, 8, typeof(tk2dTiledSprite)), typeof(UIStretchTiledWinner));
		Build.Add(Build.Spr(c, "BackgroundLine2", 32, 8, typeof(tk2dTiledSprite)), typeof(UIStretchTiledWinner));
	}
}
