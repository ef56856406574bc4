// Stand-in for Unity's sprite atlas (UnityEngine.U2D): the packed art is not in the repository, so each sprite asked for is a blank placeholder of that name.
using System.Collections.Generic;

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        readonly Dictionary<string, Sprite> m_sprites = new Dictionary<string, Sprite>();

        // the same name gives the same placeholder
        public Sprite GetSprite(string name)
        {
            if (name == null)
                return null;
            if (!m_sprites.TryGetValue(name, out Sprite sprite) || !sprite)
            {
                var texture = new Texture2D(4, 4) { name = name };
                sprite = Sprite.Create(texture, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
                sprite.name = name;
                m_sprites[name] = sprite;
            }
            return sprite;
        }
    }
}
