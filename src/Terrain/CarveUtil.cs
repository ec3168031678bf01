using System;
using BepInEx.Logging;
using UnityEngine;

namespace RedRisingCards.Terrain
{
    /// <summary>
    /// Safe wrappers around the map terrain carving (TerrainCarve) behind the
    /// cards' ground effects. Everything is a no-op when the terrain isn't
    /// ready, and failures are caught and logged once.
    /// </summary>
    internal static class CarveUtil
    {
        // Default thickness below which a piece counts as thin.
        internal const float ThinThickness = 1.3f;

        // Swallow and log a failure once, so repeated errors can't spam.
        private static bool warned;

        /// <summary>True when there is a map to carve — MapManager alive and
        /// its current map loaded. Carves before that do nothing.</summary>
        internal static bool MapReady
        {
            get
            {
                MapManager mm = MapManager.instance;
                // All three links must be non-null; any missing one means no map to carve yet.
                return mm != null && mm.currentMap != null && mm.currentMap.Map != null;
            }
        }

        /// <summary>Carve a circular hole; returns cells removed (0 = nothing
        /// hit or not ready).</summary>
        internal static int Circle(Vector2 center, float radius, CarveFilter filter, float maxThickness)
        {
            // A non-positive radius or an unloaded map returns 0 before TerrainCarve is touched.
            if (radius <= 0f || !MapReady) return 0;
            try { return TerrainCarve.CarveCircle(center, radius, filter, maxThickness); }
            catch (Exception e) { Warn(e); return 0; }
        }

        /// <summary>Carve the area around a segment (end circles included);
        /// returns cells removed (0 = nothing hit or not ready).</summary>
        internal static int Capsule(Vector2 a, Vector2 b, float radius, CarveFilter filter, float maxThickness)
        {
            // Same guards as Circle, so callers can fire carves every frame without checking
            // readiness.
            if (radius <= 0f || !MapReady) return 0;
            try { return TerrainCarve.CarveCapsule(a, b, radius, filter, maxThickness); }
            catch (Exception e) { Warn(e); return 0; }
        }

        /// <summary>True for a thin ledge/platform no thicker than
        /// <paramref name="maxThickness"/>.</summary>
        internal static bool IsThin(Collider2D c, float maxThickness = ThinThickness)
        {
            // A null collider counts as not thin, rather than reaching TerrainCarve.
            if (c == null) return false;
            try { return TerrainCarve.IsThinPiece(c, maxThickness); }
            catch (Exception e) { Warn(e); return false; }
        }

        /// <summary>The piece a collider belongs to: its parent when the
        /// collider is a "lel-carve" child, else its own transform (null for a
        /// null collider).</summary>
        internal static Transform PieceOf(Collider2D c)
        {
            if (c == null) return null;
            Transform t = c.transform;
            // Only a child named exactly "lel-carve" that has a parent maps to that parent. Any
            // other name returns its own transform.
            return (t.name == "lel-carve" && t.parent != null) ? t.parent : t;
        }

        private static void Warn(Exception e)
        {
            // The flag is static and never reset, so after the first warning every later failure
            // in the process is silent.
            if (warned) return;
            warned = true;
            Plugin.Log?.LogWarning("Terrain carving failed (further errors hidden): " + e);
        }
    }

    /// <summary>A grid-aligned rectangle of carve cells; internal so the
    /// merge algorithm below is unit-testable.</summary>
    internal struct CarveRect
    {
        public int X, Y, W, H;
        /// <summary>
        /// X and Y are the cell indices of the rect's first corner. W and H are counts of cells.
        /// </summary>
        public CarveRect(int x, int y, int w, int h) { X = x; Y = y; W = w; H = h; }
        public override string ToString() => "[" + X + "," + Y + " " + W + "x" + H + "]";
    }

    /// <summary>
    /// Pure, Unity-free grid logic behind terrain carving — capsule clearing,
    /// island removal, rect merging, capping — so it can be tested without
    /// the game.
    /// </summary>
    internal static class CarveCore
    {
        /// <summary>Virtual grid cell size in game units — fine enough to look
        /// hand-carved, coarse enough that merging can slice a blast into real
        /// rectangles instead of one collider per pixel.</summary>
        public const float CellSize = 0.3f;

        /// <summary>Safety cap on the cell grid (a vast carve area shrinks the
        /// cells rather than exploding the allocation).</summary>
        public const int MaxCells = 40000;

        /// <summary>Islands smaller than this (cells) that a carve disconnects
        /// are removed with the carve.</summary>
        public const int MinIsland = 6;

        /// <summary>Upper bound on a grid's box count; beyond this the merged
        /// grid is downsampled.</summary>
        public const int MaxBoxes = 400;

        /// <summary>Sizes a cell grid covering (w,h) whose transform scales
        /// the unit grid by (sx,sy): at most <see cref="MaxCells"/>, and fine
        /// enough that a cell is ~<see cref="CellSize"/> long along each axis.
        /// Counts are ceilings floored at 1.</summary>
        public static void FitGrid(double w, double h, double sx, double sy, out int nx, out int ny)
        {
            // Absolute value makes flipped axes size like unflipped ones. The 1e-6 floor stops a
            // zero scale from dividing by zero.
            sx = Math.Max(Math.Abs(sx), 1e-6);
            sy = Math.Max(Math.Abs(sy), 1e-6);
            // Cell size in local units is CellSize / scale. With w = 3, sx = 1 this gives 3 / 0.3
            // = 10 cells.
            nx = CeilCount(w / (CellSize / sx));
            ny = CeilCount(h / (CellSize / sy));
            if ((long)nx * ny > MaxCells)
            {
                // Both axes shrink by the same factor k to keep the aspect ratio. 400 × 400 =
                // 160000 cells gives k = 2 and a 200 × 200 grid.
                double k = Math.Sqrt(nx * (double)ny / MaxCells);
                nx = Math.Max(1, (int)Math.Floor(nx / k));
                ny = Math.Max(1, (int)Math.Floor(ny / k));
                // Flooring at 1 can leave the product above the cap, for example when one side is
                // held at 1. The larger side is then cut to fit.
                if ((long)nx * ny > MaxCells)
                {
                    if (nx >= ny) nx = Math.Max(1, MaxCells / ny);
                    else ny = Math.Max(1, MaxCells / nx);
                }
            }
        }

        // Near-integer counts stay put: the −0.001 absorbs the float noise of
        // tiny artwork, so a border never doubles into an empty extra ring.
        private static int CeilCount(double v)
        {
            // Zero, negative, NaN and infinite sizes all yield a single cell.
            if (!(v > 0) || double.IsInfinity(v)) return 1;
            // The clamp keeps the later int cast from overflowing.
            if (v > 1e7) v = 1e7;
            // 10.0004 gives 10 cells rather than 11, while 10.01 still gives 11.
            return Math.Max(1, (int)Math.Ceiling(v - 0.001));
        }

        /// <summary>Squared distance from (px,py) to segment a-b.</summary>
        public static double SegDist2(double px, double py, double ax, double ay, double bx, double by)
        {
            double vx = bx - ax, vy = by - ay;
            double vv = vx * vx + vy * vy, t = 0;
            // A segment of near-zero length uses t = 0, so the result is the distance to point a.
            if (vv > 1e-12)
            {
                t = ((px - ax) * vx + (py - ay) * vy) / vv;
                // Clamping t to 0–1 measures to the nearest endpoint when the projection falls off
                // the segment.
                if (t < 0) t = 0; else if (t > 1) t = 1;
            }
            double ex = ax + t * vx - px, ey = ay + t * vy - py;
            return ex * ex + ey * ey;
        }

        /// <summary>True when the inner capsule (end circles included) lies
        /// within the outer one.</summary>
        public static bool CapsuleContains(double oax, double oay, double obx, double oby, double @or,
                                           double iax, double iay, double ibx, double iby, double ir)
        {
            // Distance to a segment is convex along a line, so testing both inner endpoints covers
            // the whole inner segment. The 1e-4 slack lets an equal capsule count as contained.
            return Math.Sqrt(SegDist2(iax, iay, oax, oay, obx, oby)) + ir <= @or + 1e-4
                && Math.Sqrt(SegDist2(ibx, iby, oax, oay, obx, oby)) + ir <= @or + 1e-4;
        }

        private static int ClampIdx(double v, int max)
        {
            // The negated test sends NaN and negatives to 0.
            if (!(v > 0)) return 0;
            return v >= max ? max : (int)v;
        }

        /// <summary>
        /// Clears the cells overlapping a capsule (segment a-b, radius
        /// <paramref name="radius"/>) from a cell mask laid out as a GENERAL
        /// affine grid: cell (x,y) maps to the world point Origin + p·(Ex,Ey) +
        /// q·(Fx,Fy), with p = x0 + (x+.5)·cw and q = y0 + (y+.5)·ch — so it
        /// holds for any collider-to-world mapping (position + flips + any
        /// rotation). Returns the cleared cell count, and records them into
        /// <paramref name="cleared"/> when supplied. The cells scanned are
        /// limited to the inverse projection of the capsule's bounding box.
        /// </summary>
        public static int CarveCapsule(byte[] cells, int nx, int ny,
            double x0, double y0, double cw, double ch, double ox, double oy,
            double exx, double exy, double eyx, double eyy,
            double ax, double ay, double bx, double by, double radius,
            System.Collections.Generic.List<int> cleared)
        {
            if (cells == null || nx <= 0 || ny <= 0 || !(radius > 0) || !(cw > 0) || !(ch > 0)) return 0;
            int x1 = 0, x2 = nx - 1, y1 = 0, y2 = ny - 1;
            // det is the determinant of the affine axes, used to map world points back to (p, q).
            double det = exx * eyy - eyx * exy;
            // A near-singular mapping skips the bounding-box narrowing, and the whole grid is
            // scanned instead.
            if (Math.Abs(det) > 1e-12)
            {
                double mnx = Math.Min(ax, bx) - radius, mxx = Math.Max(ax, bx) + radius;
                double mny = Math.Min(ay, by) - radius, mxy = Math.Max(ay, by) + radius;
                double pmin = double.MaxValue, pmax = double.MinValue, qmin = double.MaxValue, qmax = double.MinValue;
                for (int k = 0; k < 4; k++)
                {
                    // k walks the four corners of the capsule's world AABB. Bit 0 picks the x side
                    // and bit 1 picks the y side.
                    double dx = ((k & 1) == 0 ? mnx : mxx) - ox, dy = ((k & 2) == 0 ? mny : mxy) - oy;
                    // This is the inverse 2×2 transform of the corner offset from Origin into grid
                    // space.
                    double p = (eyy * dx - eyx * dy) / det, q = (-exy * dx + exx * dy) / det;
                    if (p < pmin) pmin = p;
                    if (p > pmax) pmax = p;
                    if (q < qmin) qmin = q;
                    if (q > qmax) qmax = q;
                }
                // A box entirely outside the grid's p/q extent clears nothing and returns early.
                if (pmax < x0 || qmax < y0 || pmin > x0 + nx * cw || qmin > y0 + ny * ch) return 0;
                // The extra cell on each side absorbs rounding at the box edge before clamping to
                // the grid.
                x1 = ClampIdx(Math.Floor((pmin - x0) / cw) - 1, nx - 1);
                x2 = ClampIdx(Math.Floor((pmax - x0) / cw) + 1, nx - 1);
                y1 = ClampIdx(Math.Floor((qmin - y0) / ch) - 1, ny - 1);
                y2 = ClampIdx(Math.Floor((qmax - y0) / ch) + 1, ny - 1);
            }
            double r2 = radius * radius;
            int n = 0;
            for (int cy = y1; cy <= y2; cy++)
            {
                double qq = y0 + (cy + 0.5) * ch;
                int row = cy * nx;
                for (int cx = x1; cx <= x2; cx++)
                {
                    int idx = row + cx;
                    // Already-empty cells are skipped, so they are never counted or recorded
                    // twice.
                    if (cells[idx] == 0) continue;
                    double pp = x0 + (cx + 0.5) * cw;
                    double wx = ox + exx * pp + eyx * qq;
                    double wy = oy + exy * pp + eyy * qq;
                    // Only the cell center is tested, so a cell is cleared only when its center
                    // lies inside the capsule.
                    if (SegDist2(wx, wy, ax, ay, bx, by) <= r2)
                    {
                        cells[idx] = 0;
                        if (cleared != null) cleared.Add(idx);
                        n++;
                    }
                }
            }
            return n;
        }

        /// <summary>
        /// Erases 4-connected islands smaller than <paramref name="minSize"/>
        /// cells that touch the <paramref name="changed"/> cells. A search
        /// stops as soon as a component reaches minSize, so large areas are
        /// left untouched and cost little. Erased cells are recorded into
        /// <paramref name="removed"/> when supplied; returns the erased cell
        /// count.
        /// </summary>
        public static int RemoveSmallIslands(byte[] cells, int nx, int ny,
            System.Collections.Generic.List<int> changed, int minSize,
            System.Collections.Generic.List<int> removed)
        {
            // A minSize of 1 or less could never erase anything, so it returns at once.
            if (cells == null || minSize <= 1 || changed == null || changed.Count == 0) return 0;
            var seed = new System.Collections.Generic.List<int>(changed.Count * 2);
            for (int k = 0; k < changed.Count; k++)
            {
                // changed holds indices of cells just cleared. Their still-solid 4-neighbors seed
                // the searches.
                int i = changed[k], px = i % nx, py = i / nx;
                if (px > 0 && cells[i - 1] != 0) seed.Add(i - 1);
                if (px < nx - 1 && cells[i + 1] != 0) seed.Add(i + 1);
                if (py > 0 && cells[i - nx] != 0) seed.Add(i - nx);
                if (py < ny - 1 && cells[i + nx] != 0) seed.Add(i + nx);
            }
            if (seed.Count == 0) return 0;
            // Sorting makes the search order, and so the result, independent of how changed was
            // ordered.
            seed.Sort();
            // visited is shared across seeds, so a cell already reached from an earlier seed is
            // not searched again. Small regions are erased as soon as they are found, so a solid
            // cell that an earlier search marked belongs to a big region, and so does this one.
            var visited = new System.Collections.Generic.HashSet<int>();
            var current = new System.Collections.Generic.HashSet<int>();
            var stack = new System.Collections.Generic.List<int>();
            var comp = new System.Collections.Generic.List<int>(minSize);
            int erased = 0;
            for (int s = 0; s < seed.Count; s++)
            {
                int start = seed[s];
                if (cells[start] == 0 || !visited.Add(start)) continue;
                comp.Clear(); stack.Clear(); stack.Add(start);
                current.Clear(); current.Add(start);
                bool big = false;
                void Reach(int n)
                {
                    if (cells[n] == 0) return;
                    if (visited.Add(n)) { current.Add(n); stack.Add(n); }
                    else if (!current.Contains(n)) big = true;
                }
                while (stack.Count > 0)
                {
                    int i = stack[stack.Count - 1]; stack.RemoveAt(stack.Count - 1);
                    comp.Add(i);
                    // Stopping at minSize bounds each search to minSize cells. With MinIsland 6, a
                    // big area costs at most 6 pops.
                    if (comp.Count >= minSize) { big = true; break; }
                    int px = i % nx, py = i / nx;
                    if (px > 0) Reach(i - 1);
                    if (px < nx - 1) Reach(i + 1);
                    if (py > 0) Reach(i - nx);
                    if (py < ny - 1) Reach(i + nx);
                    if (big) break;
                }
                if (big) continue;
                for (int c = 0; c < comp.Count; c++)
                {
                    // Only components that emptied their stack below minSize reach here and are
                    // erased.
                    cells[comp[c]] = 0;
                    if (removed != null) removed.Add(comp[c]);
                }
                erased += comp.Count;
            }
            return erased;
        }

        /// <summary>Greedy rectangle merge: each unclaimed solid cell grows a
        /// straight run along its row, then extends that run downward row by
        /// row while the band stays full — or the transpose when
        /// <paramref name="rowsFirst"/> is false. All emitted rects are
        /// pairwise disjoint and tile exactly the solid cells of the mask.</summary>
        public static System.Collections.Generic.List<CarveRect> MergeGreedy(byte[] cells, int nx, int ny, bool rowsFirst)
        {
            var rects = new System.Collections.Generic.List<CarveRect>();
            if (cells == null || nx <= 0 || ny <= 0) return rects;
            var claimed = new bool[nx * ny];
            if (rowsFirst)
            {
                for (int y = 0; y < ny; y++)
                    for (int x = 0; x < nx; x++)
                    {
                        int idx = y * nx + x;
                        // Row-major scanning means the first unclaimed cell met is always the
                        // top-left corner of its rect.
                        if (cells[idx] == 0 || claimed[idx]) continue;
                        // The run stops at empty or claimed cells, so no rect overlaps an earlier
                        // one.
                        int w = 1; while (x + w < nx && cells[idx + w] != 0 && !claimed[idx + w]) w++;
                        int h = 1;
                        while (y + h < ny)
                        {
                            int row = (y + h) * nx + x;
                            bool full = true;
                            // A row extends the band only when all w cells beneath are solid and
                            // unclaimed.
                            for (int i = 0; i < w; i++) if (cells[row + i] == 0 || claimed[row + i]) { full = false; break; }
                            if (!full) break;
                            h++;
                        }
                        for (int j = 0; j < h; j++)
                        {
                            int row = (y + j) * nx + x;
                            // Claiming the whole band keeps later starts from reusing any of its
                            // cells.
                            for (int i = 0; i < w; i++) claimed[row + i] = true;
                        }
                        rects.Add(new CarveRect(x, y, w, h));
                    }
            }
            else
            {
                // The transpose scan walks columns first, growing vertical runs and then widening
                // them.
                for (int x = 0; x < nx; x++)
                    for (int y = 0; y < ny; y++)
                    {
                        int idx = y * nx + x;
                        if (cells[idx] == 0 || claimed[idx]) continue;
                        int h = 1; while (y + h < ny && cells[idx + h * nx] != 0 && !claimed[idx + h * nx]) h++;
                        int w = 1;
                        while (x + w < nx)
                        {
                            bool full = true;
                            for (int j = 0; j < h; j++)
                            {
                                int k = (y + j) * nx + x + w;
                                if (cells[k] == 0 || claimed[k]) { full = false; break; }
                            }
                            if (!full) break;
                            w++;
                        }
                        for (int j = 0; j < h; j++)
                        {
                            int row = (y + j) * nx + x;
                            for (int i = 0; i < w; i++) claimed[row + i] = true;
                        }
                        rects.Add(new CarveRect(x, y, w, h));
                    }
            }
            return rects;
        }

        /// <summary>Both greedy orders; the one with fewer rects wins (ties go
        /// to rows-first) — rows-first can shatter a crescent into slivers a
        /// column pass merges whole.</summary>
        public static System.Collections.Generic.List<CarveRect> MergeBest(byte[] cells, int nx, int ny)
        {
            var a = MergeGreedy(cells, nx, ny, true);
            var b = MergeGreedy(cells, nx, ny, false);
            // Strict less-than sends ties to rows-first.
            return b.Count < a.Count ? b : a;
        }

        /// <summary>Downsample until the greedy rect count fits
        /// <paramref name="cap"/>: a 2×2 super-cell counts as solid when it is
        /// at least half solid (majority vote keeps outlines intact; any-solid
        /// would fatten them). Never upsamples; the final rects are scaled back
        /// to cell coordinates and clamped to the grid.</summary>
        public static System.Collections.Generic.List<CarveRect> MergeCapped(byte[] cells, int nx, int ny, int cap)
        {
            var best = MergeBest(cells, nx, ny);
            // A cap of zero or less disables capping and returns the full-resolution merge.
            if (best.Count <= cap || cap <= 0) return best;
            // The factor doubles each pass (2, 4, 8, …). The loop ends once the merge fits or the
            // coarse grid is 1×1.
            for (int f = 2; ; f *= 2)
            {
                // Ceiling division keeps partial super-cells at the right and top edges. nx = 5, f
                // = 2 gives gw = 3.
                int gw = (nx + f - 1) / f, gh = (ny + f - 1) / f;
                var coarse = new byte[gw * gh];
                for (int gy = 0; gy < gh; gy++)
                    for (int gx = 0; gx < gw; gx++)
                    {
                        int solid = 0, total = 0;
                        // Edge super-cells hold fewer cells, so total can be less than f × f.
                        int yEnd = Math.Min(ny, (gy + 1) * f), xEnd = Math.Min(nx, (gx + 1) * f);
                        for (int y = gy * f; y < yEnd; y++)
                            for (int x = gx * f; x < xEnd; x++)
                            {
                                total++;
                                if (cells[y * nx + x] != 0) solid++;
                            }
                        // Half or more solid counts as solid. 2 of 4 is solid, 1 of 4 is empty,
                        // and a 1-cell edge block follows that one cell.
                        coarse[gy * gw + gx] = (byte)(solid > 0 && solid * 2 >= total ? 1 : 0);
                    }
                var merged = MergeBest(coarse, gw, gh);
                if (merged.Count <= cap || (gw <= 1 && gh <= 1))
                {
                    var scaled = new System.Collections.Generic.List<CarveRect>(merged.Count);
                    for (int i = 0; i < merged.Count; i++)
                    {
                        int x = merged[i].X * f, y = merged[i].Y * f;
                        // Scaled rects can overrun the grid at partial edge blocks. With nx = 5, f
                        // = 2 the last column starts at 4 and its width 2 is clamped to 1.
                        int w = Math.Min(merged[i].W * f, nx - x), h = Math.Min(merged[i].H * f, ny - y);
                        if (w > 0 && h > 0) scaled.Add(new CarveRect(x, y, w, h));
                    }
                    return scaled;
                }
            }
        }

        /// <summary>Solid cells in a mask (0 for a null mask).</summary>
        public static int CountSolid(byte[] cells)
        {
            int n = 0;
            if (cells != null) for (int i = 0; i < cells.Length; i++) if (cells[i] != 0) n++;
            return n;
        }
    }
}
