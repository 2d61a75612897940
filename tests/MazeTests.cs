/*
 * Builds a 51 by 51 maze and checks it three ways: the outer ring is all wall, a flood fill from
 * cell (1,1) reaches every open cell, and every cell with two odd coordinates is open.
 */
using System.Collections.Generic;
using Xunit;

public class MazeTests
{
    [Fact]
    public void GeneratedMazeIsClosedAndConnected()
    {
        bool[,] maze = new MazeGenerator().GenerateMaze(51, 51);
        int open = 0;
        for (int x = 0; x < 51; x++)
            for (int y = 0; y < 51; y++)
            {
                if (x == 0 || y == 0 || x == 50 || y == 50) Assert.False(maze[x, y]);
                if (maze[x, y]) open++;
            }
        // This is a depth-first flood fill over four neighbours. The closed border checked above
        // keeps x+dx and y+dy inside the array, so no bounds check is needed.
        var seen = new HashSet<(int, int)> { (1, 1) };
        var todo = new Stack<(int x, int y)>(seen);
        while (todo.Count > 0)
        {
            var (x, y) = todo.Pop();
            foreach (var (dx, dy) in new[] { (1, 0), (-1, 0), (0, 1), (0, -1) })
                if (maze[x + dx, y + dy] && seen.Add((x + dx, y + dy))) todo.Push((x + dx, y + dy));
        }
        Assert.Equal(open, seen.Count);
        // A perfect maze through the odd cells opens all 25 x 25 of them.
        for (int x = 1; x < 51; x += 2)
            for (int y = 1; y < 51; y += 2)
                Assert.True(maze[x, y]);
    }
}
