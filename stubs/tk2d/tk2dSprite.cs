// Stand-in for 2D Toolkit's sprites: tk2dBaseSprite, tk2dSprite, tk2dSlicedSprite, their sprite
// definitions and collections, the collection size, the anchor geometry, tk2dSpriteFromTexture and
// tk2dSystem. Nothing is drawn: a sprite is its definition (name, size in world units, texel size)
// plus colour and scale. A sprite made from a texture gets the texture's pixel size at the
// collection size's pixels per unit; a name that a collection does not hold yet is added to it with
// the size of the sprite it replaces, since the atlases themselves are not here.
using System.Collections.Generic;
using UnityEngine;

public class tk2dSpriteDefinition
{
    public string name = string.Empty;
    /// <summary>Centre and size of the sprite in local units.</summary>
    public Vector3[] boundsData = { Vector3.zero, Vector3.one };
    /// <summary>Local units per texel.</summary>
    public Vector2 texelSize = new Vector2(0.01f, 0.01f);

    public tk2dSpriteDefinition Copy(string newName)
    {
        return new tk2dSpriteDefinition
        {
            name = newName,
            boundsData = (Vector3[])boundsData.Clone(),
            texelSize = texelSize,
        };
    }
}

public class tk2dSpriteCollectionData : MonoBehaviour
{
    public List<tk2dSpriteDefinition> spriteDefinitions = new List<tk2dSpriteDefinition>();

    public int Count { get { return spriteDefinitions.Count; } }

    public int GetSpriteIdByName(string name) { return spriteDefinitions.FindIndex(d => d.name == name); }
}

/// <summary>How many pixels of a texture make one world unit: a target height of pixels spans
/// twice the orthographic size.</summary>
public class tk2dSpriteCollectionSize
{
    public float orthoSize = 1f;
    public float targetHeight = 640f;

    public float PixelsPerMeter { get { return targetHeight / (2f * orthoSize); } }

    public static tk2dSpriteCollectionSize Explicit(float orthoSize, float targetHeight)
    {
        return new tk2dSpriteCollectionSize { orthoSize = orthoSize, targetHeight = targetHeight };
    }

    public static tk2dSpriteCollectionSize Default() { return Explicit(1f, 640f); }
}

public static class tk2dSpriteGeomGen
{
    /// <summary>The anchor's offset in pixels from the top left corner of a width x height area.</summary>
    public static Vector2 GetAnchorOffset(tk2dBaseSprite.Anchor anchor, float width, float height)
    {
        Vector2 offset = Vector2.zero;
        switch (anchor)
        {
            case tk2dBaseSprite.Anchor.LowerCenter:
            case tk2dBaseSprite.Anchor.MiddleCenter:
            case tk2dBaseSprite.Anchor.UpperCenter:
                offset.x = (int)(width / 2f);
                break;
            case tk2dBaseSprite.Anchor.LowerRight:
            case tk2dBaseSprite.Anchor.MiddleRight:
            case tk2dBaseSprite.Anchor.UpperRight:
                offset.x = (int)width;
                break;
        }
        switch (anchor)
        {
            case tk2dBaseSprite.Anchor.MiddleLeft:
            case tk2dBaseSprite.Anchor.MiddleCenter:
            case tk2dBaseSprite.Anchor.MiddleRight:
                offset.y = (int)(height / 2f);
                break;
            case tk2dBaseSprite.Anchor.LowerLeft:
            case tk2dBaseSprite.Anchor.LowerCenter:
            case tk2dBaseSprite.Anchor.LowerRight:
                offset.y = (int)height;
                break;
        }
        return offset;
    }
}

public static class tk2dSystem
{
    /// <summary>The asset platform ("1x", "2x", ...); empty when platform atlases are not used.</summary>
    public static string CurrentPlatform { get; set; } = string.Empty;
}

[RequireComponent(typeof(MeshRenderer))]
public abstract class tk2dBaseSprite : MonoBehaviour
{
    public enum Anchor { LowerLeft, LowerCenter, LowerRight, MiddleLeft, MiddleCenter, MiddleRight, UpperLeft, UpperCenter, UpperRight }

    [SerializeField] protected tk2dSpriteCollectionData collection;
    [SerializeField] protected int _spriteId;
    [SerializeField] protected Color _color = Color.white;
    [SerializeField] protected Vector3 _scale = Vector3.one;

    public tk2dSpriteCollectionData Collection { get { return collection; } set { collection = value; } }

    public virtual Color color { get { return _color; } set { _color = value; } }

    public Vector3 scale { get { return _scale; } set { _scale = value; } }

    public tk2dSpriteDefinition CurrentSprite
    {
        get { return collection == null || _spriteId < 0 || _spriteId >= collection.Count ? null : collection.spriteDefinitions[_spriteId]; }
    }

    public void SetSprite(int newSpriteId)
    {
        if (collection == null || newSpriteId < 0 || newSpriteId >= collection.Count)
        {
            Debug.LogError("SetSprite - Sprite " + newSpriteId + " not found in collection");
            return;
        }
        _spriteId = newSpriteId;
    }

    public void SetSprite(string spriteName)
    {
        if (collection == null) collection = gameObject.AddComponent<tk2dSpriteCollectionData>();
        int id = collection.GetSpriteIdByName(spriteName);
        if (id < 0)
        {
            tk2dSpriteDefinition current = CurrentSprite;
            collection.spriteDefinitions.Add(current != null ? current.Copy(spriteName) : new tk2dSpriteDefinition { name = spriteName });
            id = collection.Count - 1;
        }
        _spriteId = id;
    }

    /// <summary>The sprite's box in local units, with the sprite's scale.</summary>
    public virtual Bounds GetBounds()
    {
        tk2dSpriteDefinition def = CurrentSprite;
        if (def == null) return new Bounds(Vector3.zero, Vector3.zero);
        return new Bounds(Vector3.Scale(def.boundsData[0], _scale), Vector3.Scale(def.boundsData[1], _scale));
    }
}

public class tk2dSprite : tk2dBaseSprite
{
    /// <summary>A new game object holding a T drawn from the region of the texture, with the
    /// anchor given in pixels from the region's top left corner.</summary>
    public static GameObject CreateFromTexture<T>(Texture texture, tk2dSpriteCollectionSize size, Rect region, Vector2 anchor) where T : tk2dBaseSprite
    {
        GameObject go = new GameObject(texture == null ? "Sprite" : texture.name);
        tk2dSpriteCollectionData data = go.AddComponent<tk2dSpriteCollectionData>();
        data.spriteDefinitions.Add(Definition(go.name, size, region, anchor));
        T sprite = go.AddComponent<T>();
        sprite.Collection = data;
        sprite.SetSprite(0);
        return go;
    }

    internal static tk2dSpriteDefinition Definition(string name, tk2dSpriteCollectionSize size, Rect region, Vector2 anchor)
    {
        float unit = 1f / size.PixelsPerMeter;
        Vector3 extent = new Vector3(region.width * unit, region.height * unit, 0f);
        Vector3 center = new Vector3((region.width / 2f - anchor.x) * unit, (anchor.y - region.height / 2f) * unit, 0f);
        return new tk2dSpriteDefinition
        {
            name = name,
            boundsData = new[] { center, extent },
            texelSize = new Vector2(unit, unit),
        };
    }
}

/// <summary>A nine-sliced sprite: its size is its dimensions in pixels.</summary>
public class tk2dSlicedSprite : tk2dBaseSprite
{
    public Vector2 dimensions = new Vector2(50f, 50f);
    public Anchor anchor = Anchor.LowerLeft;
    public float borderLeft = 0.2f, borderRight = 0.2f;

    public override Bounds GetBounds()
    {
        tk2dSpriteDefinition def = CurrentSprite;
        Vector2 texel = def == null ? new Vector2(0.01f, 0.01f) : def.texelSize;
        Vector2 offset = tk2dSpriteGeomGen.GetAnchorOffset(anchor, dimensions.x, dimensions.y);
        Vector3 center = new Vector3((dimensions.x / 2f - offset.x) * texel.x * _scale.x, (offset.y - dimensions.y / 2f) * texel.y * _scale.y, 0f);
        return new Bounds(center, new Vector3(dimensions.x * texel.x * _scale.x, dimensions.y * texel.y * _scale.y, 0f));
    }
}

/// <summary>Makes a sprite of the texture on its own object.</summary>
public class tk2dSpriteFromTexture : MonoBehaviour
{
    public Texture texture;
    public tk2dSpriteCollectionSize spriteCollectionSize = tk2dSpriteCollectionSize.Default();
    public tk2dBaseSprite.Anchor anchor = tk2dBaseSprite.Anchor.MiddleCenter;

    public void Create(tk2dSpriteCollectionSize spriteCollectionSize, Texture texture, tk2dBaseSprite.Anchor anchor)
    {
        this.spriteCollectionSize = spriteCollectionSize;
        this.texture = texture;
        this.anchor = anchor;
        tk2dBaseSprite sprite = GetComponent<tk2dBaseSprite>();
        if (sprite == null) sprite = gameObject.AddComponent<tk2dSprite>();
        if (texture == null)
        {
            sprite.Collection = null;
            return;
        }
        Rect region = new Rect(0, 0, texture.width, texture.height);
        tk2dSpriteCollectionData data = GetComponent<tk2dSpriteCollectionData>();
        if (data == null) data = gameObject.AddComponent<tk2dSpriteCollectionData>();
        data.spriteDefinitions.Clear();
        data.spriteDefinitions.Add(tk2dSprite.Definition(texture.name, spriteCollectionSize, region, tk2dSpriteGeomGen.GetAnchorOffset(anchor, texture.width, texture.height)));
        sprite.Collection = data;
        sprite.SetSprite(0);
    }
}
