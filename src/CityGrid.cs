/*
 * Builds a random three-dimensional city on a grid of cells and records which walls between
 * neighbouring cells can be passed. Cells sit in an [x, y, z] array, and walls sit in three
 * per-axis arrays that are each one slot longer along their own axis, so two neighbours share one
 * wall slot. Awake allocates everything with Initialize, seeds the generator, then runs Generate.
 * Generate first decides how tall each column's tower is, then rolls every wall of every cell. The
 * query methods accept either two adjacent cells or a cell plus a CellDirection.
 */
using UnityEngine;	//For all monobehaviors


/// <summary>
/// IMPOSSIBLE is what GetDirection reports for two cells that do not share a face.
/// </summary>
public enum Axis { X, Y, Z, IMPOSSIBLE }

/// <summary>
/// EXTERNAL means exactly one side exists, INTERNAL means both exist, and IMPOSSIBLE means neither
/// exists, which includes cells off the grid.
/// </summary>
public enum WallState { EXTERNAL, INTERNAL, IMPOSSIBLE }

public class Pillar {
    public int meshIndex;

    public Pillar () {

    }
}

public class CityGrid : MonoBehaviour
{
    /// <summary>
    /// Generate seeds this with 1337 when it is still null, so a given seed always replays the same
    /// sequence of rolls.
    /// </summary>
    private System.Random rng;

    /// <summary>
    /// Cells are indexed as [length, height, width]. The xWalls, yWalls and zWalls arrays are one
    /// larger on x, y and z respectively, and pillars are one larger on both x and z.
    /// </summary>
    private Cell[, ,] cells;
    private Wall[, ,] xWalls;
    private Wall[, ,] yWalls;
    private Wall[, ,] zWalls;
    private Pillar[, ,] pillars;


    /// <summary>
    /// Only Initialize reads these sizes to allocate the arrays, while CellInBounds reads them on
    /// every call, so changing them without calling Initialize again leaves the two out of step.
    /// </summary>
    public int CITY_LENGTH = 40;
    public int CITY_WIDTH = 40;
    public int CITY_HEIGHT = 20;

    /// <summary>
    /// Every roll is NextDouble() compared against a chance, and the outcome flips when the roll
    /// exceeds it. So with towerBuildChance 0.75, each layer has a 25% chance of ending the tower
    /// above it.
    /// </summary>
    public float towerBuildChance = 0.75f;
    public float internalWallChance = 0.35f;
    public float externalWallChance = 0.75f;
    public float floorChance = 0.9f;

    public int seed = 777;

    /// <summary>
    /// Initialize must run before Generate because Generate writes into the arrays. Seeding first
    /// keeps Generate from falling back to seed 1337.
    /// </summary>
    private void Awake()
    {
        Initialize();
        SeedRNG(seed);
        Generate();
    }

    public void SeedRNG (int seed) {
        rng = new System.Random(seed);
    }

    /// <summary>
    /// Cells border only when their Manhattan distance is exactly 1. For example, (0,0,0) and
    /// (1,1,0) give a distance of 2 and return false, and identical cells give 0.
    /// </summary>
    private bool TestCellsBorder(Vector3Int cell1, Vector3Int cell2) {
        int xDifference = System.Math.Abs(cell1.x - cell2.x);
        int yDifference = System.Math.Abs(cell1.y - cell2.y);
        int zDifference = System.Math.Abs(cell1.z - cell2.z);

        return (xDifference + yDifference + zDifference) == 1;
    }

    /// <summary>
    /// The sign is true when cell2 lies on the positive side of cell1. For example, going from
    /// (3,0,0) to (2,0,0) gives X with sign false.
    /// </summary>
    private CellDirection GetDirection(Vector3Int cell1, Vector3Int cell2) {
        if (!TestCellsBorder(cell1, cell2)) {
            return new CellDirection(Axis.IMPOSSIBLE, true);
        }

        if (cell1.x != cell2.x) {
            return new CellDirection(Axis.X, cell1.x < cell2.x);
        } else if (cell1.y != cell2.y) {
            return new CellDirection(Axis.Y, cell1.y < cell2.y);
        } else if (cell1.z != cell2.z) {
            return new CellDirection(Axis.Z, cell1.z < cell2.z);
        }

        // Impossible code because we check if the cells are contiguous at the start
        return new CellDirection(Axis.IMPOSSIBLE, false);
    }

    public bool CellInBounds(Vector3Int cell) {
        if (cell.x < 0 || cell.x >= CITY_LENGTH ||
            cell.y < 0 || cell.y >= CITY_HEIGHT ||
            cell.z < 0 || cell.z >= CITY_WIDTH)
        {
            return false;
        }
        return true;
    }

    public void SetLastT(Vector3Int cell, float t) {
        Cell currentCell = GetCell(cell);
        currentCell.lastT = t;
    }

    // This lets us get a cells timer value
    public float GetLastT(Vector3Int cell)
    {
        return GetCell(cell).lastT;
    }

    // This will return a cell. If the cell is not existent it will return a
    // cell that does not exist (there is no other possible out-of-bounds case)
    public Cell GetCell(Vector3Int cell) {
        if (!CellInBounds(cell)) {
            return new Cell(false);
        }
        return cells[cell.x, cell.y, cell.z];
    }

    /// <summary>
    /// Coordinates off the grid count as non-existent, so GetWallState treats the grid's edge like
    /// empty space.
    /// </summary>
    public bool CellExists(Vector3Int cell) {
        if (cell.x < 0 || cell.x >= CITY_LENGTH ||
            cell.y < 0 || cell.y >= CITY_HEIGHT ||
            cell.z < 0 || cell.z >= CITY_WIDTH)
        {
            return false;
        }

        return cells[cell.x, cell.y, cell.z].exists;
    }

    /// <summary>
    /// Adjacency is not checked here. For example, an existing cell next to an off-grid neighbour
    /// gives EXTERNAL.
    /// </summary>
    public WallState GetWallState(Vector3Int cell1, Vector3Int cell2) {
        bool cell1Exists = CellExists(cell1);
        bool cell2Exists = CellExists(cell2);

        if (cell1Exists != cell2Exists) {
            return WallState.EXTERNAL;
        } else if (cell1Exists) {
            return WallState.INTERNAL;
        }

        return WallState.IMPOSSIBLE;
    }

    public Wall GetWall(Vector3Int cell1, Vector3Int cell2) {
        CellDirection dir = GetDirection(cell1, cell2);

        return GetWall(cell1, dir);
    }

    /// <summary>
    /// A positive sign adds 1 on the axis. Cell (2,5,7) looking +X and cell (3,5,7) looking -X both
    /// read xWalls[3,5,7], which is the one wall they share. Only the cell is bounds-checked; the
    /// extra slot on each wall array absorbs the +1.
    /// </summary>
    public Wall GetWall(Vector3Int cell, CellDirection direction) {
        if (!CellInBounds(cell)) {
            return new Wall(true);
        }

        int dir = direction.sign ? 1 : 0;
        switch(direction.axis) {
            case Axis.X: {
                return xWalls[cell.x + dir, cell.y, cell.z];
            }
            case Axis.Y: {
                return yWalls[cell.x, cell.y + dir, cell.z];
            }
            case Axis.Z: {
                return zWalls[cell.x, cell.y, cell.z + dir];
            }
            case Axis.IMPOSSIBLE: {
                return new Wall(false);
            }
        }

        return new Wall(false);
    }

    public bool WallIsPassable(Vector3Int cell1, Vector3Int cell2) {
        CellDirection dir = GetDirection(cell1, cell2);

        return WallIsPassable(cell1, dir);
    }

    /// <summary>
    /// Off-grid cells report passable, while a non-adjacent pair (IMPOSSIBLE axis) reports blocked.
    /// </summary>
    public bool WallIsPassable(Vector3Int cell, CellDirection direction) {
        if (!CellInBounds(cell)) {
            return true;
        }

        int dir = direction.sign ? 1 : 0;
        switch(direction.axis) {
            case Axis.X: {
                return xWalls[cell.x + dir, cell.y, cell.z].passable;
            }
            case Axis.Y: {
                return yWalls[cell.x, cell.y + dir, cell.z].passable;
            }
            case Axis.Z: {
                return zWalls[cell.x, cell.y, cell.z + dir].passable;
            }
            case Axis.IMPOSSIBLE: {
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// There is no bounds check here, so callers must pass an in-grid cell. An IMPOSSIBLE axis
    /// matches no case and writes nothing.
    /// </summary>
    private void SetWallPassable(Vector3Int cell, CellDirection direction, bool value) {
        int dir = direction.sign ? 1 : 0;
        switch(direction.axis) {
            case Axis.X: {
                xWalls[cell.x + dir, cell.y, cell.z].passable = value;
                break;
            }
            case Axis.Y: {
                yWalls[cell.x, cell.y + dir, cell.z].passable = value;
                break;
            }
            case Axis.Z: {
                zWalls[cell.x, cell.y, cell.z + dir].passable = value;
                break;
            }
        }
    }

    /// <summary>
    /// Valid indexes are x up to CITY_LENGTH and z up to CITY_WIDTH inclusive, but y only below
    /// CITY_HEIGHT. Anything outside that throws IndexOutOfRangeException.
    /// </summary>
    public Pillar GetPillar(Vector3Int cell) {
        return pillars[cell.x, cell.y, cell.z];
    }

    /// <summary>
    /// Every slot is filled with a new object, so later reads and writes never meet null. All cells
    /// start as Cell(false) and all walls as Wall(false).
    /// </summary>
    public void Initialize() {
        int xSize = CITY_LENGTH;

        cells = new Cell[xSize, CITY_HEIGHT, CITY_WIDTH];

        xWalls = new Wall[xSize + 1, CITY_HEIGHT, CITY_WIDTH];
        yWalls = new Wall[xSize, CITY_HEIGHT + 1, CITY_WIDTH];
        zWalls = new Wall[xSize, CITY_HEIGHT, CITY_WIDTH + 1];

        pillars = new Pillar[xSize + 1, CITY_HEIGHT, CITY_WIDTH + 1];

        for (int x = 0; x < CITY_LENGTH; x++) {
            for (int y = 0; y < CITY_HEIGHT; y++) {
                for (int z = 0; z < CITY_WIDTH; z++) {
                    cells[x, y, z] = new Cell(false);
                }
            }
        }

        for (int x = 0; x < CITY_LENGTH + 1; x++) {
            for (int y = 0; y < CITY_HEIGHT; y++) {
                for (int z = 0; z < CITY_WIDTH; z++) {
                    xWalls[x, y, z] = new Wall(false);
                }
            }
        }

        for (int x = 0; x < CITY_LENGTH; x++) {
            for (int y = 0; y < CITY_HEIGHT + 1; y++) {
                for (int z = 0; z < CITY_WIDTH; z++) {
                    yWalls[x, y, z] = new Wall(false);
                }
            }
        }

        for (int x = 0; x < CITY_LENGTH; x++) {
            for (int y = 0; y < CITY_HEIGHT; y++) {
                for (int z = 0; z < CITY_WIDTH + 1; z++) {
                    zWalls[x, y, z] = new Wall(false);
                }
            }
        }

        for (int x = 0; x < CITY_LENGTH + 1; x++) {
            for (int y = 0; y < CITY_HEIGHT; y++) {
                for (int z = 0; z < CITY_WIDTH + 1; z++) {
                    pillars[x, y, z] = new Pillar();
                }
            }
        }
    }

    /// <summary>
    /// In the tallness pass, each cell takes the flag before its roll, so layer y=0 of every column
    /// always exists. Once the flag turns false it stays false, which makes each column solid from
    /// the ground up to one height.
    /// </summary>
    public void Generate() {

        if (rng == null) {
            SeedRNG(1337);
        }

        //tallness gen
        for (int x = 0; x < CITY_LENGTH; x++) {
            for (int z = 0; z < CITY_WIDTH; z++) {
                bool height = true;
                for (int y = 0; y < CITY_HEIGHT; y++) {
                    cells[x, y, z].exists = height;
                    if (rng.NextDouble() > towerBuildChance)
                    {
                        height = false;
                    }

                }
            }
        }

        // Each shared wall is visited once from each side, and the later roll overwrites the
        // earlier one. For example, the wall between x=4 and x=5 is rolled as x=4's xPos and then
        // again as x=5's xNeg.
        for (int x = 0; x < CITY_LENGTH; x++) {
            for (int z = 0; z < CITY_WIDTH; z++) {
                for (int y = 0; y < CITY_HEIGHT; y++) {
                    Vector3Int cell = new Vector3Int(x, y, z);
                    Vector3Int xPos = new Vector3Int(x + 1, y, z);
                    Vector3Int xNeg = new Vector3Int(x - 1, y, z);
                    Vector3Int zPos = new Vector3Int(x, y, z + 1);
                    Vector3Int zNeg = new Vector3Int(x, y, z - 1);
                    Vector3Int yPos = new Vector3Int(x, y + 1, z);
                    Vector3Int yNeg = new Vector3Int(x, y - 1, z);

                    ShuffleWall(cell, xPos);
                    ShuffleWall(cell, xNeg);
                    ShuffleWall(cell, zPos);
                    ShuffleWall(cell, zNeg);
                    // For y=0 cells the vertical rolls are skipped, so yWalls[x,0,z] keeps its
                    // initial state. The wall between layers 0 and 1 is rolled only from the y=1
                    // cell's yNeg.
                    if (y != 0) {
                        ShuffleWall(cell, yPos, floorChance);
                        ShuffleWall(cell, yNeg, floorChance);
                    }

                }
            }
        }
    }

    /// <summary>
    /// The same chance applies to both internal and external walls. With floorChance 0.9, roughly
    /// 10% of the vertical walls that are rolled become passable.
    /// </summary>
    private void ShuffleWall(Vector3Int cell1, Vector3Int cell2, float chance) {
        CellDirection direction = GetDirection(cell1, cell2);
        WallState state = GetWallState(cell1, cell2);

        bool passability = false;
        switch (state) {
            case WallState.EXTERNAL: {
                passability = rng.NextDouble() > chance;
                break;
            }
            case WallState.INTERNAL: {
                passability = rng.NextDouble() > chance;
                break;
            }
            case WallState.IMPOSSIBLE: {
                passability = true;
                break;
            }
        }

        SetWallPassable(cell1, direction, passability);
    }

    /// <summary>
    /// With the defaults, about 65% of walls between two existing cells (internal 0.35) and about
    /// 25% of walls on a tower's surface (external 0.75) end up passable. Walls where neither side
    /// exists are always passable.
    /// </summary>
    private void ShuffleWall(Vector3Int cell1, Vector3Int cell2) {
        CellDirection direction = GetDirection(cell1, cell2);
        WallState state = GetWallState(cell1, cell2);

        bool passability = false;
        switch (state) {
            case WallState.EXTERNAL: {
                passability = rng.NextDouble() > externalWallChance;
                break;
            }
            case WallState.INTERNAL: {
                passability = rng.NextDouble() > internalWallChance;
                break;
            }
            case WallState.IMPOSSIBLE: {
                passability = true;
                break;
            }
        }

        SetWallPassable(cell1, direction, passability);
    }
}
