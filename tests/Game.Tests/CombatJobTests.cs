using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Game.Tests
{
    /// <summary>Shooting, enemies, player health, death, respawn and spectating, in a match from the start (enemies released one
    /// at a time where a job needs them).</summary>
    public class CombatJobTests : IDisposable
    {
        readonly World server = new("server", "server");
        readonly World alice = new("client", "alice");
        readonly World bob = new("client", "bob");
        readonly List<World> worlds = new();
        World[] All => worlds.ToArray();

        public CombatJobTests()
        {
            Environment.SetEnvironmentVariable("SERVER_ADDRESS", "127.0.0.1");
            worlds.AddRange(new[] { server, alice, bob });
            World.Lobby("Arena", 3, server, new[] { alice, bob }, All);
        }
        public void Dispose() { foreach (var w in All) w.Dispose(); }

        /// <summary>The captain starts the match; the rooms' spawners are switched off (see Release).</summary>
        void StartMatch() => World.StartMatch(server, alice, All);

        static dynamic Health(World w, string nickname) => w.All("Player_Health").First(h => h.transform.parent.name == nickname);
        /// <summary>The local player's weapon and its controller (the one that reads the device).</summary>
        static dynamic Controller(World w) => w.All("WeaponController_Online").First(c => (bool)World.Field(c, "shootWeapon"));
        static dynamic Weapon(World w) => w.All("Ranged_Weapon_Online").First(r => r.gameObject == Controller(w).gameObject);
        static dynamic Level(World w, string nickname) => w.All("PlayerLevel").First(l => l.transform.parent.parent.name == nickname);
        static float F(object value) => Convert.ToSingle(value);
        /// <summary>The server's point that far ahead of a client's view, at the height of its player's body.</summary>
        dynamic Ahead(World viewer, float distance, float up = 0)
        {
            var f = viewer.All("UnityEngine.Camera").First(c => c.CompareTag("MainCamera")).transform.forward;
            var p = server.Body(viewer.Name).transform.position;
            return server.Vector(p.x + f.x * distance, p.y + up, p.z + f.z * distance);
        }
        /// <summary>One of the server's room spawners, moved ahead of a player, releases one enemy of a type (0 melee, 1 ranged).</summary>
        dynamic Release(World near, int type, float distance)
        {
            var spawner = server.All("Enemy_Spawner")[0];
            spawner.transform.position = Ahead(near, distance, -1);
            foreach (var (k, v) in new (string, object)[] { ("isEnemyRandomised", false), ("enemyType", type), ("isSpawnRateRandomised", false), ("spawnRate", 1),
                ("enemyAmount", 100), ("spawnInterval", 1000f), ("spawnTimer", 0f), ("isActivatedByPlayerPresence", false), ("isActive", true) }) World.SetField(spawner, k, v);
            spawner.enabled = true;
            World.Frames(2, All);
            spawner.enabled = false;
            return server.All("Enemy").Single();
        }
        /// <summary>Steps every world a frame at a time until the condition holds; returns the frames it took.</summary>
        int Frames(Func<bool> until, string what, int max = 1500)
        {
            int n = 0;
            for (; !until(); n++) { if (n == max) throw new TimeoutException(what); World.Frames(1, All); }
            return n;
        }

        [Fact]
        public void FireModesAmmoRegenerationSpreadAndBloom()
        {
            StartMatch();
            var weapon = Weapon(bob);
            Assert.Equal(4.5f, F(weapon.GetCurrentTotalAngle()), 3);       // 1.5 degrees, and 3 more at the full range
            bob.Do("hold Aim");
            World.Frames(2, All);
            Assert.Equal(1.8f, F(weapon.GetCurrentTotalAngle()), 3);       // aiming keeps 0.4 of it
            bob.Do("release Aim");

            bob.Do("press Attack");                                         // semi-automatic: one round a press
            World.Frames(20, All);
            Assert.Equal(29f, F(weapon.CurrentAmmo));
            Assert.Equal(29f / 30f, F(World.Field(bob.All("Player_UI_Manager").Single(), "ammoBar").fillAmount), 3);   // its HUD's bar
            bob.Do("press ChangeFireMode");
            World.Frames(2, All);
            Assert.Equal("Burst", Controller(bob).fireMode.ToString());
            bob.Do("press Attack");                                         // burst: three rounds a press
            World.Frames(40, All);
            Assert.Equal(26f, F(weapon.CurrentAmmo));
            bob.Do("press ChangeFireMode");
            World.Frames(2, All);
            Assert.Equal("Automatic", Controller(bob).fireMode.ToString());
            bob.Do("hold Attack");                                          // automatic: one round each 0.2 s while held
            int lastShot = 0;
            for (int i = 1; i <= 50; i++) { float before = F(weapon.CurrentAmmo); World.Frames(1, All); if (F(weapon.CurrentAmmo) < before) lastShot = i; }
            bob.Do("release Attack");
            float left = F(weapon.CurrentAmmo);
            Assert.Equal(21f, left);

            // Regeneration waits 1.5 s after the last round, then gives 10 rounds a second up to 30.
            int wait = 50 - lastShot + Frames(() => F(weapon.CurrentAmmo) > left, "regeneration");
            Assert.InRange(wait * 0.02f, 1.5f, 1.56f);
            Assert.InRange(Frames(() => F(weapon.CurrentAmmo) >= 30f, "ammo full") * 0.02f, 0.85f, 0.95f);

            // Bloom: chained shots widen the spread up to bloomMax (2.5), and it drains once firing stops.
            World.SetField(weapon, "fireRate", 0.02f);
            weapon.Debug_InfiniteAmmo = true;
            bob.Do("hold Attack");
            float bloom = 0, angle = 0;
            for (int i = 0; i < 150; i++) { World.Frames(1, All); bloom = Math.Max(bloom, F(weapon.CurrentBloom)); angle = Math.Max(angle, F(weapon.GetCurrentTotalAngle())); }
            bob.Do("release Attack");
            Assert.InRange(bloom, 2.3f, 2.5f);                              // sampled after the frame's drain (0.16)
            Assert.InRange(angle, 6.8f, 7f);
            World.Frames(20, All);
            Assert.Equal(0f, F(weapon.CurrentBloom));
        }

        [Fact]
        public void AShotIsResolvedByTheServerAndItsDamageShownOnEverySide()
        {
            StartMatch();
            server.Body("bob").transform.position = Ahead(alice, 5);
            World.Frames(30, All);
            alice.Do("hold Aim");
            alice.Do("press Attack");
            World.Until(() => bob.Saw("[ui] Health: 90%"), "bob's health bar", All);
            string hit = $"BroadcastHit : attacker_id={Health(server, "alice").DamageableID}, victim_id={Health(server, "bob").DamageableID}, damages=10, health=90";
            World.Until(() => server.Saw("Sending packet : [" + hit) && alice.Saw(hit) && bob.Saw(hit) && bob.Saw("Received packet : [BroadcastShot"), "the hit to all, the shot to the others", All);
            Assert.False(alice.Saw("Received packet : [BroadcastShot"));
            Assert.Equal(90f, F(Health(alice, "bob").GetHealth()));

            // The damage is the weapon's times the shooter's DAMAGE stat: +0.5 makes 15.
            server.All("PlayerStats").First(s => s.transform.parent.name == "alice").AddModifier(server.New("StatModifier", 3, 0.5f, 0));
            World.Frames(20, All);
            alice.Do("press Attack");
            World.Until(() => bob.Saw("[ui] Health: 75%") && alice.Saw("damages=15, health=75"), "a stronger hit", All);
        }

        [Fact]
        public void AnEnemyChasesAttacksIsShotDownEverywhereAndGivesItsKillerXP()
        {
            StartMatch();
            var enemy = Release(alice, 0, 8);
            var states = new List<string>();
            Frames(() => { states.Add(World.Field(enemy, "state").ToString()); return F(Health(server, "alice").GetHealth()) < 100; }, "melee hit");
            Assert.True(states.IndexOf("CHASE") >= 0 && states.IndexOf("CHASE") < states.IndexOf("ATTACK"), string.Join(",", states.Distinct()));
            World.Until(() => alice.Output.Any(l => l.StartsWith("[ui] Health: ") && l != "[ui] Health: 100%"), "alice's health bar", All);
            Assert.Single(alice.All("Enemy_Object"));
            Assert.Single(bob.All("Enemy_Object"));
            World.SetField(enemy, "damages", 1f);                           // alice outlives it, whatever its buff
            World.SetField(enemy, "expPointsAmount", 200f);                 // one level-up, whatever its buff
            enemy.transform.position = Ahead(alice, 2.5f, -1);              // where she looks (it roamed before it chased)

            alice.Do("press ChangeFireMode");
            World.Frames(2, All);
            alice.Do("press ChangeFireMode");
            World.Frames(2, All);
            alice.Do("hold Aim");
            alice.Do("hold Attack");
            // It is kept where she looks: it may chase another player, and the recoil lifts her aim off it.
            Frames(() => { enemy.transform.position = Ahead(alice, 2.5f, -1); return F(enemy.GetHealth()) <= 0; }, "enemy shot down");
            alice.Do("release Attack");
            Assert.Equal("DIE", World.Field(enemy, "state").ToString());
            Assert.True(alice.Saw("[ui] DamageText: 10") && bob.Saw("[ui] DamageText: 10"), "damage popups on the mirrors");
            World.Until(() => server.All("Enemy").Length + alice.All("Enemy_Object").Length + bob.All("Enemy_Object").Length == 0, "enemy removed", All);
            World.Until(() => F(World.Field(Level(alice, "alice"), "currentXP")) > 0, "XP on the killer's side", All);
            Assert.True(F(World.Field(Level(server, "alice"), "currentXP")) > 0);
            Assert.Equal(0f, F(World.Field(Level(bob, "bob"), "currentXP")));
            // Her level-up's stats (+5 HEALTH) read the same on the server, on her client and on bob's.
            float HealthStat(World w) { dynamic s = w.All("PlayerStats").First(p => p.transform.parent.name == "alice"); return F(s.GetValue((dynamic)Enum.ToObject(((object)s).GetType().Assembly.GetType("StatType"), 0))); }
            World.Until(() => HealthStat(bob) == 105f, "her stats on bob's side", All);
            World.Frames(20, All);
            Assert.Equal(new[] { 105f, 105f, 105f }, new[] { server, alice, bob }.Select(HealthStat));
        }

        [Fact]
        public void BotDeathsRespawnUntilTheZoneClosesThenAreFinal()
        {
            StartMatch();
            var enemy = Release(bob, 1, 6);                                 // a ranged enemy: its bullets hit bob
            World.SetField(Health(server, "bob"), "playerHealth", 16f);
            Frames(() => F(Health(server, "bob").GetHealth()) <= 0, "bob shot down");
            World.SetField(enemy, "isActive", false);
            World.Until(() => bob.Saw("[ui] Health: 0%") && bob.Saw("DiedByBot"), "bob dies", All);
            int frames = Frames(() => F(Health(server, "bob").GetHealth()) > 0 && F(Health(bob, "bob").GetHealth()) > 0, "respawn");
            Assert.InRange(frames * 0.02f, 4f, 6f);                         // the overlay, the texts, then 2 s
            World.Frames(10, All);                                          // the server's place, which the client's follows
            Assert.True(Math.Abs(F(bob.Body("bob").transform.position.z) - F(server.Body("bob").transform.position.z)) < 1);
            Assert.False(alice.Saw("[ui] AliveCount: 1"));

            // Once the zone starts closing, respawn is off on every side.
            foreach (var w in All) foreach (var zone in w.All("Zone_Manager")) World.SetField(zone, "prepPhaseTimer", 0.1f);
            World.Frames(20, All);
            Assert.All(All.SelectMany(w => w.All("Player_Health")), h => Assert.False((bool)World.Field(h, "canRespawn")));
            World.SetField(Health(server, "bob"), "playerHealth", 16f);
            World.SetField(enemy, "isActive", true);
            World.Until(() => server.Saw("Only one player is still standing."), "final death", All);
            World.Until(() => bob.Saw("[ui] ResultTitle: Defeat") && alice.Saw("[ui] ResultTitle: Victory") && alice.Saw("[ui] AliveCount: 1"), "loss, win and count", All);
        }

        [Fact]
        public void TwoPlayersInAPvPRoomLockItAndTheLastOneInsideUnlocksIt()
        {
            StartMatch();
            var room = server.All("PvP_Room_Enabler").First().transform.parent;   // a PvP room of the map (one medium room in two)
            string name = room.name;
            float x = room.position.x, y = room.position.y, z = room.position.z;
            void Move(string nickname, float dx, float dy = 1)
            {
                foreach (var w in new[] { server, worlds.First(c => c.Name == nickname) })
                    w.Body(nickname).transform.position = w.Vector(x + dx, y + dy, z);
            }
            // The room's fences ("PvP"), door springs and post-process, in a world.
            (string, string, bool) State(World w)
            {
                var e = w.All("PvP_Room_Enabler").First(p => p.transform.parent.name == name);
                var fences = w.All("UnityEngine.Animator").Where(a => a.transform.parent == e.transform.Find("Fences")).Select(a => (bool)a.GetBool("PvP"));
                var springs = w.All("UnityEngine.HingeJoint").Where(j => j.transform.parent.parent == e.transform.Find("Doors")).Select(j => (float)j.spring.spring);
                return (string.Join(",", fences), string.Join(",", springs), (bool)World.Field(e, "postProcess").activeSelf);
            }
            bool Respawns(World w, string nickname) => (bool)World.Field(Health(w, nickname), "canRespawn");

            // Above the room first, out of any room that a player stood in: a lone player leaving a PvP room ends its music.
            Move("alice", -3, 50);
            Move("bob", 3, 50);
            World.Frames(20, All);
            Move("alice", -3);
            World.Frames(20, All);
            Assert.Equal(("False,False", "0,0,0,0", false), State(server));   // one player: no fight
            Move("bob", 3);
            World.Until(() => alice.Saw("[ui] NowPlaying: Battle") && bob.Saw("[ui] NowPlaying: Battle"), "PvP music", All);
            foreach (var w in All)
            {
                Assert.Equal(("True,True", "200,200,200,200", true), State(w));
                Assert.False(Respawns(w, "alice") || Respawns(w, "bob"));
            }
            int mark = alice.Output.Count;
            Move("bob", 40);   // out of the room
            World.Until(() => alice.Saw("[ui] NowPlaying: InGame3", mark), "PvP over", All);
            Assert.Equal(("False,False", "10,10,10,10", false), State(alice));
            Assert.True(Respawns(alice, "alice") && Respawns(alice, "bob"));   // the one left inside, and the one who walked out
        }

        [Fact]
        public void APlayerKillIsFinalAndTheDeadSpectateThenLeave()
        {
            var carol = new World("client", "carol");
            worlds.Add(carol);
            carol.Connect("carol", All);
            carol.Do("click Refresh");
            carol.Join("Arena", alice, All);
            StartMatch();
            server.Body("bob").transform.position = Ahead(alice, 5);
            World.Frames(30, All);
            alice.Do("press ChangeFireMode");
            World.Frames(2, All);
            alice.Do("press ChangeFireMode");
            alice.Do("hold Aim");
            alice.Do("hold Attack");
            World.Until(() => server.Saw("Sending packet : [BroadcastKill"), "bob killed", All);
            alice.Do("release Attack");
            World.Until(() => All.Skip(1).All(w => w.Saw("[ui] AliveCount: 2") && w.Saw("[ui] Alert: <u>bob</u> was eliminated.")), "kill broadcast", All);
            World.Until(() => alice.Saw("[ui] KilledPlayer: bob") && bob.Saw("[ui] ResultTitle: Defeat"), "kill feed and loss", All);

            int mark = bob.Output.Count;
            bob.Do("click StartSpectate");
            World.Frames(2, All);
            bob.Do("click NextPlayer");
            World.Frames(2, All);
            bob.Do("click PreviousPlayer");
            World.Frames(2, All);
            var shown = bob.Output.Skip(mark).Where(l => l.StartsWith("[ui] SpectatedPlayer: ")).Select(l => l[22..]).ToArray();
            Assert.Equal(new[] { "alice", "carol", "alice" }, shown);

            bob.Do("click LeaveGame");
            Frames(() => server.Saw($"Player removed from lobby : [id={bob.Id}]"), "bob leaves", 100);
            World.Frames(50, All);
            Assert.False(new[] { server, alice, carol }.Any(w => w.Saw("Ending the game")));   // alice and carol play on, on every side
        }
    }
}
