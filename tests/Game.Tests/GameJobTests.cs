using System;
using System.Linq;
using Xunit;

namespace Game.Tests
{
    /// <summary>The match from the start: one server and two clients in one lobby.</summary>
    public class GameJobTests : IDisposable
    {
        readonly World server = new("server", "server");
        readonly World alice = new("client", "alice");
        readonly World bob = new("client", "bob");
        World[] All => new[] { server, alice, bob };

        public GameJobTests()
        {
            Environment.SetEnvironmentVariable("SERVER_ADDRESS", "127.0.0.1");
            World.Lobby("Arena", 2, server, new[] { alice, bob }, All);
        }

        /// <summary>The captain starts the match (the other's start button does not answer); the worlds given step on.</summary>
        void StartMatch(params World[] stepping)
        {
            bob.Do("click Start");
            alice.Do("click Start");
            World.Until(() => server.Saw("Sending packet : [InitiateGame"), "game start", All);
            if (!enemies) foreach (var spawner in server.All("Enemy_Spawner")) spawner.enabled = false;
            World.Until(() => server.Saw("Every player is ready to play !"), "ready check", stepping);
        }
        /// <summary>The match jobs other than the enemies' run without them.</summary>
        protected virtual bool enemies => false;
        public void Dispose() { foreach (var w in All) w.Dispose(); }

        static string Rooms(World w) =>
            string.Join(";", ((System.Collections.IEnumerable)w.All("Dungeon_Bootstrap")[0].GetDungeonContext().roomsGo).Cast<dynamic>().Select(r => (string)(r.name + r.transform.position.ToString())));

        [Fact]
        public void StartBuildsTheSameDungeonAndSpawnsOnEverySide()
        {
            StartMatch(All);
            Assert.Single(server.Output, l => l.Contains("Received packet : [StartGame"));
            Assert.NotEmpty(Rooms(server));
            Assert.Equal(Rooms(server), Rooms(alice));
            Assert.Equal(Rooms(server), Rooms(bob));
            string Spawn(World w, string who) => w.Output.First(l => l.Contains($"Spawning {who}")).Split("pos=")[1];
            Assert.Equal(Spawn(server, "'alice'"), Spawn(alice, "client"));
            Assert.Equal(Spawn(server, "'bob'"), Spawn(bob, "client"));
            Assert.Equal(Spawn(server, "'alice'"), Spawn(bob, "'alice'"));

            // Leaving the running game (the pause menu's Leave) returns to the lobby list.
            int mark = alice.Output.Count;
            alice.Do("press Escape");
            World.Frames(2, All);
            alice.Do("click Leave");
            World.Until(() => server.Saw($"Player removed from lobby : [id={alice.Id}]") && alice.Saw("[ui] LobbyNameText: Arena", mark), "left the game", All);
        }

        [Fact]
        public void APlayerNotReadyInTimeIsRemoved()
        {
            // bob's program stops answering once the match is asked for: alice alone is ready.
            alice.Do("click Start");
            World.Until(() => server.Saw("Sending packet : [InitiateGame"), "game start", server, alice);
            foreach (var spawner in server.All("Enemy_Spawner")) spawner.enabled = false;
            World.Frames(3100, server, alice);
            Assert.Contains(server.Output, l => l.Contains($"Player '{bob.Id}' was not ready on time."));
            Assert.Contains(server.Output, l => l.Contains("Every player is ready to play !"));
            // Gone from the match too: no body, and alice alone among the living.
            Assert.DoesNotContain(server.All("Online.Shared.Game.PlayerObject"), p => p.transform.parent.name == "bob");
            Assert.Equal(1, (int)World.Field(server.All("Online.Shared.Game.LobbyObject")[0], "alivePlayers"));
        }

        [Fact]
        public void MovementZoneDamageAndGameEnd()
        {
            StartMatch(All);
            Assert.Equal(2, ((System.Collections.ICollection)World.Field(server.All("Zone_Manager")[0], "players")).Count);   // the zone knows the players
            float start = server.Body("alice").transform.position.z;
            alice.Do("hold Move 0 1");
            World.Frames(50, All);
            alice.Do("release Move");
            World.Frames(50, All);
            Assert.True(server.Body("alice").transform.position.z > start + 1, "inputs move the server's player");
            Assert.True(Math.Abs(bob.Body("alice").transform.position.z - server.Body("alice").transform.position.z) < 1, "snapshots move it on the other client");
            Assert.True(Math.Abs(alice.Body("alice").transform.position.z - server.Body("alice").transform.position.z) < 1, "the local prediction follows the server");

            // A dash's cooldown (2 s) runs on the server's clock, here with half the client's frame rate.
            alice.Do("hold Move 0 1");
            alice.Do("press Dash");
            World.Frames(3, All);
            alice.Do("release Move");
            var dasher = server.Body("alice");
            Assert.Equal(2, (int)World.Field(dasher, "dashDecrementIteration"));
            for (int i = 0; i < 55; i++) { server.Step(0.04f); World.Frames(2, alice, bob); }
            Assert.Equal(1, (int)World.Field(dasher, "dashDecrementIteration"));

            // Outside the zone bob takes its damage, reported to the server and broadcast.
            var bobBody = server.Body("bob");
            bobBody.transform.position = bobBody.transform.position + server.Vector(5000, 0, 0);
            World.Until(() => alice.Saw("BroadcastHit : attacker_id=2147483647, victim_id=16777217"), "zone damage broadcast", All);
            World.Frames(100, All);
            Assert.DoesNotContain(server.Output, l => l.Contains("BroadcastHit : attacker_id=2147483647, victim_id=16777216"));

            // The zone's death is final: the last one standing wins and the ended lobby goes away.
            World.SetField(bob.All("Zone_Manager")[0], "zoneDamage", 50f);
            World.Until(() => server.Saw("Only one player is still standing. Ending the game."), "game end", All);
            // The winner dies too, right after the end: the game is not ended again, and the ended lobby goes away.
            foreach (var w in new[] { server, alice }) w.Body("alice").transform.position = w.Body("alice").transform.position + w.Vector(5000, 0, 0);
            World.SetField(alice.All("Zone_Manager")[0], "zoneDamage", 1000f);
            World.Until(() => alice.Saw("[ui] ResultTitle: Victory") && bob.Saw("[ui] ResultTitle: Defeat"), "win and loss panels", All);
            World.Until(() => server.Saw("Lobby 'LOBBY_Arena_0' removed after being empty for too long."), "ended lobby removed", All);
            Assert.Single(server.Output, l => l.Contains("Only one player is still standing."));
            // Leaving the ended game afterwards still returns to the lobby list.
            bob.Do("click LeaveGame");
            World.Until(() => bob.All("Online.Client.NetworkClient")[0].GetState().ToString() == "CONNECTED", "left the ended game", All);
        }
    }
}
