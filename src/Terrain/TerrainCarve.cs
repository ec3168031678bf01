/*
 * Carves a capsule, or a circle as a capsule with equal ends, out of every solid box piece of the
 * current map that overlaps its bounding rectangle, optionally only pieces no thicker than a
 * limit. The first carve of a piece builds a CarveGrid from the box's unscaled size and keeps it
 * on the piece. Each later carve reuses that grid, so holes add up. Carve maps the grid's cells to
 * world space, clears those inside the capsule plus any islands this cuts loose, and then Rebuild
 * swaps the piece's own collider and sprite for merged boxes and tiles on one child. The returned
 * count is the number of cells removed across all pieces.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RedRisingCards.Terrain
{
    /// <summary>
    /// Carves holes in the map's box pieces. Each piece touched gets a cell grid (CarveCore); the
    /// carved cells and the small islands they cut loose are removed, and what is left is rebuilt
    /// as merged box colliders on a child named "lel-carve", with square tiles as its graphics.
    /// The same inputs give the same result on every client.
    /// </summary>
    internal static class TerrainCarve
    {
        private const string CarveChild = "lel-carve";

        /// <summary>
        /// A capsule whose two ends coincide.
        /// </summary>
        internal static int CarveCircle(Vector2 c, float r, CarveFilter f, float maxThickness)
        {
            return CarveCapsule(c, c, r, f, maxThickness);
        }

        internal static int CarveCapsule(Vector2 a, Vector2 b, float r, CarveFilter f, float maxThickness)
        {
            Map map = MapManager.instance != null ? MapManager.instance.currentMap.Map : null;
            // The !(r > 0f) test also turns away a NaN radius, as well as zero and negative ones.
            if (map == null || !(r > 0f)) return 0;
            // The world rectangle that holds the capsule: a=(0,0), b=(4,0), r=1 gives min (-1,-1)
            // and max (5,1).
            Vector2 min = Vector2.Min(a, b) - new Vector2(r, r), max = Vector2.Max(a, b) + new Vector2(r, r);
            int removed = 0;
            // Hierarchy order keeps the carve order the same everywhere.
            foreach (BoxCollider2D box in map.GetComponentsInChildren<BoxCollider2D>())
            {
                // Skips the carve child's own boxes and all triggers. A piece's disabled original
                // box is still visited, and that is how later carves reach its grid.
                if (box == null || box.name == CarveChild || box.isTrigger) continue;
                Bounds bb = box.bounds;
                if (bb.max.x < min.x || bb.min.x > max.x || bb.max.y < min.y || bb.min.y > max.y) continue;
                // Thick pieces are skipped only under ThinOnly.
                if (f == CarveFilter.ThinOnly && Thickness(box) > maxThickness) continue;
                removed += Carve(box, a, b, r);
            }
            return removed;
        }

        internal static bool IsThinPiece(Collider2D c, float maxThickness)
        {
            Transform piece = CarveUtil.PieceOf(c);
            BoxCollider2D box = piece != null ? piece.GetComponent<BoxCollider2D>() : null;
            // False for a collider that has no piece or whose piece has no BoxCollider2D.
            return box != null && Thickness(box) <= maxThickness;
        }

        // The piece's smaller side in world units.
        private static float Thickness(BoxCollider2D box)
        {
            Vector3 s = box.transform.lossyScale;
            // A unit box scaled to (20, 0.5) gives 0.5.
            return Mathf.Min(Mathf.Abs(box.size.x * s.x), Mathf.Abs(box.size.y * s.y));
        }

        private static int Carve(BoxCollider2D box, Vector2 a, Vector2 b, float r)
        {
            CarveGrid grid = box.GetComponent<CarveGrid>();
            if (grid == null)
            {
                grid = box.gameObject.AddComponent<CarveGrid>();
                Vector3 s = box.transform.lossyScale;
                // The cell counts depend on both the local size and the scale. The grid is fixed
                // from this first carve on.
                CarveCore.FitGrid(box.size.x, box.size.y, s.x, s.y, out grid.Nx, out grid.Ny);
                grid.Cells = new byte[grid.Nx * grid.Ny];
                for (int i = 0; i < grid.Cells.Length; i++) grid.Cells[i] = 1;
                // X0 and Y0 are the box's lower-left corner in local units. A box of size 1 with
                // Nx = 40 has Cw = 0.025.
                grid.X0 = box.offset.x - box.size.x / 2f;
                grid.Y0 = box.offset.y - box.size.y / 2f;
                grid.Cw = box.size.x / grid.Nx;
                grid.Ch = box.size.y / grid.Ny;
            }
            Transform t = box.transform;
            Vector2 origin = t.position;
            // The world-space images of the local x and y axes, including rotation and scale. With
            // origin they let CarveCore place each local cell in the world.
            Vector2 ex = t.rotation * new Vector3(t.lossyScale.x, 0f, 0f);
            Vector2 ey = t.rotation * new Vector3(0f, t.lossyScale.y, 0f);
            var cleared = new List<int>();
            int n = CarveCore.CarveCapsule(grid.Cells, grid.Nx, grid.Ny, grid.X0, grid.Y0, grid.Cw, grid.Ch,
                origin.x, origin.y, ex.x, ex.y, ey.x, ey.y, a.x, a.y, b.x, b.y, r, cleared);
            // When no cell was cleared, the piece keeps its current collider and graphics.
            if (n == 0) return 0;
            // Cells removed as loose islands count toward the returned total.
            n += CarveCore.RemoveSmallIslands(grid.Cells, grid.Nx, grid.Ny, cleared, CarveCore.MinIsland, null);
            Rebuild(box, grid);
            return n;
        }

        // Replaces the piece's collision and graphics by what is left of its grid.
        private static void Rebuild(BoxCollider2D box, CarveGrid grid)
        {
            // The original box is only disabled, so its size, offset and grid survive for the next
            // carve.
            box.enabled = false;
            Transform old = box.transform.Find(CarveChild);
            // Removed immediately so the old child's colliders are gone before the new child with
            // the same name is built.
            if (old != null) UnityEngine.Object.DestroyImmediate(old.gameObject);
            GameObject holder = new GameObject(CarveChild);
            holder.layer = box.gameObject.layer;
            holder.transform.SetParent(box.transform, false);
            SpriteRenderer source = box.GetComponent<SpriteRenderer>();
            if (source != null) source.enabled = false;
            Component mask = CarveGfx.GetMask(box.gameObject);
            foreach (CarveRect rect in CarveCore.MergeCapped(grid.Cells, grid.Nx, grid.Ny, CarveCore.MaxBoxes))
            {
                Vector2 size = new Vector2(rect.W * grid.Cw, rect.H * grid.Ch);
                // The centre in the box's local units: rect X=2, W=4 with X0=-0.5 and Cw=0.025
                // gives -0.5 + 4×0.025 = -0.4.
                Vector2 centre = new Vector2(grid.X0 + (rect.X + rect.W / 2f) * grid.Cw, grid.Y0 + (rect.Y + rect.H / 2f) * grid.Ch);
                BoxCollider2D part = holder.AddComponent<BoxCollider2D>();
                part.size = size;
                part.offset = centre;
                // A piece that had no sprite gets colliders only.
                if (source == null) continue;
                GameObject tile = new GameObject("lel-carve-tile");
                tile.layer = holder.layer;
                tile.transform.SetParent(holder.transform, false);
                tile.transform.localPosition = centre;
                tile.transform.localScale = new Vector3(size.x, size.y, 1f);
                SpriteRenderer sr = tile.AddComponent<SpriteRenderer>();
                sr.sprite = CarveGfx.Square;
                sr.color = source.color;
                // Tiles copy the original sprite's colour and sorting, so they draw where it did.
                sr.sortingLayerID = source.sortingLayerID;
                sr.sortingOrder = source.sortingOrder;
                if (mask != null) CarveGfx.CloneMask(mask, tile, CarveGfx.Square, true);
            }
        }

        /// <summary>A piece's carve cells, kept on the piece between carves.</summary>
        internal sealed class CarveGrid : MonoBehaviour
        {
            /// <summary>
            /// Nx × Ny entries, each set to 1 when the grid is made.
            /// </summary>
            public byte[] Cells;
            public int Nx, Ny;
            public float X0, Y0, Cw, Ch;
        }
    }
}
