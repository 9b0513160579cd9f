using System;
using System.Drawing;
using System.ComponentModel;
using System.Collections;

namespace BralaNia.PathFind
{
  /// <summary>
  /// Args for the EstimateGoalCost event
  /// </summary>
  public class EstimateGoalCostEventArgs : EventArgs
  {
    public readonly Point From;
    public readonly Point To;
    public int Result;

    public EstimateGoalCostEventArgs(Point From, Point To)
    {
      this.From = From;
      this.To = To;
    }//constructor
  }//EstimateGoalCostEventArgs

  /// <summary>
  /// Args for the Cell event
  /// </summary>
  public class CellEventArgs : EventArgs
  {
    public readonly Point Pos;
    public byte Result;

    public CellEventArgs(Point Pos)
    {
      this.Pos = Pos;
    }//constructor
  }//CellEventArgs

  public delegate void CellEventHandler(object sender, CellEventArgs e);
  public delegate void EstimateGoalCostEventHandler(object sender, EstimateGoalCostEventArgs e);
}

namespace BralaNia.PathFind
{
  /// <summary>
  /// A* path finding over a rectangular grid
  /// </summary>
  [ToolboxBitmap(typeof(AStar), "AStar.ico")]
  public class AStar : Component
  {
    //EVENTS
    [Description("Event fired when needs to estimate the goal cost")]
    public event EstimateGoalCostEventHandler EstimateGoalCost;
    [Description("Event fired when cell is first visited in order to get the terrain cost")]
    public event CellEventHandler Cell;

    /// <summary>
    /// Terrain 0 to 254 can be crossed. 255 blocks the cell.
    /// </summary>
    private const byte UNTRESPASSABLE_TERRAIN = 255;

    //list of the adjacent cells, to define your movements
    public Point[] Directions = new Point[] {new Point(1, 0), new Point(0, 1), new Point(-1, 0), new
          Point(0, -1), new Point(-1, -1), new Point(-1, 1), new Point(1, -1), new Point(1, 1)};

    //create terrains types
    public byte[,] CellCost;

    //the nodes used in the search
    private NodeData[,] FNodes;

    //the current cycle the search is in
    private ushort FCurrentCycle;

    //sorted list of open tiles
    private OpenList FOpenQueue;

    /// <summary>
    /// A* works faster with a greater heuristic cost,
    /// but the shortest path is not found.
    /// if HeuristicWeight=1 the shortest path is found
    /// </summary>
    private float FHeuristicWeight = 1;

    /// <summary>
    /// This is the height of the map
    /// </summary>
    private int FHeight = 1;

    /// <summary>
    /// Maximum steps allowed to get to goal
    /// </summary>
    private int FMaxSteps;

    /// <summary>
    /// this is the width of the map
    /// </summary>
    private int FWidth = 1;

    public AStar()
    {
      FOpenQueue = new OpenList(this);
    }//constructor

    /// <summary>
    /// this is a simple structure that contains terrain information about the grid
    /// </summary>
    private struct NodeData
    {
      public byte TerrainCost;
      public ushort Cycle;
      public bool Opened;
      public double HeuristicCost, PathCost, TotalCost;
      public int TotalSteps;
      //past node
      public Point ConnectFrom;
    }//NodeData

    /// <summary>
    /// Access the value to estimate cost to goal. A* works faster with a greater heuristic cost,
    /// but the shortest path is only guaranteed if HeuristicWeight = 1
    /// </summary>
    [Description("Value used to estimate cost to goal, it's multiplied with manhattan distance")]
    public float HeuristicWeight
    {
      get
      {
        return FHeuristicWeight;
      }
      set
      {
        // Values below 1 are raised to 1, so the estimate is never scaled down.
        if(value < 1)
        {
          FHeuristicWeight = 1;
        }
        else
        {
          FHeuristicWeight = value;
        }
      }//may not be less than 1
    }//HeuristicWeight

    /// <summary>
    /// This is the height of the map
    /// </summary>
    [Description("Height of map")]
    public int Height
    {
      get
      {
        return FHeight;
      }
      set
      {
        if(value < 1)
        {
          FHeight = 1;
        }
        else
        {
          FHeight = value;
        }
      }//may not be less than 1
    }//Height

    /// <summary>
    /// Access the maximum steps allowed to get to goal
    /// </summary>
    [Description("Maximum steps allowed to get to goal")]
    public int MaxSteps
    {
      get
      {
        return FMaxSteps;
      }
      set
      {
        if(value < 0)
        {
          FMaxSteps = 0;
        }
        else
        {
          FMaxSteps = value;
        }
      }//may not be less than 0
    }//MaxSteps

    /// <summary>
    /// This is the width of the map
    /// </summary>
    [Description("Width of map")]
    public int Width
    {
      get
      {
        return FWidth;
      }
      set
      {
        if(value < 1)
        {
          FWidth = 1;
        }
        else
        {
          FWidth = value;
        }
      }//may not be less than 1
    }//Width

    /// <summary>
    /// this is an object that implements the IComparer interface
    /// and compares based on the totalCost of the nodes addressed
    /// to, this allows it to be sorted a priority queue
    /// </summary>
    private class OpenList : IComparer
    {
      private AStar FOwner;
      private ArrayList FQueue = new ArrayList();

      public OpenList(AStar AOwner)
      {
        FOwner = AOwner;
      }//constructor

      public void Add(Point Pos)
      {
        // Positions in the queue never compare equal unless they are the same point, so for a
        // point not yet queued BinarySearch returns a negative value and -i - 1 is the insertion
        // index that keeps the list sorted. A point must not be added twice: a non-negative result
        // would make the index negative and Insert would throw.
        int i = FQueue.BinarySearch(Pos, this);
        FQueue.Insert(-i - 1, Pos);
      }//Add

      public void Clear()
      {
        FQueue.Clear();
      }//Clear

      public bool Empty
      {
        get
        {
          return FQueue.Count == 0;
        }
      }//Empty

      public Point RemoveFirst()
      {
        Point result = (Point) FQueue[0];
        FQueue.RemoveAt(0);

        return result;
      }//RemoveFirst

      public void Remove(Point Pos)
      {
        // Finds the entry by its current TotalCost, so the node's cost must not be changed until
        // after it has been removed.
        FQueue.RemoveAt(FQueue.BinarySearch(Pos, this));
      }//Remove

      public int Compare(object x, object y)
      {
        double val = FOwner.FNodes[((Point) x).X, ((Point) x).Y].TotalCost -
          FOwner.FNodes[((Point) y).X, ((Point) y).Y].TotalCost;
        // The X then Y tie-break gives a total order. Remove depends on this to find exactly the
        // requested point among entries of equal cost.
        if(val == 0)
        { //this is done because we don't want the binary search to return any random location
          //this because tiles can have the same total cost and we want the search to be fair
          //as to which node it considers next
          val = ((Point) x).X - ((Point) y).X;
          if(val == 0)
          {
            val = ((Point) x).Y - ((Point) y).Y;
          }
        }

        if(val > 0)
        {
          return 1;
        }
        else if(val < 0)
        {
          return -1;
        }
        else
        {
          return 0;
        }
      }//Compare
    }//OpenList

    //search Origin to Dest, both are zero based
    public int FindPath(Point Origin, Point Dest, ref Point[] Steps, out double Cost)
    {
      // The CellCost array is only read when no Cell handler is attached, so only then must it
      // exist and cover Width by Height. Origin and Dest are not bounds-checked and must lie
      // inside the map.
      if(Cell == null) //is there no one attached, Cell event
        if(CellCost.GetLength(0) < FWidth || CellCost.GetLength(1) < FHeight) //is it declared correctly
          throw new Exception("cell array not properly defined");

      int finalSteps = FMaxSteps;

      //max steps
      if(FMaxSteps <= 0)
      {
        // MaxSteps of 0 means no limit.
        finalSteps = Int32.MaxValue;
      }

      // clear the sorted open queue
      FOpenQueue.Clear();

      // if the maps size has changed make a new list a resize it
      if(FNodes == null || FNodes.GetLength(0) != FWidth || FNodes.GetLength(1) != FHeight)
      {
        // Nodes are reused between searches of the same size. Stale data is ignored through the
        // cycle stamps.
        FNodes = new NodeData[FWidth, FHeight];
      }

      //next cycle
      FCurrentCycle++;

      //if the Cycle overflowed, reset all the nodes
      if(FCurrentCycle == 0)
      {
        // After a wrap, nodes stamped in a much earlier search could carry the new cycle value and
        // be taken as already fetched. Zeroing every stamp and then moving to 1 means no old stamp
        // can match.
        for(int x = 0; x < FWidth; x++)
          for(int y = 0; y < FHeight; y++)
            FNodes[x, y].Cycle = 0;
        FCurrentCycle++;
      }

      //get first node
      NeedCell(Origin, Dest);

      //setup starting conditions
      FNodes[Origin.X, Origin.Y].PathCost = 0;
      FNodes[Origin.X, Origin.Y].TotalCost = FNodes[Origin.X, Origin.Y].HeuristicCost;
      FNodes[Origin.X, Origin.Y].TotalSteps = 0;
      FNodes[Origin.X, Origin.Y].Opened = true;
      FNodes[Origin.X, Origin.Y].ConnectFrom = new Point(-1, -1);

      // push on priority queue
      FOpenQueue.Add(Origin);

      // while there are items in the queue keep searching
      while(!FOpenQueue.Empty)
      {
        // pop the item off the top of the priority queue
        Point Pos = FOpenQueue.RemoveFirst();
        double pc = FNodes[Pos.X, Pos.Y].PathCost;
        int ps = FNodes[Pos.X, Pos.Y].TotalSteps;

        //if we've reached the goal node or the maximum steps, finish
        if(Pos == Dest || ps == finalSteps)
        {
          // A caller's array is reused when it is long enough. Entries past the returned count are
          // left as they were.
          if(Steps == null || Steps.Length < ps)
          { //if you didn't give any place (or enough) to save it, I'll do it for you
            Steps = new Point[ps];
          }

          //traverse BACK through the nodes using the connectFrom pointer to
          // get the path + steps
          for(int i = ps - 1; i >= 0; i--)
          {
            Steps[i] = Pos;
            Pos = FNodes[Pos.X, Pos.Y].ConnectFrom;
          }//for i

          Cost = pc;
          // Returns 0 when Origin equals Dest.
          return ps;  // return success
        }//if

        // remove from the open list, so it doesn't get used more than once
        FNodes[Pos.X, Pos.Y].Opened = false;

        // loop through the 4/8 connecting points, setup, and push on
        //priority queue
        foreach(Point Direction in Directions)
        {
          //read future node
          Point Future = new Point(Pos.X + Direction.X, Pos.Y + Direction.Y);

          if(Future.X < 0 || Future.X >= FWidth || Future.Y < 0 ||
            Future.Y >= FHeight)
            continue;

          NeedCell(Future, Dest);

          // if the terrain cost at this node is not inpassable...check it out
          if(FNodes[Future.X, Future.Y].TerrainCost < UNTRESPASSABLE_TERRAIN)
          {
            //distance from A to B is the square root of the sum of the squares of the distances
            double distAdding = Math.Sqrt(Math.Pow(Direction.X, 2) + Math.Pow(Direction.Y, 2));

            //cost to get there is the cost to get to previous point plus the terrain cost
            //times the distance
            double newPC = pc + ((FNodes[Future.X, Future.Y].TerrainCost + 1) * distAdding);


            //if we are now on a shorter path than a path we may have already
            //calcualted for this node, we want to re-set all the parameters for the node
            if(newPC < FNodes[Future.X, Future.Y].PathCost)
            {
              // if the node has been added to the open list already, take it off...
              // because we're going to re-add it with the new parameters
              if(FNodes[Future.X, Future.Y].Opened)
              {
                // This must happen before TotalCost is rewritten below, or the binary search would
                // look for the point in the wrong place.
                FOpenQueue.Remove(Future);
              }

              // set the new parameters
              FNodes[Future.X, Future.Y].PathCost = newPC;
              FNodes[Future.X, Future.Y].TotalCost = newPC + FNodes[Future.X, Future.Y].HeuristicCost;
              FNodes[Future.X, Future.Y].TotalSteps = ps + 1;
              FNodes[Future.X, Future.Y].Opened = true;
              //save where we came from (this is used to trace back the best path)
              FNodes[Future.X, Future.Y].ConnectFrom = Pos;

              // push on priority queue
              FOpenQueue.Add(Future);
            }//if newPC < PathCost
          }//if FTerrainCost
        }//foreach Direction
      }//while FOpenQueue

      // no path found so return -1
      Cost = 0;
      return -1;
    }//FindPath

    private void NeedCell(Point Pos, Point Dest)
    {
      //is this the first time we've used this tile
      if(FNodes[Pos.X, Pos.Y].Cycle != FCurrentCycle)
      {
        CellEventArgs ea = new CellEventArgs(Pos);
        OnCell(ea);
        FNodes[Pos.X, Pos.Y].TerrainCost = ea.Result;

        EstimateGoalCostEventArgs eargs = new EstimateGoalCostEventArgs(Pos, Dest);
        OnEstimateGoalCost(eargs);
        FNodes[Pos.X, Pos.Y].HeuristicCost = eargs.Result * FHeuristicWeight;

        //set the current Cycle so nodes don't get re-processed next time
        FNodes[Pos.X, Pos.Y].Cycle = FCurrentCycle;
        // Starts as a very large value, so the first real path cost found for this node in the
        // current search is always smaller and is accepted.
        FNodes[Pos.X, Pos.Y].PathCost = Int32.MaxValue;
        FNodes[Pos.X, Pos.Y].Opened = false;
      }//if this node hasn't been used yet
    }//NeedCell

    protected virtual void OnCell(CellEventArgs e)
    {
      if(Cell != null)
      {
        Cell(this, e); //event based
      }
      else //array based
      {
        e.Result = this.CellCost[e.Pos.X, e.Pos.Y];
      }//else
    }//OnCell

    protected virtual void OnEstimateGoalCost(EstimateGoalCostEventArgs e)
    {
      if(EstimateGoalCost != null)
      {
        EstimateGoalCost(this, e);
      }
      else
      { //distance, calculate as Pythagoras
        // For example, from (0,0) to (3,4) the estimate is 5. It is truncated to an int and then
        // multiplied by HeuristicWeight in NeedCell.
        e.Result = (int) Math.Sqrt(Math.Pow(e.From.X - e.To.X, 2) + Math.Pow(e.From.Y - e.To.Y, 2));
      }//else
    }//OnEstimateGoalCost
  }//AStar
}//BralaNia.PathFind
