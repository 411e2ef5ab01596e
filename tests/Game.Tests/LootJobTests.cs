using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using Host;
using Loot;
using Xunit;

namespace Game.Tests;

/// <summary>Reaching into a world: its types and statics, its loot manager, hotbar and loot entities.</summary>
static class In
{
    const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.FlattenHierarchy;
    public static Type T(World w, string name) => ((AssemblyLoadContext)typeof(World).GetField("context", Any).GetValue(w)).Assemblies
        .Select(a => a.GetType(name)).First(t => t != null);
    public static dynamic S(World w, string type, string member) =>
        T(w, type).GetProperty(member, Any)?.GetValue(null) ?? T(w, type).GetField(member, Any).GetValue(null);
    public static dynamic Loot(World w) => S(w, "Loot.LootManager", "Instance");
    public static dynamic Hotbar(World w) => w.All("HotbarComponent")[0].Hotbar;
    public static string Slots(dynamic inv) => string.Join(" ", Enumerable.Range(0, (int)inv.Size).Select(i => (string)(inv[i].Item?.Data.Name ?? "-")));
    public static dynamic[] Items(World w) => w.All("ItemEntity");
    public static dynamic Entity(World w, int id) => w.All("Loot.LootObjectMono").FirstOrDefault(e => e.ID == id);
    public static string Ids(World w, string type) => string.Join(",", w.All(type).Select(e => (int)e.ID).OrderBy(i => i));
    public static dynamic Stat(World w, string stat) => w.All("Player_Controller")[0].GetComponent(T(w, "PlayerStats")).GetValue(S(w, "StatType", stat));

    /// <summary>The world's loot manager drops an item (ItemDataDB entry) at a place, as a chest does.</summary>
    public static int Drop(World w, object lobby, string item, dynamic at)
    {
        var data = ((IEnumerable)S(w, "ItemDataDB", "Instance").Datas).Cast<dynamic>().First(d => d.Name == item);
        Loot(w).CreateItemEntity((dynamic)lobby, (dynamic)Activator.CreateInstance(T(w, "Item"), (object)data), at, S(w, "UnityEngine.Quaternion", "identity"), w.Vector(0, 0, 0));
        return Items(w).Max(i => (int)i.ID);
    }
    /// <summary>Puts a client's copy of an entity in front of its player's camera and presses Interact.</summary>
    public static void Interact(World w, dynamic entity)
    {
        dynamic camera = World.Field(w.All("PlayerInteractionComponent")[0], "m_transform");
        entity.transform.position = camera.position + camera.forward * 1.5f;
        var body = entity.GetComponent(T(w, "UnityEngine.Rigidbody"));
        if (body != null) body.isKinematic = true;
        w.Do("press Interact");
    }
}

/// <summary>Loot in a match from the start: one server and two clients (alice captain, bob) in one lobby.</summary>
public class LootJobTests : IDisposable
{
    readonly World server = new("server", "server");
    readonly World alice = new("client", "alice");
    readonly World bob = new("client", "bob");
    World[] All => new[] { server, alice, bob };

    public LootJobTests()
    {
        Environment.SetEnvironmentVariable("SERVER_ADDRESS", "127.0.0.1");
        World.Lobby("Loot", 2, server, new[] { alice, bob }, All);
        World.StartMatch(server, alice, All);
        World.Until(() => new[] { alice, bob }.All(w => In.Hotbar(w).ID > 0 && Slots(w) == "Blaster Shotgun -"), "hotbars registered", All);
    }
    public void Dispose() { foreach (var w in All) w.Dispose(); }

    static string Slots(World w) => In.Slots(In.Hotbar(w));
    /// <summary>The server's copy of a client's hotbar (same id).</summary>
    string OnServer(World client) => In.Slots(((IEnumerable)World.Field(In.Loot(server), "m_inventoryList")).Cast<dynamic>().Single(i => i.ID == In.Hotbar(client).ID));
    dynamic Near(string nickname, float dz = 3) => server.Body(nickname).transform.position + server.Vector(0, 0, dz);
    /// <summary>The server drops an item into the lobby; it appears on both clients.</summary>
    int Drop(string item, dynamic at)
    {
        int id = In.Drop(server, server.All("Online.Shared.Game.LobbyObject")[0], item, at);
        World.Until(() => In.Entity(alice, id) != null && In.Entity(bob, id) != null, item + " on the clients", All);
        return id;
    }
    bool Gone(int id) => All.All(w => In.Entity(w, id) == null);
    int Attacker(string nickname) => server.Body(nickname).GetComponent(In.T(server, "Player_Health")).DamageableID;

    [Fact]
    public void ChestsHaveIdsOnEveryClientAndOpenOnceDroppingItemsEverywhere()
    {
        string chests = In.Ids(server, "ChestEntity");
        Assert.DoesNotContain("-1", chests.Split(','));
        World.Until(() => In.Ids(alice, "ChestEntity") == chests && In.Ids(bob, "ChestEntity") == chests, "chests known to the clients", All);

        var chest = alice.All("ChestEntity")[0];
        ((dynamic)World.Field(In.Entity(server, chest.ID), "m_itemSpawnPoint")).localRotation = In.S(server, "UnityEngine.Quaternion", "identity");
        In.Interact(alice, chest);
        World.Until(() => All.All(w => In.Items(w).Length == 4), "four drops everywhere", All);
        foreach (var w in All) Assert.True((bool)World.Field(In.Entity(w, chest.ID), "hasBeenOpen") && In.Ids(w, "ItemEntity") == In.Ids(server, "ItemEntity"), w.Name);
        Assert.All(In.Items(server), i => { var r = i.transform.rotation; Assert.Equal(1f, (float)(r.x * r.x + r.y * r.y + r.z * r.z + r.w * r.w), 3); });   // a true rotation

        In.Interact(alice, chest);   // open once: nothing more drops
        World.Frames(100, All);
        Assert.All(All, w => Assert.Equal(4, In.Items(w).Length));
    }

    [Fact]
    public void PickupFillsEachPlayersOwnHotbarSwapsWhenFullAndCollectiblesAreWalkedInto()
    {
        Assert.NotEqual((int)In.Hotbar(alice).ID, (int)In.Hotbar(bob).ID);
        Assert.Equal(Slots(alice), OnServer(alice));

        // Interact on an item: into the free slot, on the server and alice's client; not bob's.
        int shotgun = Drop("Shotgun", Near("alice"));
        In.Interact(alice, In.Entity(alice, shotgun));
        World.Until(() => Slots(alice) == "Blaster Shotgun Shotgun" && Gone(shotgun), "picked up", All);
        Assert.Equal(Slots(alice), OnServer(alice));
        Assert.Equal("Blaster Shotgun -", Slots(bob));

        // Full: slot 0 (selected) takes the item and its Blaster drops back into the world by alice, for bob to take.
        int second = Drop("Shotgun", Near("alice"));
        In.Interact(alice, In.Entity(alice, second));
        World.Until(() => Slots(alice) == "Shotgun Shotgun Shotgun" && Gone(second) && All.All(w => In.Items(w).Length == 1), "swapped", All);
        Assert.Equal(Slots(alice), OnServer(alice));
        var blaster = In.Items(server)[0];
        Assert.Equal("Blaster", (string)blaster.Item.Data.Name);
        Assert.True((float)(blaster.transform.position - server.Body("alice").transform.position).magnitude < 4, $"dropped by alice: {blaster.transform.position}");
        In.Interact(bob, In.Entity(bob, blaster.ID));
        World.Until(() => Slots(bob) == "Blaster Shotgun Blaster" && Gone(blaster.ID), "bob takes it", All);
        Assert.Equal(Slots(bob), OnServer(bob));
        Assert.Equal("Shotgun Shotgun Shotgun", Slots(alice));

        // A collectible is picked up by walking into it: its modifier (+10% damage) is the player's.
        float damage = In.Stat(alice, "DAMAGE");
        int shard = Drop("PowerShard", Near("alice", 0));
        World.Until(() => Gone(shard), "collected", All);
        Assert.Equal(damage * 1.1f, (float)In.Stat(alice, "DAMAGE"), 3);
    }

    [Fact]
    public void HotbarGetsItsStartingItemsAndChangeWeaponSwitchesTheWeapon()
    {
        Assert.Equal(Slots(alice), OnServer(alice));
        Assert.True(alice.Saw($"[ui] HotbarSlots: #{In.Hotbar(alice).ID} [Blaster] Shotgun -"));
        var controller = alice.All("WeaponController_Online").First(c => (bool)World.Field(c, "shootWeapon"));
        string Held() => string.Join(",", ((IEnumerable)World.Field(World.Field(controller, "visualWeapon"), "weaponModelsList")).Cast<dynamic>()
            .Where(m => m.modelObject.activeSelf).Select(m => (string)m.weaponID)
            .Concat(new[] { "Blaster_3rdp", "Shotgun_3rdp" }.Where(n => alice.All("UnityEngine.Transform").Any(t => t.name == n && t.gameObject.activeInHierarchy))));

        alice.Do("press ChangeWeapon");
        World.Frames(3, All);
        Assert.True(alice.Saw($"[ui] HotbarSlots: #{In.Hotbar(alice).ID} Blaster [Shotgun] -"));
        Assert.Equal("Shotgun", (string)controller.weaponConfig.weaponID);
        Assert.Equal("Shotgun", (string)((dynamic)World.Field(World.Field(controller, "logicWeapon"), "weaponConfig")).weaponID);
        Assert.Equal("Shotgun,Shotgun_3rdp", Held());

        alice.Do("press ChangeWeapon");   // the empty slot is skipped
        World.Frames(3, All);
        Assert.Equal("Blaster", (string)controller.weaponConfig.weaponID);
        Assert.Equal("Blaster,Blaster_3rdp", Held());
    }

    [Fact]
    public void ExplosivesAndHealsFillTheirStocksAHealRestoresAndAMineGoesOff()
    {
        foreach (var (item, hud) in new[] { ("Landmine", "ExplosiveCount: X 1|ExplosiveSelected: LandmineIcon"),
            ("Grenade", "ExplosiveCount: X 1|ExplosiveSelected: LandmineIcon"), ("Medkit", "HealCount: 1|HealSelected: HealRare") })
        {
            int id = Drop(item, Near("alice"));
            In.Interact(alice, In.Entity(alice, id));
            World.Until(() => hud.Split('|').All(t => alice.Saw("[ui] " + t)) && Gone(id), item + " in its stock, gone everywhere", All);
        }
        var explosives = In.S(alice, "ExplosiveInventory", "Instance");
        Assert.Equal((1, 1), ((int)explosives.GetQuantity(In.S(alice, "ThrowableType", "Bomb")), (int)explosives.GetQuantity(In.S(alice, "ThrowableType", "Mine"))));
        Assert.Equal(1, (int)In.S(alice, "HealInventory", "Instance").GetStock(In.S(alice, "ItemRarity", "Rare")));

        // alice's landmine on the server at bob's feet: once armed its sensor sets it off, and bob loses 50 health.
        var types = new[] { "Object", "Vector3", "Quaternion" }.Select(t => In.T(server, "UnityEngine." + t)).ToArray();
        dynamic mine = types[0].GetMethod("Instantiate", types).Invoke(null, new object[] { In.S(server, "Host.LootAssets", "Mine"), server.Body("bob").transform.position, In.S(server, "UnityEngine.Quaternion", "identity") });
        In.T(server, "MineProjectile").GetField("attackerID", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(mine.GetComponent(In.T(server, "MineProjectile")), Attacker("alice"));
        World.Until(() => bob.Saw("[ui] Health: 50%"), "mine damage reaches bob", All);
        Assert.Empty(server.All("MineProjectile"));

        // A heal restores health, up to the maximum.
        var health = bob.All("Player_Controller")[0].GetComponent(In.T(bob, "Player_Health"));
        foreach (var (heal, shown) in new[] { (30f, "80%"), (50f, "100%") })
        {
            health.Heal(heal);
            World.Frames(2, All);
            Assert.True(bob.Saw("[ui] Health: " + shown));
        }
    }

    [Fact]
    public void StatItemsXpFromKillsLevelsAndTheStatPanel()
    {
        // A Rare stat item: its modifiers scaled by 1.5 (+15 health, +30% damage), and its card in the stat inventory.
        int id = Drop("Vitality", Near("alice"));
        In.Interact(alice, In.Entity(alice, id));
        World.Until(() => alice.All("StatInventory")[0].statItems.Count == 1 && Gone(id), "stat item kept, gone everywhere", All);
        Assert.Equal(115f, (float)In.Stat(alice, "HEALTH"), 3);
        Assert.Equal(1.3f, (float)In.Stat(alice, "DAMAGE"), 3);

        // The StatPanel action shows the panel while held: the stats and the card.
        alice.Do("hold StatPanel");
        World.Until(() => alice.Saw("[ui] StatPanelShown: "), "panel shown", All);
        string panel = alice.Output.Last(l => l.StartsWith("[ui] StatPanelShown: "));
        Assert.Contains("Health : 115", panel);
        Assert.Contains("Vitality | Rare", panel);
        alice.Do("release StatPanel");
        World.Frames(3, All);
        Assert.False((bool)((dynamic)World.Field(alice.All("StatisticUI")[0], "statPanel")).activeSelf);

        // Kills: three of the server's enemies die to alice's hits; their XP fills her level bar and levels her up.
        int attacker = Attacker("alice");
        var spawner = server.All("Enemy_Spawner")[0];
        for (int i = 0; i < 3; i++) spawner.GetType().GetMethod("SpawnEnemy", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(spawner, new object[] { 1 });
        World.Frames(5, All);
        foreach (var enemy in server.All("Enemy")) enemy.TakeDamage(10000f, server.Vector(0, 0, 1), attacker, true);
        var level = alice.All("PlayerLevel").First(l => l.transform.parent.parent.name == "alice");
        World.Until(() => (int)level.currentLevel >= 2, "alice levels up", All);
        int reached = level.currentLevel;
        Assert.True(alice.Saw($"[ui] Level: {reached}"));
        Assert.Equal($"[ui] XPAmount: {((float)level.GetXP()):F0}/{reached * 100}", alice.Output.Last(l => l.StartsWith("[ui] XPAmount: ")));
        World.Until(() => alice.Output.Any(l => l.StartsWith("[ui] XPBarFill: ") && l != "[ui] XPBarFill: 0%"), "the level bar fills", All);
        Assert.Equal(115f + 5 * (reached - 1), (float)In.Stat(alice, "HEALTH"), 3);

        // A second one, then the item taken away: the bonuses of both go with it.
        int second = Drop("Vitality", Near("alice"));
        In.Interact(alice, In.Entity(alice, second));
        World.Until(() => Gone(second), "second one kept", All);
        var inventory = alice.All("StatInventory")[0];
        inventory.RemoveStatItem(inventory.statItems[0]);
        Assert.Equal((100f + 5 * ((int)level.currentLevel - 1), 1f), ((float)In.Stat(alice, "HEALTH"), (float)In.Stat(alice, "DAMAGE")));
    }
}

/// <summary>The rules the loot jobs rest on, and single player through LootSinglePlayerInit.</summary>
public class LootRuleTests
{
    [Fact]
    public void DropTablesRollItemsByTheirWeights()
    {
        UnityEngine.Random.InitState(11);
        var pistol = LootAssets.Item(1, "Pistol", ItemType.WeaponSecondary, ItemRarity.Common, null, null);
        var rifle = LootAssets.Item(2, "Rifle", ItemType.WeaponPrimary, ItemRarity.Rare, null, null);
        var rolls = Enumerable.Range(0, 4000).Select(_ => LootAssets.DropTable(1, "Table", (pistol, 1f), (rifle, 3f)).GetRandomItem()).ToList();
        Assert.InRange(rolls.Count(i => i == pistol), 850, 1150);   // 1 in 4
        Assert.Equal(4000, rolls.Count(i => i == pistol || i == rifle));

        // A total above the weights' sum: the rolls past the sum give nothing, and no item's id.
        var loose = LootAssets.DropTable(2, "Loose", 8f, (pistol, 1f), (rifle, 3f));
        var ids = Enumerable.Range(0, 4000).Select(_ => loose.GetRandomItemID()).ToList();
        Assert.InRange(ids.Count(i => i == IReference.DefaultID), 1800, 2200);
        Assert.InRange(ids.Count(i => i == pistol.ID), 400, 600);
        Assert.Null(LootAssets.DropTable(3, "Empty").GetRandomItem());
    }

    [Fact]
    public void TheShootingRangeKeepsAHotbarThroughLootSinglePlayerInit()
    {
        using var w = new World("client", "range");
        w.Step();
        w.Do("click ShootingRange");
        World.Until(() => w.Saw("[ui] HotbarSlots: #1 [Blaster] Shotgun -"), "hotbar with its starting items", w);
        Assert.Equal("LootManagerServer", (string)In.Loot(w).GetType().Name);
        w.Do("press ChangeWeapon");
        World.Until(() => w.Saw("[ui] HotbarSlots: #1 Blaster [Shotgun] -"), "next weapon", w);
        Assert.Equal("Shotgun", (string)w.All("WeaponController_Online")[0].weaponConfig.weaponID);

        // Interact on an item dropped without a lobby: into the free slot, and the item is gone.
        In.Interact(w, In.Entity(w, In.Drop(w, null, "Shotgun", w.Vector(0, 1, 3))));
        World.Until(() => w.Saw("[ui] HotbarSlots: #1 Blaster [Shotgun] Shotgun") && In.Items(w).Length == 0, "picked up", w);
        // Full: the selected slot takes the next one, and the item it held drops back into the world.
        int second = In.Drop(w, null, "Shotgun", w.Vector(0, 1, 3));
        In.Interact(w, In.Entity(w, second));
        World.Until(() => In.Entity(w, second) == null && In.Items(w).Length == 1, "swapped", w);
        Assert.Equal("Shotgun", (string)In.Items(w)[0].Item.Data.Name);

        // Online afterwards, the loot manager is a client's again.
        var mode = In.T(w, "UnityEngine.SceneManagement.LoadSceneMode");
        In.T(w, "UnityEngine.SceneManagement.SceneManager").GetMethod("LoadScene", new[] { typeof(string), mode }).Invoke(null, new[] { "Online", Enum.ToObject(mode, 0) });
        World.Frames(3, w);
        Assert.Equal("LootManagerClient", (string)In.Loot(w).GetType().Name);
        Assert.False((bool)In.S(w, "Loot.LootManager", "IsServer"));
    }
}
