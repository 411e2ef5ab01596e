using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;

using LiteNetLib;
using LiteNetLib.Utils;

using Online.Server;
using Online.Shared.Game;
using Online.Shared.Networking;
using Online.Shared.Utils;

using UnityEngine;

namespace Online.Server
{
    public class NetworkPeer
    {
        private const float DELAY_THRESHOLD = 10f; // 10 seconds to "forget" a ping if the peer can't give it back

        private NetPeer peer;
        private Player player;
        private PeerState state;

        private Dictionary<byte, Stopwatch> pings; // List of the pings ever sent to this client
        private byte nextPingID;
        private int ping; // Current ping of this client

        public NetworkPeer(int _id, NetPeer _peer)
        {
            peer = _peer;
            player = new(peer, _id, "UNKNOWN_PLAYER");
            state = PeerState.DISCONNECTED;

            // Ping
            pings = new();
            nextPingID = 0;
            ping = -1;
        }

        public void SendPing()
        {
            // IDs wrap after 255. An ID still unanswered when it comes round again is replaced.
            byte id = nextPingID++;
            Stopwatch t = new();   // The stopwatch is used to measure time elapsed since last sent packet
            pings[id] = t;

            NetDataWriter writer = new();
            writer.Put((byte) ServerPacketType.Ping);
            writer.Put(id);
            // Sends the last measured ping back to the client, which is -1 until the first reply.
            writer.Put(ping);

            // Started just before sending, so packet building is not counted.
            t.Start();                  // Stopwatch gets started
            player.GetPeer().Send(writer, DeliveryMethod.Unreliable);           // Packet is sent
            Logs.WritePacketSending(Logs.IMPORTANCE_LEVEL.LOW, string.Format("{0}_{1}", "PLAYER", player.GetID()), ServerPacketType.Ping, writer);
        }

        public void ComputePing(byte _id)
        {
            // Unknown IDs (late, expired or repeated replies) are ignored, but the cleanup below
            // still runs.
            if (pings.TryGetValue(_id, out Stopwatch t))
            {
                t.Stop();                                                                   // Stopwatch is stopped
                // Elapsed ticks converted to milliseconds.
                ping = (int) ((t.ElapsedTicks * 1000.0) / Stopwatch.Frequency);        // Ping is computed
                pings.Remove(_id);
            }

            // Scan for old, unanswered pings
            List<byte> pings2Erase = new List<byte>();
            foreach (KeyValuePair<byte, Stopwatch> pair in pings)
            {
                if (pair.Value.Elapsed.TotalSeconds >= DELAY_THRESHOLD)
                {
                    pings2Erase.Add(pair.Key);
                }
            }

            // Erase
            foreach (byte i in pings2Erase)
            {
                pings.Remove(i);
            }
        }

        public int GetID() => player.GetID();
        public NetPeer GetPeer() => peer;
        public Player GetPlayer() => player;
        public PeerState GetState() => state;
        public void SetState(PeerState _newState) => state = _newState;
    }
}
