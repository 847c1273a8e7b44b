/*
 * Maps string keys to sprites through a serialized list inside a ScriptableObject asset; GameIcons
 * loads the asset named GameIconsSpriteDict from Resources on first use and caches it statically.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpriteDictionary : ScriptableObject
{
    // Singletons
    private static SpriteDictionary gameIcons;

    [SerializeField]
    private List<SpriteObject> sprites = new List<SpriteObject>();

    [System.Serializable]
    public class SpriteObject
    {
        public string key;
        public Sprite sprite;
    }

    public static SpriteDictionary GameIcons
    {
        get
        {
            if (gameIcons == null)
            {
                gameIcons = Resources.Load<SpriteDictionary>("GameIconsSpriteDict");
            }
            return gameIcons;
        }
    }

    public List<SpriteObject> Sprites
    {
        get
        {
            return sprites;
        }
    }

    public Sprite Get(string key)
    {
        // A linear search that returns the first entry with an equal key, so later duplicates are
        // never reached; a miss logs a warning and returns null.
        var find = sprites.Find((so) => so.key == key);
        if (find == null)
        {
            DebugConsole.LogWarning("Sprite '" + key + "' not found in dictionary");
            return null;
        }

        return find.sprite;
    }
}
