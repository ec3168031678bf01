/*
 * Checks ground carving at two levels. CarveCore is tested directly on byte grids where 1 is
 * solid, showing how RemoveSmallIslands keeps or erases regions left after a carve, by a size
 * limit. CarveUtil is tested in the arena, showing how Circle carves the ground it meets. There,
 * the piece's BoxCollider2D is disabled and replaced by colliders on one "lel-carve" child that
 * trace the hole. CarveFilter.ThinOnly limits carving to pieces that IsThin accepts.
 */
using System.Collections.Generic;
using RedRisingCards.Terrain;
using UnityEngine;
using Xunit;

namespace RedRisingCards.Tests
{
    public class TerrainTests
    {
        [Fact]
        public void IslandSearchKeepsALargeAreaWholeAndErasesASmallIsland()
        {
            // 2x4, all solid; cell 4 carved. The seven cells left are one area.
            byte[] cells = { 1, 1, 1, 1, 0, 1, 1, 1 };
            // The carved cell 4 is passed as the starting list, and the limit is 6. The seven
            // solid cells form one region of at least 6, so nothing is erased.
            int erased = CarveCore.RemoveSmallIslands(cells, 2, 4, new List<int> { 4 }, 6, null);
            Assert.Equal(0, erased);
            Assert.Equal(7, CarveCore.CountSolid(cells));

            // 5x3 with column 1 carved: the three cells of column 0 are cut loose and go.
            byte[] grid = new byte[15];
            for (int i = 0; i < grid.Length; i++) grid[i] = 1;
            // In a 5-wide grid, indices 1, 6 and 11 are column 1 of each row, which leaves column
            // 0 (indices 0, 5, 10) cut off.
            grid[1] = grid[6] = grid[11] = 0;
            var removed = new List<int>();
            // The three cells of column 0 are fewer than 6, so they are erased and listed in
            // removed in index order. The nine cells of columns 2 to 4 stay.
            erased = CarveCore.RemoveSmallIslands(grid, 5, 3, new List<int> { 1, 6, 11 }, 6, removed);
            Assert.Equal(3, erased);
            Assert.Equal(new[] { 0, 5, 10 }, removed.ToArray());
            Assert.Equal(9, CarveCore.CountSolid(grid));
        }

        [Fact]
        public void CarvingACircleLeavesCollidersAroundTheHole()
        {
            var match = Game.Arena();
            GameObject piece = match.AddGround(0f, 0f, 6f, 2f);
            // The circle is centred on the top edge of a 6 by 2 box at the origin, so it bites
            // into the top middle.
            int cells = CarveUtil.Circle(new Vector2(0f, 1f), 0.8f, CarveFilter.All, 1.3f);
            Assert.True(cells > 0);
            Transform carve = piece.transform.Find("lel-carve");
            Assert.NotNull(carve);
            Assert.False(piece.GetComponent<BoxCollider2D>().enabled);
            Collider2D left = Physics2D.OverlapPoint(new Vector2(-2.5f, 0f));
            Assert.NotNull(left);
            Assert.Same(piece.transform, CarveUtil.PieceOf(left));
            // A point 0.4 below the top edge lies inside the hole, while a point 0.2 above the
            // bottom edge is still solid.
            Assert.Null(Physics2D.OverlapPoint(new Vector2(0f, 0.6f)));
            Assert.NotNull(Physics2D.OverlapPoint(new Vector2(0f, -0.8f)));
        }

        [Fact]
        public void CarvingAPieceTwiceKeepsEveryColliderOnItsOneCarveChild()
        {
            var match = Game.Arena();
            GameObject piece = match.AddGround(0f, 0f, 6f, 2f);
            Assert.True(CarveUtil.Circle(new Vector2(-1.5f, 1f), 0.6f, CarveFilter.All, 1.3f) > 0);
            Assert.True(CarveUtil.Circle(new Vector2(1.5f, 0f), 0.6f, CarveFilter.All, 1.3f) > 0);
            Transform carve = piece.transform.Find("lel-carve");
            foreach (Collider2D c in Physics2D.OverlapCircleAll(Vector2.zero, 50f))
            {
                Assert.Same(carve, c.transform);
                // The bounds test allows 0.01 of slack around the 6 by 2 box, so no collider from
                // the two carves reaches outside the piece.
                Assert.True(c.bounds.min.x >= -3.01f && c.bounds.max.x <= 3.01f && c.bounds.min.y >= -1.01f && c.bounds.max.y <= 1.01f);
            }
            Assert.Null(Physics2D.OverlapPoint(new Vector2(-1.5f, 0.8f)));
            Assert.Null(Physics2D.OverlapPoint(new Vector2(1.5f, 0f)));
        }

        [Fact]
        public void ThinOnlyLeavesAThickPieceAlone()
        {
            var match = Game.Arena();
            GameObject thick = match.AddGround(0f, 0f, 6f, 2f);
            GameObject thin = match.AddGround(0f, 3f, 6f, 0.5f);
            // The 2-high piece is not thin, so the circle carves 0 cells and its collider stays
            // enabled.
            Assert.Equal(0, CarveUtil.Circle(new Vector2(0f, 1f), 0.8f, CarveFilter.ThinOnly, 1.3f));
            Assert.True(thick.GetComponent<BoxCollider2D>().enabled);
            // The 0.5-high piece at y 3 is thin and does get carved.
            Assert.True(CarveUtil.Circle(new Vector2(0f, 3f), 0.8f, CarveFilter.ThinOnly, 1.3f) > 0);
            Assert.Null(Physics2D.OverlapPoint(new Vector2(0f, 3f)));
            Assert.True(CarveUtil.IsThin(thin.GetComponentInChildren<BoxCollider2D>()));
        }
    }
}
