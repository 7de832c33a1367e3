/*
 * Turns tk2d sprites into grids of sampled texel colours, builds pooled pixel sprites from such a
 * grid, and measures the combined bounds of sprites and text under a transform. SharpPixel
 * produces the Color[,] grid that CreateColorBox consumes cell by cell.
 */
using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker;
using UnityEngine;

public class Utils : Ref
{

	/// <summary>
	/// Keyed only by spriteId, so a later call for the same sprite returns the first grid even if
	/// pixelSize differs.
	/// </summary>
	public static Dictionary<int, Color[,]> _cacheSharpPixel = new Dictionary<int, Color[,]>();
	public static Color[,] SharpPixel(tk2dBaseSprite sprite, int pixelSize)
	{
		Color[,] r;
		if (!_cacheSharpPixel.TryGetValue(sprite.spriteId, out r))
		{
			tk2dSpriteDefinition def = sprite.CurrentSprite;
			// Converts pixelSize into texels, e.g. 1 with texelSize.x 0.0625 gives 16.
			pixelSize = Mathf.RoundToInt(pixelSize / def.texelSize.x);
			Vector2 minUV = Vector2.one;
			Vector2 maxUV = Vector2.zero;
			for (int i = 0; i < def.uvs.Length; i++)
			{
				minUV = new Vector2(Mathf.Min(minUV.x, def.uvs[i].x), Mathf.Min(minUV.y, def.uvs[i].y));
				maxUV = new Vector2(Mathf.Max(maxUV.x, def.uvs[i].x), Mathf.Max(maxUV.y, def.uvs[i].y));
			}
			
			Texture2D tex = def.materialInst.mainTexture as Texture2D;
			IntVector2 texMin = new IntVector2(minUV.x * tex.width, minUV.y * tex.height);
			IntVector2 texMax = new IntVector2(maxUV.x * tex.width, maxUV.y * tex.height);
			IntVector2 size = texMax - texMin + new IntVector2(1, 1);
			// Nearly equal x on the first two UVs marks a sprite stored rotated in the atlas, so
			// the grid dimensions and the sampling axes are swapped.
			if (def.uvs[0].x > def.uvs[1].x - 0.01f && def.uvs[0].x < def.uvs[1].x + 0.01f)
			{
				r = new Color[size.y / pixelSize, size.x / pixelSize];
				for (int yy = 0; yy < r.GetLength(1); yy++)
				{
					for (int xx = 0; xx < r.GetLength(0); xx++)
					{
						r[xx, yy] = tex.GetPixel(texMin.x + yy * pixelSize, texMin.y + xx * pixelSize);
					}
				}
			}
			else
			{
				r = new Color[size.x / pixelSize, size.y / pixelSize];
				for (int xx = 0; xx < r.GetLength(0); xx++)
				{
					for (int yy = 0; yy < r.GetLength(1); yy++)
					{
						r[xx, yy] = tex.GetPixel(texMin.x + xx * pixelSize, texMin.y + yy * pixelSize);
					}
				}
			}
			_cacheSharpPixel.Add(sprite.spriteId, r);
		}
		return r;
	}

	public static List<tk2dSprite> CreateColorBox(GameObject pixelPrefab, Vector2 size, Vector2 position, Quaternion rotation, Color[,] colors, int pixelSize, int selectablePixel = 1)
	{
		List<tk2dSprite> r = new List<tk2dSprite>();

		// A fresh parent holds all pixels so they can be rotated together.
		Transform parent = new GameObject().transform;
		parent.position = position;

		size /= 2;

		SpawnPool sp = Ref.pool;
		Transform tr = pixelPrefab.transform;
		for (int xx = 0; xx < colors.GetLength(0); xx++)
		{
			for (int yy = 0; yy < colors.GetLength(1); yy++)
			{
				// selectablePixel thins the grid, e.g. 2 keeps only cells where xx+yy is even (a
				// checkerboard); fully transparent cells are skipped.
				if ((xx + yy) % selectablePixel == 0 && colors[xx, yy].a > 0)
				{
					Transform t = sp.Spawn(tr);
					t.parent = parent;
					// Offsets by half of size so the grid is centred on the parent.
					t.localPosition = new Vector2(xx * pixelSize, yy * pixelSize) - size;
					tk2dSprite spr = t.GetComponent<tk2dSprite>();
					spr.scale = Vector3.one;
					spr.color = colors[xx, yy];
					r.Add(spr);
				}
			}
		}

		// Rotation is applied after placement, so the pixels turn around the parent's position.
		parent.localRotation = rotation;
		return r;
	}

	public static Bounds GetSpriteBound(Transform obj)
	{
		// Sprite bounds are shifted by each sprite's world position before merging; TextMesh
		// bounds are used as returned.
		List<Bounds> bounds = obj.GetComponentsInChildren<tk2dSprite>().Select(x => _AddVector(x.GetBounds(), x.transform.position)).ToList();
		bounds.AddRange(obj.GetComponentsInChildren<TextMesh>().Select(x => x.GetBounds()));
		Vector3 dMin = Vector3.one * float.MaxValue;
		Vector3 dMax = Vector3.one * float.MinValue;
		foreach (Bounds item in bounds)
		{
			Vector3 min = item.min;
			Vector3 max = item.max;
			dMin = new Vector3(Mathf.Min(dMin.x, min.x), Mathf.Min(dMin.y, min.y), Mathf.Min(dMin.z, min.z));
			dMax = new Vector3(Mathf.Max(dMax.x, max.x), Mathf.Max(dMax.y, max.y), Mathf.Max(dMax.z, max.z));
		}
		Bounds r = new Bounds();
		r.SetMinMax(dMin, dMax);
		return r;
	}
	
	private static Bounds _AddVector(Bounds bound, Vector3 vec)
	{
		return new Bounds(bound.center + vec, bound.size);
	}
}
