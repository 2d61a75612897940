using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Perfect maze carved through the odd cells from (1, 1); true marks an open cell and the outer
/// border stays closed.
/// </summary>
public class MazeGenerator
{
   public bool[,] GenerateMaze(int width, int height)
   {
      bool[,] maze = new bool[width, height];
      Stack<(int x, int y)> stack = new Stack<(int x, int y)>();
      maze[1, 1] = true;
      stack.Push((1, 1));
      (int x, int y)[] steps = { (2, 0), (-2, 0), (0, 2), (0, -2) };
      List<(int x, int y)> next = new List<(int x, int y)>();
      while (stack.Count > 0)
      {
         var cell = stack.Peek();
         next.Clear();
         foreach (var step in steps)
         {
            int x = cell.x + step.x, y = cell.y + step.y;
            if (0 < x && x < width - 1 && 0 < y && y < height - 1 && !maze[x, y]) next.Add((x, y));
         }
         if (next.Count == 0)
         {
            stack.Pop();
            continue;
         }
         var chosen = next[Random.Range(0, next.Count)];
         // Opens the wall cell between the two corridor cells.
         maze[(cell.x + chosen.x) / 2, (cell.y + chosen.y) / 2] = true;
         maze[chosen.x, chosen.y] = true;
         stack.Push(chosen);
      }
      return maze;
   }
}
