/*
 * Builds a grid maze in Awake and turns it into scene objects. Create starts from a MazeGenerator
 * grid where true marks an open cell and opens extra cells at random from two more generated
 * grids. It carves rooms and a centre area with emitters, opens four exits with finish objects,
 * spawns walls, seal blocks and Tall entities, then rebakes the NavMesh. MazeToVector3 and
 * Vector3ToMaze convert between grid indices and positions centred on this object, and
 * GetDestination uses them to pick nearby open cells. FixedUpdate times an ambient sound, whose
 * playback follows the StatsMain pause and resume events.
 */
using Unity.AI.Navigation;
using UnityEngine;

public class Maze : MonoBehaviour
{
   /// <summary>
   /// Set to the last Maze whose Awake ran; other scripts reach the grid and the conversions
   /// through it.
   /// </summary>
   public static Maze instance;

   #region -==- Map settings -==-
   /// <summary>
   /// Indexed [x, y]: true is an open cell and false becomes a wall. Create replaces the whole
   /// array.
   /// </summary>
   public bool[,] maze = new bool[0, 0];
   public Vector2 size = new Vector2(51, 51);

   [SerializeField] private float mazeBlend = 10; // 10% in boards
   /// <summary>
   /// Cells within this many of the edge are skipped by the first blending pass, and the second
   /// pass skips one more.
   /// </summary>
   [SerializeField] private int borderComplexityWidth = 2;
   [SerializeField] private int rooms = 5;
   [SerializeField] private int talls = 5;
   public float cellSize = 2;
   #endregion


   #region -==- Prf -==-
   [SerializeField] private GameObject wall_prf;
   [SerializeField] private GameObject wall1_prf;
   [SerializeField] private GameObject seal_prf;
   [SerializeField] private GameObject finish_prf;
   [SerializeField] private GameObject emmiter_prf;
   #endregion

   [SerializeField] public NavMeshSurface navMeshSurface;

   /// <summary>
   /// Seconds until the next ambient sound, counted down in FixedUpdate; reaching exactly 0
   /// triggers playback.
   /// </summary>
   public float randomSoundCD;
   public float _randomSoundCD;
   private AudioSource random;

   #region -==- Time -==-
   /// <summary>
   /// Plays the "random" clip on a source parented to the maze, either 30 below or 50 above it,
   /// with linear rolloff out to 1000 units. With cellSize 2 and 51 columns, x and z each fall in
   /// [-102, 101], and both axes use GetLength(1).
   /// </summary>
   void PlayRandomSound()
   {
      Debug.Log("PlayRandomSound");
      // Stored so Pause and Resume can act on it; each new call replaces the reference.
      random = SoundManager.PlaySound(global.GetSound("random"), Vector3.zero, 1f, 0.8f, transform);
      random.volume = Random.Range(0.5f, 1f);
      random.rolloffMode = AudioRolloffMode.Linear;
      random.maxDistance = 1000;
      float y;
      if (global.Chance(50)) y = -30;
      else y = 50;
      random.transform.localPosition = new Vector3(global.R(-(int)cellSize * maze.GetLength(1), +(int)cellSize * maze.GetLength(1)), y, global.R(-(int)cellSize * maze.GetLength(1), +(int)cellSize * maze.GetLength(1)));
   }
   #endregion -==- Time -==-

   void OnEnable()
   {
      StatsMain.de_Pause += Pause;
      StatsMain.de_Resume += Resume;
   }

   void OnDisable()
   {
      StatsMain.de_Pause -= Pause;
      StatsMain.de_Resume -= Resume;
   }

   /// <summary>
   /// Building in Awake means the grid and instance exist before other scripts' Start runs; the
   /// first sound comes after 0 to 19 seconds.
   /// </summary>
   void Awake()
   {
      instance = this;
      Create();
      randomSoundCD = global.R(0, 20);
   }

   void Update()
   {
      // Non-release builds can rebake the NavMesh by pressing H.
      if (!Stats.release && Input.GetKeyDown(KeyCode.H))
      {
         navMeshSurface.BuildNavMesh();
      }
   }

   void FixedUpdate()
   {
      // Exact comparison works because the clamp below lands on 0 instead of passing it: 0.01 left
      // with a 0.02 step becomes 0, and the next tick plays the sound and draws 20 to 39 seconds.
      if (randomSoundCD == 0)
      {
         PlayRandomSound();
         randomSoundCD = global.R(20, 40);
      }
      else
      {
         randomSoundCD = System.Math.Clamp(randomSoundCD - Time.fixedDeltaTime, 0, randomSoundCD);
      }
   }

   public void Create()
   {
      {
         // Base layout. The next two passes only ever set cells to true, so they add openings and
         // never close any.
         maze = new MazeGenerator().GenerateMaze((int)size.x, (int)size.y);
         #region Complexity borders
         // Each cell that is open in a second, independent maze is opened here with mazeBlend
         // percent chance, leaving a band of borderComplexityWidth cells untouched at every edge.
         bool[,] localMaze = new MazeGenerator().GenerateMaze((int)size.x, (int)size.y);
         for (int x = borderComplexityWidth; x < maze.GetLength(0) - borderComplexityWidth; x++)
         {
            for (int y = borderComplexityWidth; y < maze.GetLength(1) - borderComplexityWidth; y++)
            {
               if (localMaze[x, y]) copy(x, y);
            }
         }
         #endregion
         localMaze = new MazeGenerator().GenerateMaze((int)size.x, (int)size.y);

         #region Another complexity
         // Third maze, limited to cells with an even coordinate. The diagonals x = y and x + y =
         // size.x - 1 split the grid into four triangles, and the first matching branch wins. The
         // x < y triangle below the anti-diagonal and the y < x triangle on or past it accept only
         // odd-x, even-y cells; the other two accept only even-x, odd-y cells, each again with
         // mazeBlend percent chance.
         for (int x = 1 + borderComplexityWidth; x < maze.GetLength(0) - 1 - borderComplexityWidth; x++)
         {
            for (int y = 1 + borderComplexityWidth; y < maze.GetLength(1) - 1 - borderComplexityWidth; y++)
            {
               if (localMaze[x, y])
               {
                  if (x % 2 == 0 || y % 2 == 0)
                  {
                     var diagonal = x + y;
                     if (x < y && diagonal <= size.x - 1)
                     {
                        if (x % 2 == 1) copy(x, y);
                     }
                     else if (x <= y && size.x - 1 < diagonal)
                     {
                        if (y % 2 == 1) copy(x, y);
                     }
                     else if (y < x && size.x - 1 <= diagonal)
                     {
                        if (x % 2 == 1) copy(x, y);
                     }
                     else if (y <= x && diagonal <= size.x - 1)
                     {
                        if (y % 2 == 1) copy(x, y);
                     }
                  }
               }
            }
         }
         #endregion

         // Room count from 2 to rooms - 1 (2 to 4 with the default 5). Random.Next throws if rooms
         // is below 2.
         int localrooms = global.R(2, rooms);
         Vector2 posLocal;
         #region Rooms
         GameObject obj;
         for (int i = 0; i < localrooms; i++)
         {
            // Halving and doubling rounds down to an even index. With 51 columns the centre falls
            // on 2 to 44, so the 3x3 block written next stays inside indices 1 to 45.
            posLocal = new Vector2(global.R(2, maze.GetLength(0) - 5) / 2 * 2, global.R(2, maze.GetLength(1) - 5) / 2 * 2);
            for (int x = -1; x <= 1; x++)
            {
               for (int y = -1; y <= 1; y++)
               {
                  maze[(int)posLocal.x + x, (int)posLocal.y + y] = true;
               }
            }
            // One emitter per room, placed on the room's centre cell, converted to local
            // coordinates the same way as in MazeToVector3.
            obj = Instantiate(emmiter_prf, transform);
            obj.transform.localPosition = new Vector3(cellSize * ((int)posLocal.x - maze.GetLength(0) / 2), 0.1f, cellSize * ((int)posLocal.y - maze.GetLength(1) / 2));
         }
         #endregion

         //Middle
         posLocal = new Vector2(maze.GetLength(0) / 2, maze.GetLength(1) / 2);
         // Opens a 5x5 block around the centre index (25, 25 for a 51x51 grid). The emitter placed
         // at the local origin sits on that centre cell, because its offset from the middle index
         // is zero.
         for (int x = -2; x <= 2; x++)
         {
            for (int y = -2; y <= 2; y++)
            {
               maze[(int)posLocal.x + x, (int)posLocal.y + y] = true;
            }
         }
         obj = Instantiate(emmiter_prf, transform);
         obj.transform.localPosition = new Vector3(0, 0.1f, 0);

         //Spawn the finish
         SpawnFinish(0, global.R(maze.GetLength(1) / 2) * 2 + 1);
         // This and the neighbouring calls each open one border cell at an odd index on a
         // different side, giving four exits. With 51 cells, R(25) * 2 + 1 yields 1 to 49.
         SpawnFinish(global.R(maze.GetLength(0) / 2) * 2 + 1, 0);
         SpawnFinish(global.R(maze.GetLength(0) / 2) * 2 + 1, maze.GetLength(1) - 1);
         SpawnFinish(maze.GetLength(0) - 1, global.R(maze.GetLength(1) / 2) * 2 + 1);
         #region Spawn walls
         for (int x = 0; x < maze.GetLength(0); x++)
         {
            for (int y = 0; y < maze.GetLength(1); y++)
            {
               // posLocal is captured by SpawnWall and SpawnSeal, so it must hold the current
               // cell's local position before either is called.
               posLocal = new Vector2(cellSize * (x - maze.GetLength(0) / 2), cellSize * (y - maze.GetLength(1) / 2));
               if (maze[x, y])
               {
                  // Open cells get a seal only in release builds. Closed border cells always use
                  // wall_prf, and closed interior cells switch to wall1_prf 10 percent of the
                  // time.
                  if (Stats.release) SpawnSeal();
               }
               else if (x == 0 || x == maze.GetLength(0) - 1 || y == 0 || y == maze.GetLength(1) - 1)
               {
                  SpawnWall(0);
               }
               else
               {
                  SpawnWall(global.Chance(10) ? 1 : 0);
               }
            }
         }
         #endregion

         //Spawn tall
         for (int i = 0; i < talls; i++)
         {
            // Odd indices from 3 to 49 for a 51-cell grid. A candidate with both coordinates in 21
            // to 29 is skipped, so talls is an upper bound on the number spawned; they are placed
            // in world space with no parent.
            int px = 1 + global.R(1, (maze.GetLength(0) - 1) / 2) * 2;
            int py = 1 + global.R(1, (maze.GetLength(1) - 1) / 2) * 2;
            if (!(maze.GetLength(0) / 2 - 5 < px && px < maze.GetLength(0) / 2 + 5 &&
               maze.GetLength(1) / 2 - 5 < py && py < maze.GetLength(1) / 2 + 5)
               )
            {
               Instantiate(global.GetPrefab("Entity/Tall"), MazeToVector3(px, py), Quaternion.identity);
            }
         }

         #region UtilFunction
         // Opens the cell with mazeBlend percent chance and never closes one.
         void copy(int x1, int y1)
         {
            if (global.Chance(mazeBlend)) maze[x1, y1] = true;
         }

         // Opening the cell first keeps the wall pass from spawning a wall on the exit; the finish
         // is scaled to cellSize.
         void SpawnFinish(int x, int y)
         {
            maze[x, y] = true;

            GameObject obj = Instantiate(finish_prf, transform);
            obj.transform.localPosition = new Vector3(cellSize * (x - maze.GetLength(0) / 2), 0, cellSize * (y - maze.GetLength(1) / 2));
            obj.transform.localScale = cellSize * Vector3.one;
         }

         // Id 0 picks wall_prf and any other value picks wall1_prf, at the shared posLocal.
         void SpawnWall(int wallId)
         {
            GameObject obj;
            if (wallId == 0)
            {
               obj = Instantiate(wall_prf, transform);
            }
            else
            {
               obj = Instantiate(wall1_prf, transform);
            }
            obj.transform.localPosition = new Vector3(posLocal.x, 0, posLocal.y);
            obj.transform.localScale = cellSize * Vector3.one;
         }

         void SpawnSeal()
         {
            GameObject obj;
            // Height from 0 to 5. A draw of 0 spawns no seal, so roughly one open cell in six gets
            // none.
            float height = global.R(6);
            if (0 < height)
            {
               obj = Instantiate(seal_prf, transform);
               obj.transform.localPosition = new Vector3(posLocal.x, 8, posLocal.y);
               obj.transform.localScale = new Vector3(cellSize, height, cellSize);
            }
         }
         #endregion UtilFunction
      }
      // Baked after every wall is instantiated so the NavMesh matches the new layout.
      navMeshSurface?.BuildNavMesh();
   }

   /// <summary>
   /// Pause and Resume touch only the latest ambient source and do nothing before the first sound
   /// plays or after that source is destroyed.
   /// </summary>
   void Pause()
   {
      if (random) random.Pause();
   }

   void Resume()
   {
      if (random) random.UnPause();
   }

   /// <summary>
   /// Grid to world: with 51 columns and cellSize 2, index 25 maps to this object's x and index 26
   /// to 2 units beyond it.
   /// </summary>
   public Vector3 MazeToVector3(int x, int y)
   {
      return transform.position + new Vector3(cellSize * (x - maze.GetLength(0) / 2), 0, cellSize * (y - maze.GetLength(1) / 2));
   }

   public (int, int) Vector3ToMaze(Vector3 pos)
   {
      // Inverse of MazeToVector3: cells from the origin, plus the index of the centre cell.
      Vector3 cell = (pos - transform.position) / cellSize + new Vector3(maze.GetLength(0) / 2, 0, maze.GetLength(1) / 2);

      // Rounds to the nearest cell: an x offset of 2.9 with cellSize 2 gives 1.45 + 25 = 26.45, so
      // column 26. The result is not clamped to the grid.
      return (Mathf.RoundToInt(cell.x), Mathf.RoundToInt(cell.z));
   }

   /// <summary>
   /// Offsets each axis by 2 * R(-2, 3) + 1, one of -3, -1, 1, 3 or 5. It returns the world
   /// position only if that cell lies inside the outer ring and is open, and null otherwise, so
   /// callers must handle a null result.
   /// </summary>
   public Vector3? GetDestination(Vector3 pos)
   {
      (int x, int y) = Vector3ToMaze(pos);
      int dirX = x + 2 * global.R(-2, 3) + 1;
      int dirY = y + 2 * global.R(-2, 3) + 1;

      if (dirX < 1 || maze.GetLength(0) - 1 <= dirX || dirY < 1 || maze.GetLength(1) - 1 <= dirY) return null;

      if (maze[dirX, dirY]) return MazeToVector3(dirX, dirY);

      return null;
   }

}
