/*
 * Builds Lobby objects directly with a colour table of C0, C1 and so on, then checks the capacity
 * limit, the kick list and the colour bitmask, in which bit i is set while colour i is taken.
 */
using System;
using System.Collections.Generic;
using Online.Shared.Game;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The lobby rules that joining, kicking and colours rest on.</summary>
    public class LobbyTests
    {
        /// <summary>
        /// The colour keys run from 0 to colours − 1, and the lobby's other constructor arguments
        /// are fixed.
        /// </summary>
        static Lobby NewLobby(uint capacity, int colours = 3)
        {
            var table = new Dictionary<int, Tuple<Color, string>>();
            for (int i = 0; i < colours; i++) table[i] = Tuple.Create(new Color(i, 0, 0), "C" + i);
            return new Lobby("1", "Room", 1, capacity, table);
        }

        [Fact]
        public void FullLobbyAndKickedPlayerAreRefused()
        {
            var lobby = NewLobby(2);
            Assert.True(lobby.AddPlayer(new Player(1, "a"), true));
            Assert.True(lobby.AddPlayer(new Player(2, "b"), true));
            Assert.False(lobby.AddPlayer(new Player(3, "c"), true));

            Assert.True(lobby.KickPlayer(2));
            // There is a free place now, yet id 2 is refused because it was kicked. Id 3 is
            // accepted right after.
            Assert.False(lobby.AddPlayer(new Player(2, "b"), true));
            Assert.True(lobby.AddPlayer(new Player(3, "c"), true));
        }

        [Fact]
        public void ColoursAreTakenOnceAndFreedOnLeave()
        {
            // Two colours for three places: the two players take both bits, so the mask is 0b11.
            var lobby = NewLobby(3, 2);
            var a = new Player(1, "a");
            var b = new Player(2, "b");
            lobby.AddPlayer(a, true);
            lobby.AddPlayer(b, true);
            Assert.NotEqual(a.GetColourIndex(), b.GetColourIndex());
            Assert.Equal(0b11, lobby.GetColoursMask());

            // A taken colour is refused: the player is left with no colour, and the one it had is free again.
            int old = a.GetColourIndex();
            lobby.UpdateColours(b.GetColourIndex(), old, a.GetID());
            Assert.Equal(-1, a.GetColourIndex());
            Assert.Equal(0, lobby.GetColoursMask() & (1 << old));

            lobby.RemovePlayer(b);
            // Removing b clears its colour's bit in the mask.
            Assert.Equal(0, lobby.GetColoursMask() & (1 << b.GetColourIndex()));
        }
    }
}
