// The start: the map generator prefab that LobbyObject.mapGeneratorPrefab holds (Map_Generator, Room_Instanciate,
// Room_Creation, Dungeon_Bootstrap, RoomStreamManager, GameLoop_Manager and its Zone), the small, medium and large
// room prefabs that Room_Instanciate instantiates, their Room_Data, and the door and wall prefabs. Only the components
// and serialized fields that the scripts on the generation path read; missing art is a blank placeholder.
using System.Collections.Generic;
using UnityEngine;
using static Host.Scenes;

namespace Host
{
    public static class MapPrefabs
    {
        /// <summary>GameLoop_Manager: seconds before the zone starts closing, and seconds it takes to close.</summary>
        public const float PrepTime = 30f, ZoneClosingTime = 120f;
        /// <summary>Zone_Manager: damage a player outside the zone takes each second.</summary>
        public const float ZoneDamage = 5f;
        /// <summary>Room_Instanciate: world size of one map cell (Room_Settings: a spawn room is 15 x 15).</summary>
        public const float CellUnitSize = 15f;
        public const string SmallRoom = "Room_Small", MediumRoom = "Room_Medium", PvpRoom = "Room_Medium_PvP", LargeRoom = "Room_Large";

        static GameObject mapGenerator;
        static readonly List<Enemy_Spawner> spawners = new();
        static GameObject enemyCac, enemyDist, enemyFly;

        /// <summary>The map generator prefab (built once).</summary>
        public static GameObject MapGenerator()
        {
            if (mapGenerator) return mapGenerator;
            spawners.Clear();

            var wall = Wall();
            var door = GameObject.CreateAsset("Door");
            var small = Room(SmallRoom, new Vector2Int(15, 15), new Vector3[0]);
            var mediumSpawners = new[] { new Vector3(-7.5f, 0, 7.5f), new Vector3(7.5f, 0, -7.5f) };
            var medium = Room(MediumRoom, new Vector2Int(30, 30), mediumSpawners);
            var pvp = Pvp(Room(PvpRoom, new Vector2Int(30, 30), mediumSpawners));
            var large = Room(LargeRoom, new Vector2Int(30, 60), new[] { new Vector3(-7.5f, 0, -15f), new Vector3(7.5f, 0, 0), new Vector3(-7.5f, 0, 15f) });

            var map = GameObject.CreateAsset("Map_Generator");
            var generator = map.AddComponent<Map_Generator>();
            var instanciate = map.AddComponent<Room_Instanciate>();
            Set(instanciate, "SmallRoomPrefab", small);
            Set(instanciate, "MediumRoomPrefabs", new List<GameObject> { medium, pvp });
            Set(instanciate, "LargeRoomPrefabs", new List<GameObject> { large });
            Set(instanciate, "cellUnitSize", CellUnitSize);

            var creation = map.AddComponent<Room_Creation>();
            Set(creation, "wallPrefab", wall);
            Set(creation, "doorPrefab", door);
            Set(creation, "dropTables", new List<DropTable> { LootAssets.Table });
            Set(creation, "platformsPrefabsTab", new GameObject[0]);
            Set(creation, "propsPrefabsTab", new GameObject[0]);
            Set(creation, "stuffPrefabTab", new GameObject[0]);
            Set(creation, "roomDatas", new[] { SmallData(), MediumData(MediumRoom), MediumData(PvpRoom), LargeData() });

            var bootstrap = map.AddComponent<Dungeon_Bootstrap>();
            bootstrap.dungeonContext = ScriptableObject.CreateInstance<Dungeon_Context>();
            bootstrap.dungeonContext.name = "Dungeon_Context";
            // A fresh context for each generation: the asset is shared by every clone of this prefab, and its roomsGo
            // list would otherwise keep the rooms of every earlier game.
            Set(generator, "generateContext", true);
            map.AddComponent<RoomStreamManager>();

            var gameLoop = GameLoop(map.transform, ZoneDamage);
            Set(gameLoop, "generator", generator);
            Set(gameLoop, "roomInstanciate", instanciate);
            Set(gameLoop, "prepTimer", PrepTime);
            Set(gameLoop, "zoneClosingTimer", ZoneClosingTime);
            // GameLoop_Manager activates it.
            gameLoop.transform.Find("Zone").gameObject.SetActive(false);

            SetEnemyPrefabs(enemyCac, enemyDist, enemyFly);
            return mapGenerator = map;
        }

        /// <summary>GameLoop_Manager and its "Zone": a vertical cylinder (local z up, as the closing lerp keeps z) with a trigger
        /// that players leave, a renderer that InitZone turns on and the material it feeds.</summary>
        public static GameLoop_Manager GameLoop(Transform parent, float damage)
        {
            var loop = Part("GameLoop_Manager", parent);
            var gameLoop = loop.AddComponent<GameLoop_Manager>();
            var zoneObject = Part("Zone", loop.transform);
            zoneObject.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            var zone = zoneObject.AddComponent<Zone_Manager>();
            Set(zone, "zoneDamage", damage);
            Set(zone, "zonePaintMat", new Material((Shader)null) { name = "ZonePaint" });
            zoneObject.AddComponent<MeshRenderer>().enabled = false;
            var trigger = zoneObject.AddComponent<CapsuleCollider>();
            trigger.isTrigger = true;
            trigger.direction = 2;
            trigger.radius = 0.5f;
            trigger.height = 1f;
            return gameLoop;
        }

        /// <summary>
        /// The enemy prefabs that the rooms' Enemy_Spawners instantiate (their own serialized fields; LobbyObject's
        /// enemy prefabs are only used by clients to mirror the server's enemies). May be called before or after
        /// MapGenerator().
        /// </summary>
        public static void SetEnemyPrefabs(GameObject cac, GameObject dist, GameObject fly)
        {
            enemyCac = cac; enemyDist = dist; enemyFly = fly;
            foreach (var spawner in spawners)
            {
                Set(spawner, "EnemyCacPrefab", cac);
                Set(spawner, "EnemyDistPrefab", dist);
                Set(spawner, "EnemyFlyPrefab", fly);
            }
        }

        /// <summary>
        /// A room: children in the order Room_Instanciate reads them: 0 the model (a floor that the players' ground
        /// ray hits), 1 the inside (platforms, props, chests), 2 the doors, 3 the enemy spawners, 4 the grass.
        /// The inside sits one unit up: Room_Visual puts roof 0 at y -1 below it, so roof 0 is the floor.
        /// </summary>
        static GameObject Room(string name, Vector2Int size, Vector3[] spawnerPositions)
        {
            var room = GameObject.CreateAsset(name);
            var floor = Part("Model", room.transform).AddComponent<BoxCollider>();
            floor.size = new Vector3(size.x, 0.2f, size.y);
            floor.center = new Vector3(0, -0.1f, 0);
            Part("Inside", room.transform).transform.localPosition = Vector3.up;
            Part("Doors", room.transform);
            var enemies = Part("EnemySpawners", room.transform);
            for (int i = 0; i < spawnerPositions.Length; i++)
            {
                var spawnerObject = Part("Enemy_Spawner_" + i, enemies.transform);
                spawnerObject.transform.localPosition = spawnerPositions[i];
                var spawner = spawnerObject.AddComponent<Enemy_Spawner>();
                // Waves start when a player comes near, a few enemies at a time.
                Set(spawner, "isActivatedByPlayerPresence", true);
                Set(spawner, "maxSpawnAmount", 6);
                Set(spawner, "maxSpawnRate", 3);
                spawners.Add(spawner);
            }
            Part("Grass", room.transform);
            return room;
        }

        /// <summary>
        /// A medium room that locks into a fight (its sixth child, "PvP"): a trigger over the floor with PvP_Room_Enabler, which
        /// counts the players' hitboxes (the damageable layer), its post-process volume ("Post_Process", off), door sets of
        /// hinged doors under "Doors" and the fences' animators under "Fences".
        /// </summary>
        static GameObject Pvp(GameObject room)
        {
            var zone = Part("PvP", room.transform);
            var area = zone.AddComponent<BoxCollider>();
            area.isTrigger = true;
            area.size = new Vector3(30f, 4f, 30f);
            area.center = new Vector3(0, 2f, 0);
            var enabler = zone.AddComponent<PvP_Room_Enabler>();
            Set(enabler, "layer", (LayerMask)LayerMask.GetMask(PlayerPrefabs.DamageableLayer));
            Part("Post_Process", zone.transform).SetActive(false);
            var doors = Part("Doors", zone.transform);
            for (int set = 0; set < 2; set++)
            {
                var doorSet = Part("DoorSet" + set, doors.transform);
                for (int i = 0; i < 2; i++) Part("Door" + i, doorSet.transform).AddComponent<HingeJoint>();
            }
            var fences = Part("Fences", zone.transform);
            for (int i = 0; i < 2; i++) Part("Fence" + i, fences.transform).AddComponent<Animator>();
            Set(enabler, "doors", doors.transform);
            Set(enabler, "fences", fences.transform);
            return room;
        }

        /// <summary>A wall that closes a door slot: three cells wide, with a collider that stops shots.</summary>
        static GameObject Wall()
        {
            var wall = GameObject.CreateAsset("Wall");
            var box = wall.AddComponent<BoxCollider>();
            box.size = new Vector3(3f, 4f, 0.5f);
            box.center = new Vector3(0, 2f, 0);
            return wall;
        }

        // ---- Room_Data: grid coordinates 0..size (Room_Grid adds one), x toward local east, y toward local north.
        // Walls on the four edges; door slots three cells wide, with the (direction, sub direction) pairs that
        // Dungeon_Map.ComputeDoorsToRoom gives each room type; one chest zone along the south-west walls.

        static Room_Data Data(string name, Vector2Int size)
        {
            var data = ScriptableObject.CreateInstance<Room_Data>();
            data.name = data.roomName = name;
            data.roomSize = size;
            data.roofCount = 1;
            data.wallPositions = new List<WallData>
            {
                Rect(0, 0, size.x, 0), Rect(0, size.y, size.x, size.y),
                Rect(0, 0, 0, size.y), Rect(size.x, 0, size.x, size.y),
            };
            data.spawnZones = new List<SpawnZone>
            {
                new SpawnZone { type = SpawnType.Chest, roof = 0, minObjects = 1, maxObjects = 1, bottomLeft = new Vector2Int(1, 1), topRight = new Vector2Int(5, 4) },
            };
            return data;
        }

        static WallData Rect(int x0, int y0, int x1, int y1) =>
            new WallData { bottomLeft = new Vector2Int(x0, y0), topRight = new Vector2Int(x1, y1) };

        /// <summary>A door slot centred on cell (x, y) of an edge, three cells along it.</summary>
        static DoorData Door(int x, int y, GridDirection direction, GridDirection sub)
        {
            bool northSouth = direction == GridDirection.North || direction == GridDirection.South;
            return new DoorData
            {
                bottomLeft = northSouth ? new Vector2Int(x - 1, y) : new Vector2Int(x, y - 1),
                topRight = northSouth ? new Vector2Int(x + 1, y) : new Vector2Int(x, y + 1),
                direction = direction,
                subDirection = sub,
            };
        }

        /// <summary>Spawn room, one cell: a door in the middle of each side.</summary>
        static Room_Data SmallData()
        {
            var data = Data(SmallRoom, new Vector2Int(15, 15));
            data.doorPositions = new List<DoorData>
            {
                Door(7, 15, GridDirection.North, GridDirection.North), Door(15, 7, GridDirection.East, GridDirection.East),
                Door(7, 0, GridDirection.South, GridDirection.South), Door(0, 7, GridDirection.West, GridDirection.West),
            };
            return data;
        }

        /// <summary>Hallway and loot rooms, 2 x 2 cells: two doors a side, one per cell (cell centres at 7 and 22).</summary>
        static Room_Data MediumData(string name)
        {
            var data = Data(name, new Vector2Int(30, 30));
            data.doorPositions = new List<DoorData>
            {
                Door(7, 0, GridDirection.South, GridDirection.South_West), Door(22, 0, GridDirection.South, GridDirection.South_East),
                Door(7, 30, GridDirection.North, GridDirection.North_West), Door(22, 30, GridDirection.North, GridDirection.North_East),
                Door(0, 7, GridDirection.West, GridDirection.South_West), Door(0, 22, GridDirection.West, GridDirection.North_West),
                Door(30, 7, GridDirection.East, GridDirection.South_East), Door(30, 22, GridDirection.East, GridDirection.North_East),
            };
            return data;
        }

        /// <summary>EXP rooms, 2 x 4 cells: two doors on the short sides, four on the long ones (centres 7, 22, 37, 52).</summary>
        static Room_Data LargeData()
        {
            var data = Data(LargeRoom, new Vector2Int(30, 60));
            data.doorPositions = new List<DoorData>
            {
                Door(7, 0, GridDirection.South, GridDirection.South_West), Door(22, 0, GridDirection.South, GridDirection.South_East),
                Door(7, 60, GridDirection.North, GridDirection.North_West), Door(22, 60, GridDirection.North, GridDirection.North_East),
                Door(0, 7, GridDirection.West, GridDirection.South_West), Door(0, 22, GridDirection.West, GridDirection.South_West_West),
                Door(0, 37, GridDirection.West, GridDirection.North_West_West), Door(0, 52, GridDirection.West, GridDirection.North_West),
                Door(30, 7, GridDirection.East, GridDirection.South_East), Door(30, 22, GridDirection.East, GridDirection.South_East_East),
                Door(30, 37, GridDirection.East, GridDirection.North_East_East), Door(30, 52, GridDirection.East, GridDirection.North_East),
            };
            return data;
        }
    }
}
