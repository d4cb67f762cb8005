using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
    public static class RenderUtils
    {
        /// <summary>
        /// Makes the object a unit quad mesh that can show a texture, removing its sprite if removeSprite.
        /// </summary>
        public static void ConvertToQuadMesh(GameObject holder, bool removeSprite)
        {
            if (removeSprite)
            {
                var sprite = holder.GetComponent<tk2dBaseSprite>();
                if (sprite != null)
                    Object.DestroyImmediate(sprite);
            }
            // A new mesh from -0.5 to 0.5 on each call, so the object's scale is its size in world
            // units.
            holder.GetOrAddComponent<MeshFilter>().sharedMesh = new Mesh
            {
                vertices = new[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f) },
                uv = new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) },
                triangles = new[] { 0, 2, 1, 2, 3, 1 },
                bounds = new Bounds(Vector3.zero, new Vector3(1f, 1f, 0f))
            };
            holder.GetOrAddComponent<MeshRenderer>();
        }

        /// <summary>
        /// Shows the whole texture on the renderer: as its sprite for a sprite renderer, else as its material's texture.
        /// </summary>
        public static void CreateSpriteFromTexture(Texture2D texture, Renderer renderer)
        {
            var spriteRenderer = renderer as SpriteRenderer;
            if (spriteRenderer != null)
                spriteRenderer.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f);
            else
                renderer.material.mainTexture = texture;
        }
    }
}
