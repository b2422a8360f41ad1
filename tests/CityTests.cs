using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CityTests
{
    /// <summary>
    /// One positive and one negative direction per axis, so the inner loop visits all six walls
    /// around a cell.
    /// </summary>
    static readonly CellDirection[] Directions =
    {
        new CellDirection(Axis.X, true), new CellDirection(Axis.X, false), new CellDirection(Axis.Y, true),
        new CellDirection(Axis.Y, false), new CellDirection(Axis.Z, true), new CellDirection(Axis.Z, false)
    };

    [Fact]
    public void SameSeedGivesSameCityWithGroundAndSolidTowers()
    {
        SceneHost.Reset();
        // The two seed-42 cities must agree everywhere; the seed-43 city only has to differ
        // somewhere.
        CityGrid a = Scenes.City(6, 5, 6, 42), b = Scenes.City(6, 5, 6, 42), other = Scenes.City(6, 5, 6, 43);
        SceneHost.Frame();

        bool differs = false;
        for (int x = 0; x < 6; x++)
            for (int y = 0; y < 5; y++)
                for (int z = 0; z < 6; z++)
                {
                    Vector3Int cell = new Vector3Int(x, y, z);
                    Assert.Equal(a.CellExists(cell), b.CellExists(cell));
                    foreach (CellDirection direction in Directions)
                    {
                        Assert.Equal(a.WallIsPassable(cell, direction), b.WallIsPassable(cell, direction));
                        differs |= a.WallIsPassable(cell, direction) != other.WallIsPassable(cell, direction);
                    }
                    // The bottom layer must be filled completely, and any higher cell must stand
                    // on an existing cell, so no tower has a gap under it.
                    if (y == 0) Assert.True(a.CellExists(cell));
                    else if (a.CellExists(cell)) Assert.True(a.CellExists(new Vector3Int(x, y - 1, z)));
                }
        // If no wall differed between seeds 42 and 43, the seed would have had no effect.
        Assert.True(differs);
    }

    [Fact]
    public void QueriesFollowTheCommentsOutOfRangeAndBetweenNonNeighbours()
    {
        SceneHost.Reset();
        // In a 3 by 2 by 3 city the last valid x index is 2, so x = 3 is just past the edge and x
        // = -1 is just before it.
        CityGrid city = Scenes.City(3, 2, 3);
        SceneHost.Frame();
        Vector3Int origin = new Vector3Int(0, 0, 0), east = new Vector3Int(1, 0, 0), outside = new Vector3Int(-1, 0, 0);

        Assert.False(city.CellInBounds(outside));
        Assert.False(city.CellInBounds(new Vector3Int(3, 0, 0)));
        Assert.False(city.GetCell(outside).exists);
        city.SetLastT(outside, 5);
        // Storing a time on an out-of-range cell does nothing, and reading one back gives
        // -9999999. An in-range cell keeps the 5 it was given.
        Assert.Equal(-9999999f, city.GetLastT(outside));
        city.SetLastT(origin, 5);
        Assert.Equal(5f, city.GetLastT(origin));

        // A wall between an outside cell and an inside cell counts as passable. A cell paired with
        // itself, with a diagonal cell (one step in both x and y), or with a cell two steps away
        // has no shared wall, so it is not passable.
        Assert.True(city.GetWall(outside, origin).passable);
        Assert.True(city.WallIsPassable(outside, origin));
        Assert.False(city.WallIsPassable(origin, origin));
        Assert.False(city.WallIsPassable(origin, new Vector3Int(1, 1, 0)));
        Assert.False(city.GetWall(origin, new Vector3Int(2, 0, 0)).passable);
        // Neighbours share a single wall object, whether it is asked for from either side or by a
        // cell plus a direction.
        Assert.Same(city.GetWall(origin, east), city.GetWall(east, origin));
        Assert.Same(city.GetWall(east, new CellDirection(Axis.X, false)), city.GetWall(origin, new CellDirection(Axis.X, true)));

        Assert.Equal(WallState.EXTERNAL, city.GetWallState(origin, outside));
        Assert.Equal(WallState.INTERNAL, city.GetWallState(origin, east));
        // Two cells that are both outside the grid can have no wall between them at all.
        Assert.Equal(WallState.IMPOSSIBLE, city.GetWallState(outside, new Vector3Int(-2, 0, 0)));
        // The corner (3,1,3) lies one past the last cell on each axis of this 3 by 2 by 3 city and
        // must still have a pillar.
        Assert.NotNull(city.GetPillar(new Vector3Int(3, 1, 3)));
    }

    /// <summary>
    /// Builds a one-layer city of size by size cells with one wall mesh and one pillar mesh, sets
    /// both wall chances to the same value and adds the drawer. The caller runs the frame.
    /// </summary>
    static (Mesh wall, Mesh pillar, CityGridInstancing instancing) DrawnCity(int size, float wallChance)
    {
        CityGrid city = Scenes.City(size, 1, size);
        city.externalWallChance = city.internalWallChance = wallChance;
        CityGridInstancing instancing = city.gameObject.AddComponent<CityGridInstancing>();
        instancing.wallMeshes.Add(new Mesh());
        instancing.pillarMeshes.Add(new Mesh());
        return (instancing.wallMeshes[0], instancing.pillarMeshes[0], instancing);
    }

    [Theory]
    [InlineData(1f, 6)]
    [InlineData(0f, 2)]
    public void OneCellCityDrawsItsClosedWallsAndPillarsInEveryMode(float wallChance, int closedWalls)
    {
        SceneHost.Reset();
        (Mesh wall, Mesh pillar, CityGridInstancing instancing) = DrawnCity(1, wallChance);
        // The same city is drawn once per mode; Frame clears the draws each time, so each pass
        // checks only its own mode's calls.
        foreach (InstancingMode mode in new[] { InstancingMode.DISABLED, InstancingMode.INSTANCED, InstancingMode.INSTANCED_INDIRECT })
        {
            instancing.instancingMode = mode;
            SceneHost.Frame();
            // With wall chance 1 a single cell draws 6 closed walls, and with chance 0 it still
            // draws 2.
            Assert.Equal(closedWalls, SceneHost.draws.Where(d => d.mesh == wall).Sum(d => d.count));
            Assert.Equal(4, SceneHost.draws.Where(d => d.mesh == pillar).Sum(d => d.count));
            // Each mode must use only its own kind of call: one DrawMesh per instance,
            // DrawMeshInstanced, or DrawMeshInstancedIndirect.
            Assert.All(SceneHost.draws, d => Assert.Equal(mode == InstancingMode.DISABLED ? "DrawMesh"
                : mode == InstancingMode.INSTANCED ? "DrawMeshInstanced" : "DrawMeshInstancedIndirect", d.kind));
        }
    }

    [Fact]
    public void LargeCityIsInstancedInBatchesOfAtMost1023()
    {
        SceneHost.Reset();
        (Mesh wall, _, _) = DrawnCity(20, 1f);
        SceneHost.Frame();
        // 21 * 20 x walls, as many z walls, 400 floors and 400 ceilings
        Assert.Equal(new[] { 1023, 1640 - 1023 }, SceneHost.draws.Where(d => d.mesh == wall).Select(d => d.count));
    }

    [Fact]
    public void DropdownShowsTheModeAndPickingSwitchesIt()
    {
        SceneHost.Reset();
        DrawnCity(1, 1f);
        GameObject settings = new GameObject("Settings");
        InstancingSettingsUI ui = settings.AddComponent<InstancingSettingsUI>();
        ui.InstanceType = settings.AddComponent<Dropdown>();
        // The listener is wired by hand here. The stub dropdown calls it only when the value
        // actually changes.
        ui.InstanceType.onValueChanged.AddListener(value => ui.UpdateInstanceType());
        SceneHost.Frame();
        // The dropdown is expected to start at the drawer's current mode, which here is the
        // default, INSTANCED.
        Assert.Equal((int)InstancingMode.INSTANCED, ui.InstanceType.value);

        // Values 2 and 0 are the int values of INSTANCED_INDIRECT and DISABLED, as the draw kinds
        // asserted after each frame show.
        ui.InstanceType.value = 2;
        SceneHost.Frame();
        Assert.All(SceneHost.draws, d => Assert.Equal("DrawMeshInstancedIndirect", d.kind));
        ui.InstanceType.value = 0;
        SceneHost.Frame();
        Assert.All(SceneHost.draws, d => Assert.Equal("DrawMesh", d.kind));
    }
}
