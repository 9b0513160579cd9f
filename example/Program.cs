using System;
using System.Collections.Generic;
using System.Drawing;
using BralaNia.PathFind;

namespace BralaNia.PathFind.Example
{
  /// <summary>
  /// Reads a map from standard input and prints the path AStar finds from S to G
  /// </summary>
  class Program
  {
    static void Main()
    {
      //one row a line: '.' open, '1'..'9' rough ground, '#' wall, 'S' start, 'G' goal
      List<char[]> rows = new List<char[]>();
      string line;
      // Blank lines are skipped so a trailing newline adds no empty row, and rows[0] is the first
      // real row. Input with no non-empty line makes rows[0] throw.
      while((line = Console.ReadLine()) != null)
      {
        if(line.Length > 0)
        {
          rows.Add(line.ToCharArray());
        }
      }

      AStar astar = new AStar();
      // Width comes from the first row. Shorter later rows leave their trailing cells at cost 0,
      // and longer ones index outside the array.
      astar.Width = rows[0].Length;
      astar.Height = rows.Count;
      astar.CellCost = new byte[astar.Width, astar.Height];
      // A map without S or G leaves that point at (0, 0).
      Point start = new Point(), goal = new Point();
      for(int y = 0; y < rows.Count; y++)
      {
        for(int x = 0; x < rows[y].Length; x++)
        {
          char c = rows[y][x];
          if(c == '#')
          {
            astar.CellCost[x, y] = 255;
          }
          else if(c >= '1' && c <= '9')
          {
            // '1'..'9' become costs 1..9, e.g. '7' - '0' = 7.
            astar.CellCost[x, y] = (byte) (c - '0');
          }
          else if(c == 'S')
          {
            start = new Point(x, y);
          }
          else if(c == 'G')
          {
            goal = new Point(x, y);
          }
        }//for x
      }//for y

      Point[] steps = null;
      double cost;
      int count = astar.FindPath(start, goal, ref steps, out cost);
      // A count of -1 means no path, so nothing is marked.
      for(int i = 0; i < count; i++)
      {
        // The goal keeps its 'G' so the end of the path stays visible.
        if(steps[i] != goal)
        {
          rows[steps[i].Y][steps[i].X] = '*';
        }
      }//for i

      foreach(char[] row in rows)
      {
        Console.WriteLine(new string(row));
      }
      if(count < 0)
      {
        Console.WriteLine("no path");
      }
      else
      {
        Console.WriteLine("steps: {0}, cost: {1:0.00}", count, cost);
      }
    }//Main
  }//Program
}//BralaNia.PathFind.Example
