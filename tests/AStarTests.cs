/*
 * Tests for AStar: each builds a grid where '#' becomes cost 255 and every other cell 0, runs
 * FindPath, and checks the returned step count, the steps array and the cost. The steps array
 * leaves out the origin and ends with the goal. Tests that compare search effort count Cell event
 * calls through Visits, comparing two runs on the same open map rather than relying on fixed
 * totals.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Drawing;
using BralaNia.PathFind;
using Xunit;

namespace BralaNia.PathFind.Tests
{
  public class AStarTests
  {
    //20x20 open ground
    private static readonly string[] Open = Enumerable.Repeat(new string('.', 20), 20).ToArray();

    //one row a string: '#' is a wall, anything else open ground
    private static AStar Map(params string[] rows)
    {
      AStar astar = new AStar();
      astar.Width = rows[0].Length;
      astar.Height = rows.Length;
      // The array is indexed [x, y], so Width comes from string length and Height from the row
      // count.
      astar.CellCost = new byte[astar.Width, astar.Height];
      for(int y = 0; y < rows.Length; y++)
        for(int x = 0; x < rows[y].Length; x++)
          astar.CellCost[x, y] = (byte) (rows[y][x] == '#' ? 255 : 0);
      return astar;
    }//Map

    //the number of cells a search asks the Cell event for
    private static int Visits(AStar astar, Point Origin, Point Dest, out double Cost)
    {
      int visits = 0;
      // The handler only counts calls and never sets e.Result.
      astar.Cell += delegate(object sender, CellEventArgs e) { visits++; };
      Point[] steps = null;
      astar.FindPath(Origin, Dest, ref steps, out Cost);
      return visits;
    }//Visits

    [Fact]
    public void FindsPathRoundAWall()
    {
      AStar astar = Map(
        ".#.",
        ".#.",
        "...");
      Point[] steps = null;
      double cost;

      // Traced cost: (0,0) to (0,1) is 1, the two diagonals around the wall end are √2 each, and
      // (2,1) to (2,0) is 1, giving 2 + 2√2 ≈ 4.83.
      Assert.Equal(4, astar.FindPath(new Point(0, 0), new Point(2, 0), ref steps, out cost));
      Assert.Equal(new[] {new Point(0, 1), new Point(1, 2), new Point(2, 1), new Point(2, 0)}, steps);
      Assert.Equal(2 + 2 * Math.Sqrt(2), cost, 6);
    }//FindsPathRoundAWall

    [Fact]
    public void EnclosedGoalHasNoPath()
    {
      AStar astar = Map(
        "...",
        ".##",
        ".#.");
      Point[] steps = null;
      double cost;

      // (1,1), (2,1) and (1,2) seal off the goal, so the result is -1 and the cost is 0.
      Assert.Equal(-1, astar.FindPath(new Point(0, 0), new Point(2, 2), ref steps, out cost));
      Assert.Equal(0, cost);
    }//EnclosedGoalHasNoPath

    [Fact]
    public void TerrainComesFromCellEvent()
    {
      AStar astar = new AStar();
      astar.Width = 3;
      astar.Height = 3;
      // Walls come only from this handler (x = 1 with y 0 or 1), giving the same layout as
      // FindsPathRoundAWall without a CellCost array; steps is preallocated to exactly four
      // entries.
      astar.Cell += delegate(object sender, CellEventArgs e) { e.Result = (byte) (e.Pos.X == 1 && e.Pos.Y < 2 ? 255 : 0); };
      Point[] steps = new Point[4];
      double cost;

      Assert.Equal(4, astar.FindPath(new Point(0, 0), new Point(2, 0), ref steps, out cost));
      Assert.Equal(new[] {new Point(0, 1), new Point(1, 2), new Point(2, 1), new Point(2, 0)}, steps);
    }//TerrainComesFromCellEvent

    [Fact]
    public void GoalEstimateComesFromEvent()
    {
      double cost;
      int builtIn = Visits(Map(Open), new Point(0, 0), new Point(19, 10), out cost);

      AStar astar = Map(Open);
      // A zero estimate gives the search no pull toward the goal, so it must ask about more cells
      // than with the built-in estimate.
      astar.EstimateGoalCost += delegate(object sender, EstimateGoalCostEventArgs e) { e.Result = 0; };

      Assert.True(Visits(astar, new Point(0, 0), new Point(19, 10), out cost) > builtIn);
    }//GoalEstimateComesFromEvent

    [Fact]
    public void GreaterHeuristicWeightVisitsFewerCells()
    {
      double shortest, weighted;
      int exact = Visits(Map(Open), new Point(0, 0), new Point(19, 10), out shortest);

      AStar astar = Map(Open);
      astar.HeuristicWeight = 5;

      // A weight of 5 biases the search toward the goal, so it visits fewer cells than the
      // unweighted run.
      Assert.True(Visits(astar, new Point(0, 0), new Point(19, 10), out weighted) < exact);
      // Reaching (19,10) from (0,0) takes 10 diagonal and 9 straight steps: 9 + 10√2 ≈ 23.14.
      Assert.Equal(9 + 10 * Math.Sqrt(2), shortest, 6);
    }//GreaterHeuristicWeightVisitsFewerCells

    [Fact]
    public void MaxStepsReturnsPartialPath()
    {
      AStar astar = Map(new string('.', 10));
      astar.MaxSteps = 3;
      Point[] steps = null;
      double cost;

      // The goal is 9 steps away, but the search stops after 3 and returns that partial path, with
      // cost 3.
      Assert.Equal(3, astar.FindPath(new Point(0, 0), new Point(9, 0), ref steps, out cost));
      Assert.Equal(new[] {new Point(1, 0), new Point(2, 0), new Point(3, 0)}, steps);
      Assert.Equal(3, cost);
    }//MaxStepsReturnsPartialPath

    [Fact]
    public void StraightDirectionsMakeNoDiagonalStep()
    {
      AStar astar = Map("...", "...", "...");
      astar.Directions = new Point[] {new Point(1, 0), new Point(0, 1), new Point(-1, 0), new Point(0, -1)};
      Point[] steps = null;
      double cost;

      // With only four straight directions, (2,2) is 4 steps away, and the loop checks that each
      // step moves exactly one cell.
      Assert.Equal(4, astar.FindPath(new Point(0, 0), new Point(2, 2), ref steps, out cost));
      Point from = new Point(0, 0);
      foreach(Point step in steps)
      {
        Assert.Equal(1, Math.Abs(step.X - from.X) + Math.Abs(step.Y - from.Y));
        from = step;
      }
      Assert.Equal(4, cost);
    }//StraightDirectionsMakeNoDiagonalStep

    [Fact]
    public void SmallCellArrayThrows()
    {
      AStar astar = Map("...", "...");
      // Height now exceeds the 3x2 cost array, so FindPath throws before searching.
      astar.Height = 3;
      Point[] steps = null;
      double cost;

      Exception e = Assert.Throws<Exception>(() => astar.FindPath(new Point(0, 0), new Point(1, 1), ref steps, out cost));
      Assert.Equal("cell array not properly defined", e.Message);
    }//SmallCellArrayThrows

    [Fact]
    public void RepeatedSearchesFollowSizeChanges()
    {
      AStar astar = Map(".#.", ".#.", "...");
      Point[] steps = null;
      double cost;
      Assert.Equal(4, astar.FindPath(new Point(0, 0), new Point(2, 0), ref steps, out cost));

      astar.Width = 5;
      astar.Height = 1;
      astar.CellCost = new byte[5, 1];
      // steps is reset so the second search does not reuse the first path's array.
      steps = null;
      Assert.Equal(4, astar.FindPath(new Point(0, 0), new Point(4, 0), ref steps, out cost));
      Assert.Equal(new Point(4, 0), steps[3]);
    }//RepeatedSearchesFollowSizeChanges

    [Fact]
    public void SearchAfterCycleWrapFindsPath()
    {
      AStar astar = Map("......");
      Point[] steps = null;
      double cost;
      // 65535 short searches run first on the same instance; the search after them must still find
      // the 5-step path.
      for(int i = 0; i < 65535; i++)
        astar.FindPath(new Point(0, 0), new Point(1, 0), ref steps, out cost);

      steps = null;
      Assert.Equal(5, astar.FindPath(new Point(0, 0), new Point(5, 0), ref steps, out cost));
    }//SearchAfterCycleWrapFindsPath

    [Fact]
    public void ToolboxBitmapIsEmbedded()
    {
      // Reads the ToolboxBitmapAttribute through TypeDescriptor, and GetImage must load a 16x16
      // image for the type.
      ToolboxBitmapAttribute attribute = (ToolboxBitmapAttribute) TypeDescriptor.GetAttributes(typeof(AStar))[typeof(ToolboxBitmapAttribute)];

      Assert.Equal(new Size(16, 16), attribute.GetImage(typeof(AStar)).Size);
    }//ToolboxBitmapIsEmbedded
  }//AStarTests
}//BralaNia.PathFind.Tests
