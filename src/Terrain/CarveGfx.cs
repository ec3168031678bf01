/*
 * Supplies carved ground tiles with a cached white square sprite and with SpriteMask handling done
 * entirely through reflection. The SpriteMask type and its properties are looked up once, on first
 * need. Every mask helper checks that lookup first, returning null, an empty array or nothing when
 * it failed. Cloning copies a source mask's settings onto a new mask and can move a default-range
 * clone onto a custom range on the MapParticle sorting layer.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace RedRisingCards.Terrain
{
    /// <summary>
    /// Sprite and SpriteMask helpers for carved ground tiles.
    /// </summary>
    internal static class CarveGfx
    {
        private static Sprite square;
        internal static Sprite Square
        {
            get
            {
                // Unity's overloaded == also treats a destroyed sprite as null, so the sprite is
                // rebuilt on demand.
                if (square == null)
                {
                    // Sixteen opaque white pixels fill the 4×4 texture.
                    var px = new Color32[16];
                    for (int i = 0; i < px.Length; i++)
                    {
                        px[i] = new Color32(255, 255, 255, 255);
                    }

                    var tex = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "dalvovik-carve-square" };
                    tex.wrapMode = TextureWrapMode.Clamp;
                    tex.filterMode = FilterMode.Bilinear;
                    // HideAndDontSave hides the asset, keeps it out of saving and stops Unity
                    // unloading it as unused.
                    tex.hideFlags = HideFlags.HideAndDontSave;
                    tex.SetPixels32(px);
                    // Builds no mipmaps, and the texture becomes non-readable, dropping its
                    // CPU-side copy.
                    tex.Apply(false, true);
                    // A 4×4 rect at 4 pixels per unit makes a 1×1 world-unit sprite pivoted at its
                    // centre; FullRect keeps its mesh a plain quad.
                    square = Sprite.Create(tex, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f), 4f, 0, SpriteMeshType.FullRect);
                    square.name = "dalvovik-carve-square";
                    square.hideFlags = HideFlags.HideAndDontSave;
                }

                return square;
            }
        }

        private static Type maskType;
        /// <summary>
        /// Set on the first read, so the lookup and its warning happen once, even when the type is
        /// missing.
        /// </summary>
        private static bool looked;
        private static PropertyInfo pSprite;
        private static PropertyInfo pCutoff;
        private static PropertyInfo pCustom;
        private static PropertyInfo pFrontLayer;
        private static PropertyInfo pFrontOrder;
        private static PropertyInfo pBackLayer;
        private static PropertyInfo pBackOrder;
        private static PropertyInfo pSortPoint;

        internal static bool MasksAvailable
        {
            get
            {
                if (!looked)
                {
                    looked = true;
                    try
                    {
                        // The assembly-qualified name is tried first; if that fails, every loaded
                        // assembly is scanned for the type.
                        maskType = Type.GetType("UnityEngine.SpriteMask, UnityEngine.SpriteMaskModule", false);
                        if (maskType == null)
                        {
                            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                            {
                                var t = asm.GetType("UnityEngine.SpriteMask", false);
                                if (t != null)
                                {
                                    maskType = t;
                                    break;
                                }
                            }
                        }

                        if (maskType != null)
                        {
                            pSprite = maskType.GetProperty("sprite");
                            pCutoff = maskType.GetProperty("alphaCutoff");
                            pCustom = maskType.GetProperty("isCustomRangeActive");
                            pFrontLayer = maskType.GetProperty("frontSortingLayerID");
                            pFrontOrder = maskType.GetProperty("frontSortingOrder");
                            pBackLayer = maskType.GetProperty("backSortingLayerID");
                            pBackOrder = maskType.GetProperty("backSortingOrder");
                            pSortPoint = maskType.GetProperty("spriteSortPoint");
                            // Without a sprite property the mask cannot be shaped, so the type
                            // counts as unavailable; other missing properties stay null and are
                            // skipped by Copy and Set.
                            if (pSprite == null)
                            {
                                maskType = null;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        maskType = null;
                        Debug.LogWarning("[dalvovik-carve] SpriteMask lookup failed: " + e.Message);
                    }

                    if (maskType == null)
                    {
                        Debug.LogWarning("[dalvovik-carve] UnityEngine.SpriteMask not found; carved tiles get no mask (ground fill may look flat).");
                    }
                }

                return maskType != null;
            }
        }

        internal static Component GetMask(GameObject go)
        {
            return MasksAvailable ? go.GetComponent(maskType) : null;
        }

        internal static Component[] GetMasksInChildren(GameObject go)
        {
            // Includes inactive children, and returns an empty array rather than null when masks
            // are unavailable.
            return MasksAvailable ? go.GetComponentsInChildren(maskType, true) : new Component[0];
        }

        internal static Sprite MaskSprite(Component mask)
        {
            return mask != null && pSprite != null ? pSprite.GetValue(mask, null) as Sprite : null;
        }

        /// <summary>
        /// Adds a SpriteMask with the source mask's settings and the given sprite. When
        /// <paramref name="mapRange"/> is true and the source was a default-range mask, the clone
        /// gets a custom range on the MapParticle sorting layer.
        /// </summary>
        internal static Component CloneMask(Component src, GameObject dst, Sprite sprite, bool mapRange)
        {
            if (!MasksAvailable || src == null)
            {
                return null;
            }

            var mask = dst.AddComponent(maskType);
            Set(pSprite, mask, sprite);
            Copy(pCutoff, src, mask);
            Copy(pCustom, src, mask);
            Copy(pFrontLayer, src, mask);
            Copy(pFrontOrder, src, mask);
            Copy(pBackLayer, src, mask);
            Copy(pBackOrder, src, mask);
            Copy(pSortPoint, src, mask);
            // SpriteMask is a Renderer, so the clone also gets the source renderer's sorting layer
            // and order.
            if (src is Renderer sr && mask is Renderer nr)
            {
                nr.sortingLayerID = sr.sortingLayerID;
                nr.sortingOrder = sr.sortingOrder;
            }

            // The value read is the one just copied from src, so only clones of default-range
            // masks are switched; if the property is missing or not a bool, nothing changes.
            var customObj = pCustom != null ? pCustom.GetValue(mask, null) : null;
            if (mapRange && customObj is bool && !(bool)customObj && pCustom != null)
            {
                int layer = SortingLayer.NameToID("MapParticle");
                // Both range ends use MapParticle, with front order 1 and back order 0.
                Set(pCustom, mask, true);
                Set(pFrontLayer, mask, layer);
                Set(pFrontOrder, mask, 1);
                Set(pBackLayer, mask, layer);
                Set(pBackOrder, mask, 0);
            }

            return mask;
        }

        /// <summary>
        /// Missing, read-only or write-only properties are skipped, and any exception is swallowed,
        /// so one failed setting leaves the rest of the clone intact.
        /// </summary>
        private static void Copy(PropertyInfo p, object from, object to)
        {
            if (p == null || !p.CanRead || !p.CanWrite)
            {
                return;
            }

            try
            {
                p.SetValue(to, p.GetValue(from, null), null);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Unlike Copy, a setter exception here reaches the caller.
        /// </summary>
        private static void Set(PropertyInfo p, object target, object value)
        {
            if (p != null && p.CanWrite)
            {
                p.SetValue(target, value, null);
            }
        }
    }
}
