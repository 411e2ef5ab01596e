using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The dungeon that a lobby generates from a seed: rooms, spawns and doors.</summary>
    public class DungeonTests
    {
        /// <summary>
        /// Shared by every test in the class, keyed by (players, seed), so a layout is built once
        /// unless fresh is asked.
        /// </summary>
        static readonly Dictionary<(int, int), Dungeon_Context> generated = new();

        /// <summary>The data steps of Map_Generator.GenerateFromServer, for players x 10 rooms as LobbyObject asks.</summary>
        static Dungeon_Context Generate(int players, int seed, bool fresh = false)
        {
            // A cached context is returned as is, so tests that share a key also share one map
            // object.
            if (!fresh && generated.TryGetValue((players, seed), out var cached)) return cached;
            var boot = Dungeon_Bootstrap.GetInstance();
            // An existing bootstrap is reused, so only its context is replaced below.
            if (boot == null) boot = new GameObject("Dungeon_Bootstrap").AddComponent<Dungeon_Bootstrap>();
            // A new context for each generation keeps the previous map and its doors out of this
            // one.
            boot.dungeonContext = ScriptableObject.CreateInstance<Dungeon_Context>();
            var settings = ScriptableObject.CreateInstance<Generation_Settings>();
            settings.nbRoom = players * 10;
            settings.nbPlayers = players;
            settings.seed = seed;
            Dungeon_Bootstrap.SetRuntimeGenerationSettings(settings);

            var map = new Dungeon_Generator().GenerateDungeon();
            // The later steps take no map argument, so the map is stored in the context before
            // them.
            boot.dungeonContext.currentMap = map;
            map.ConfigureRooms();
            var spawns = new Spawn_Generation();
            spawns.ComputeBoundingBox();
            spawns.GenerateSpawnRooms();
            // Computed again after the spawn rooms are placed, so the box covers them too.
            spawns.ComputeBoundingBox();
            map.ComputeRoomsDoors();
            map.ComputeDoorsToRoom();
            return generated[(players, seed)] = boot.dungeonContext;
        }

        static List<Dungeon_Cell> Rooms(Dungeon_Map map, bool spawn) =>
            map.mapData.Where(c => c.isOrigin && (c.GetRoomType() == RoomType.SPAWN) == spawn).ToList();

        [Fact]
        public void RoomsAreAsManyAsAskedAndOwnTheirCellsAlone()
        {
            Engine.Reset();
            foreach (var (players, seed) in new[] { (1, 1), (1, 3), (2, 7), (3, 1), (3, 5), (2, 2), (1, 4), (3, 8) })
            {
                var map = Generate(players, seed).currentMap;
                var taken = new HashSet<Vector2Int>();
                foreach (var room in Rooms(map, false))
                    foreach (var offset in room.occupiedOffsets)
                    {
                        var pos = room.originPosition + offset;
                        // The grid is 100 by 100 around the origin: x and y run from -50 to 49.
                        Assert.True(pos.x >= -50 && pos.x < 50 && pos.y >= -50 && pos.y < 50, $"seed {seed}: {pos} off the grid");
                        Assert.True(taken.Add(pos), $"players {players} seed {seed}: {pos} in two rooms");
                        Assert.Same(room, map.GetCellAtPosition(pos).owner);
                    }
                // Only non-spawn rooms count here; spawn rooms come on top of players x 10.
                Assert.Equal(players * 10, Rooms(map, false).Count);
            }
        }

        [Fact]
        public void EachPlayerGetsASpawnAtTheEdge()
        {
            Engine.Reset();
            for (int players = 1; players <= 8; players++)
            {
                var map = Generate(players, players).currentMap;
                var spawns = Rooms(map, true);
                Assert.Equal(players, spawns.Count);
                // Each spawn must touch at least one existing cell that is not itself a spawn.
                Assert.All(spawns, s => Assert.Contains(Grid_Direction.AllVector,
                    d => map.GetNeighborCell(s, d) is Dungeon_Cell n && n.GetRoomType() != RoomType.SPAWN));
            }
        }

        [Fact]
        public void SharedEdgesOfNeighbouringRoomsAreDoors()
        {
            Engine.Reset();
            var context = Generate(4, 4);
            var map = context.currentMap;
            foreach (var cell in map.mapData)
                foreach (var dir in Grid_Direction.AllDirections)
                {
                    var n = map.GetNeighborCell(cell, Grid_Direction.ToVector(dir));
                    // A door is marked once per shared edge, on the side facing North or East.
                    var expected = n == null ? Door_State.Wall
                        : n.owner != cell.owner && (dir == GridDirection.North || dir == GridDirection.East) ? Door_State.Door
                        : Door_State.None;
                    Assert.Equal(expected, cell.doorsStates.GetDoorState(dir));
                }
            // Each room lists the doors marked on its own cells.
            foreach (var room in map.mapData.Where(c => c.isOrigin))
            {
                int marked = map.mapData.Where(c => c.owner == room).Sum(c =>
                    Grid_Direction.AllDirections.Count(d => c.doorsStates.GetDoorState(d) == Door_State.Door));
                Assert.Equal(marked, context.roomDoors[room].doors.Count(d => d.state == Door_State.Door));
            }
        }

        [Fact]
        public void SameSeedGivesSameLayout()
        {
            string Layout(Dungeon_Map map) => string.Join(";", map.mapData.Select(c =>
                $"{c.GetPosition()}{c.GetRoomType()}{c.direction}{c.owner?.GetPosition()}{c.doorsStates.Up}{c.doorsStates.Right}{c.doorsStates.Down}{c.doorsStates.Left}"));
            Engine.Reset();
            // All three builds are fresh, so the comparison is never of a cached map with itself.
            string first = Layout(Generate(2, 7, true).currentMap);
            Assert.Equal(first, Layout(Generate(2, 7, true).currentMap));
            // A different seed must change at least one cell's type, direction, owner or doors.
            Assert.NotEqual(first, Layout(Generate(2, 8, true).currentMap));
        }
    }
}
