/*
 * Runs a loopback server World and two client Worlds and drives the clients with typed commands
 * ("click", "type", "press", "quit"). World.Until steps the worlds it is given until its condition
 * holds, and the conditions read each world's Output lines, many of them "[ui]" lines.
 * Output.Count is taken as a mark before some actions and passed to Saw, so that the wait looks
 * only at lines written after that action. A wait that names only some worlds keeps the rest
 * frozen, and the tests use that to make a peer stop answering.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Game.Tests
{
    /// <summary>The lobby jobs from the start, with one server and two clients on loopback, driven by typed commands.</summary>
    public class LobbyJobTests : IDisposable
    {
        readonly World server = new("server", "server");
        readonly World alice = new("client", "alice");
        readonly World bob = new("client", "bob");
        World[] All => new[] { server, alice, bob };

        /// <summary>
        /// The server address is set before any client connects, and each test starts only once the
        /// server reports that it is listening.
        /// </summary>
        public LobbyJobTests()
        {
            Environment.SetEnvironmentVariable("SERVER_ADDRESS", "127.0.0.1");
            World.Until(() => server.Saw("Server started : [port=7777]"), "server start", server);
        }
        public void Dispose() { foreach (var w in All) w.Dispose(); }

        /// <summary>
        /// All worlds step during the connection, so the server answers while the client waits.
        /// </summary>
        void Connect(World w, string nickname) => w.Connect(nickname, All);

        [Fact]
        public void ConnectIntroduceAndDisconnect()
        {
            alice.Do("click Online");
            alice.Step();
            // A nickname made only of spaces must be refused before any connection is made.
            alice.Do("type Nickname  ");
            World.Until(() => alice.Saw("[ui] ErrorPopupTitle: Invalid nickname"), "empty nickname refused", All);
            Connect(alice, "alice");
            // The first player the server welcomes gets id 0.
            Assert.True(alice.Saw("Received packet : [WelcomePlayer : id=0]"));
            World.Until(() => alice.Saw("[ui] Ping: "), "ping shown", All);
            alice.Do("press Escape");   // connected, out of a game: no pause menu
            World.Frames(2, All);
            Assert.False(alice.Saw("[ui] PauseTitle"));
            alice.Do("click Disconnect");
            World.Until(() => server.Saw("Client disconnected"), "disconnect", All);
            // A connection dropped while still pending does not stop the next one.
            alice.Do("click Connect");
            alice.Do("click Disconnect");
            alice.Do("click Connect");
            // Two "Connected to server" lines are needed: one from the first connection and one
            // from the reconnect after the dropped pending connection.
            World.Until(() => alice.Output.Count(l => l.Contains("Connected to server")) == 2, "connects again", All);
            // The saved nickname is introduced again on the next run's connection.
            string prefs = Path.Combine(Path.GetTempPath(), $"prefs-again-{Guid.NewGuid():N}.txt");
            // Both worlds share one prefs file. The first one saves the nickname "carol" and quits
            // when its using block ends.
            using (var first = new World("client", "first", prefs))
            {
                Connect(first, "carol");
                first.Do("quit");
            }
            // The second run clicks Connect without typing a nickname. A second "Introduce :
            // nickname=carol" on the server proves that the saved nickname was sent.
            using var again = new World("client", "again", prefs);
            again.Do("click Online");
            again.Step();
            again.Do("click Connect");
            World.Until(() => server.Output.Count(l => l.Contains("Introduce : nickname=carol")) == 2, "nickname sent again", server, again);
        }

        [Fact]
        public void CreateJoinChatColourPromoteKickAndLeave()
        {
            Connect(alice, "alice");
            Connect(bob, "bob");
            alice.Do("type LobbyName Fun");
            // A capacity that is not a number is refused by the client.
            alice.Do("type LobbyCapacity x");
            alice.Do("click Create");
            World.Until(() => alice.Saw("[ui] ErrorPopupTitle: Invalid lobby capacity"), "bad capacity refused", All);
            alice.Do("type LobbyCapacity 2");
            alice.Do("click Create");
            // Creating the lobby shows alice in its player rows and the lobby in bob's list.
            World.Until(() => alice.Saw("[ui] RowPlayerName: alice") && bob.Saw("[ui] RowLobbyName: Fun"), "lobby listed", All);

            bob.Do("type LobbyName Fun");
            bob.Do("type LobbyCapacity 3");
            bob.Do("click Create");
            // A lobby name that is already taken is refused even when the capacity differs.
            World.Until(() => bob.Saw("[ui] ErrorPopupMessage: The name 'Fun' is already taken"), "taken name refused", All);

            bob.Do("click Fun/Join");
            // Capacity 2 with two players shows "02/02".
            World.Until(() => alice.Saw("[ui] RowPlayerName: bob") && bob.Saw("[ui] CurrentLobbyCapacityText: 02/02"), "bob joins", All);

            bob.Do("type ChatInput hi alice");
            World.Until(() => alice.Saw("[ui] ChatMessage: hi alice"), "chat reaches alice", All);
            // A message shows the chat for a while only: alice did not select the input.
            World.Until(() => !(bool)((dynamic)World.Field(alice.All("Online.Client.UI.ChatManager")[0], "chatScrollRect")).gameObject.activeSelf, "chat hides again", All);

            // Taken colours' pickers do not answer: the first free one is sent.
            alice.Do("click CurrentColour");
            foreach (var colour in new[] { "Red", "Orange", "Yellow", "Green" }) alice.Do($"click {colour}_picker");
            // bob learns of the change through a lobby update carrying nb_players=2.
            World.Until(() => bob.Saw("[ui] ChatMessage: hi alice") && bob.Saw("nb_players=2"), "colour change reaches bob", All);
            Assert.Contains(server.Output, l => l.Contains("ChangeColour : new="));

            // alice is captain because she created the lobby. Promoting bob makes player id 1
            // captain on both clients.
            alice.Do("click bob/Promote");
            // bob's own client must know he is captain before his Kick buttons answer.
            World.Until(() => alice.Saw("LobbyCaptainChanged : lobby_id=0, player_id=1") && bob.Saw("LobbyCaptainChanged : lobby_id=0, player_id=1"), "promote", All);
            int mark = alice.Output.Count;
            bob.Do("click alice/Kick");
            // The kicked player is back at the lobby list (its creation panel shows again).
            World.Until(() => bob.Saw("[ui] CurrentLobbyCapacityText: 01/02") && alice.Saw("[ui] LobbyNameText: Fun", mark), "kick", All);
            mark = alice.Output.Count;
            alice.Do("click Refresh");
            World.Until(() => alice.Saw("[ui] RowLobbyName: Fun", mark), "list refreshed", All);
            World.Run(0.1f, All);
            mark = alice.Output.Count;
            alice.Do("click Fun/Join");
            // The kick is remembered, so rejoining the same lobby is refused with the "kicked"
            // message.
            World.Until(() => alice.Saw("[ui] ErrorPopupMessage: You have been kicked", mark), "kicked player refused", All);

            bob.Do("click Leave");
            // bob is the last one in the lobby, so his leaving makes the server mark it empty.
            World.Until(() => server.Saw("marked empty"), "leave empties the lobby", All);
        }

        [Fact]
        public void APlayerJoinsWhenNoColourIsLeft()
        {
            Connect(alice, "alice");
            Connect(bob, "bob");
            alice.Do("type LobbyName Full");
            alice.Do("type LobbyCapacity 2");
            alice.Do("click Create");
            World.Until(() => alice.Saw("[ui] RowPlayerName: alice"), "lobby created", All);
            // The mask 0xFFF sets the twelve low bits.
            server.All("Online.Shared.Game.LobbyObject")[0].GetData().UpdateMask((ushort)0xFFF);   // all twelve colours taken
            bob.Join("Full", alice, All);
            // Colour index -1 means the player joined with no colour.
            Assert.Equal(-1, (int)bob.All("Online.Shared.Game.LobbyObject")[0].GetData().GetPlayer(int.Parse(bob.Id)).GetColourIndex());
        }

        [Fact]
        public void PingsGoOnAfterAPeerLeftUnansweredForAWhile()
        {
            Connect(bob, "bob");
            Connect(alice, "alice");
            // bob's program stops answering (his connection stays up) for more than 256 pings, one each 50 frames.
            for (int i = 0; i < 260 * 50; i++) server.Step();
            alice.Do("type LobbyName Quiet");
            alice.Do("type LobbyCapacity 2");
            alice.Do("click Create");
            // bob stays frozen. The lobby jobs must still run with only alice answering.
            World.Until(() => alice.Saw("[ui] RowPlayerName: alice"), "lobby created", server, alice);
            alice.Do("click Leave");
            World.Until(() => server.Saw("removed after being empty for too long"), "the empty lobby is removed", server, alice);
        }
    }
}
