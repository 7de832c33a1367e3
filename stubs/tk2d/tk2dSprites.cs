// Stand-in for 2D Toolkit (tk2d): sprites, their definitions and text meshes (blank placeholders).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class tk2dBaseSprite : MonoBehaviour {
	// Ids are handed out per sprite name, so sprites showing the same name share an id.
	static readonly List<string> _spriteNames = new List<string>();

	public string spriteName;
	// Local size of the plain sprite at scale 1 (1 unit = 1 pixel); sliced and tiled sprites use dimensions.
	public Vector2 size = new Vector2(32, 32);

	Color _color = Color.white;
	Vector3 _scale = Vector3.one;
	int _sortingOrder;

	public Color color {
		get { return _color; }
		set { _color = value; }
	}

	public Vector3 scale {
		get { return _scale; }
		set { _scale = value; }
	}

	public int SortingOrder {
		get {
			Renderer r = GetComponent<Renderer>();
			return r != null ? r.sortingOrder : _sortingOrder;
		}
		set {
			Renderer r = GetComponent<Renderer>();
			if (r != null) r.sortingOrder = value;
			else _sortingOrder = value;
		}
	}

	public int spriteId {
		get {
			int id = _spriteNames.IndexOf(spriteName);
			if (id < 0) {
				id = _spriteNames.Count;
				_spriteNames.Add(spriteName);
			}
			return id;
		}
	}

	public tk2dSpriteDefinition CurrentSprite {
		get { return new tk2dSpriteDefinition(MeshSize); }
	}

	public void SetSprite(string name) {
		spriteName = name;
	}

	public Bounds GetBounds() {
		Vector2 s = MeshSize;
		return new Bounds(Vector3.zero, new Vector3(s.x * _scale.x, s.y * _scale.y, 0));
	}

	protected virtual Vector2 MeshSize {
		get { return size; }
	}
}

public class tk2dSprite : tk2dBaseSprite {
}

public class tk2dSlicedSprite : tk2dBaseSprite {
	public Vector2 dimensions = new Vector2(50, 50);

	protected override Vector2 MeshSize {
		get { return dimensions; }
	}
}

public class tk2dTiledSprite : tk2dBaseSprite {
	public Vector2 dimensions = new Vector2(50, 50);

	protected override Vector2 MeshSize {
		get { return dimensions; }
	}
}

public class tk2dClippedSprite : tk2dBaseSprite {
	// The visible part of the sprite, normalised 0..1.
	public Rect ClipRect = new Rect(0, 0, 1, 1);
}

/// <summary>
/// One texel per unit over the whole of a blank, opaque white texture of the sprite's size.
/// </summary>
public class tk2dSpriteDefinition {
	public Vector2 texelSize = Vector2.one;
	public Vector2[] uvs = { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
	public Material materialInst;

	public tk2dSpriteDefinition(Vector2 size) {
		Texture2D texture = new Texture2D(Mathf.Max(1, Mathf.RoundToInt(size.x)), Mathf.Max(1, Mathf.RoundToInt(size.y)));
		texture.SetPixels(Enumerable.Repeat(Color.white, texture.width * texture.height).ToArray());
		materialInst = new Material(Shader.Find("tk2d/BlendVertexColor"));
		materialInst.mainTexture = texture;
	}
}

public class tk2dSpriteCollectionSize {
	public float pixelsPerMeter = 1;

	public static tk2dSpriteCollectionSize PixelsPerMeter(float pixelsPerMeter) {
		return new tk2dSpriteCollectionSize { pixelsPerMeter = pixelsPerMeter };
	}
}

/// <summary>
/// Makes the sprite on the same object show the texture: ForceBuild sizes it to the texture.
/// </summary>
public class tk2dSpriteFromTexture : MonoBehaviour {
	public Texture texture;
	public tk2dSpriteCollectionSize spriteCollectionSize = tk2dSpriteCollectionSize.PixelsPerMeter(1);

	public void ForceBuild() {
		tk2dBaseSprite sprite = GetComponent<tk2dBaseSprite>();
		sprite.spriteName = texture.name;
		sprite.size = new Vector2(texture.width, texture.height) / spriteCollectionSize.pixelsPerMeter;
	}
}

public class tk2dTextMesh : MonoBehaviour {
	public string text = "";
	Color _color = Color.white;

	public Color color {
		get { return _color; }
		set { _color = value; }
	}
}
