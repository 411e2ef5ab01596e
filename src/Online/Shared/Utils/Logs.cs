/*
 * Writes timestamped debug lines to the Unity console when their level reaches a global threshold,
 * and turns network packets into readable text for those lines. Packet logging copies the bytes of
 * a reader or writer into a fresh NetDataReader, rewinds it and reads the leading packet-type
 * byte. When that byte equals the type the caller expected, it reads each field in the order that
 * packet carries it. The threshold in importance is shared by every caller, and at MUTE the packet
 * helpers skip the copy and the parse altogether.
 */
using LiteNetLib.Utils;
using Online.Shared.Networking;
using System;
using UnityEngine.Profiling;

namespace Online.Shared.Utils
{
    public static class Logs
    {
        public enum IMPORTANCE_LEVEL
        {
            /// <summary>
            /// Values rise with severity because WriteLog compares them numerically; MUTE sits
            /// above HIGH, so a threshold of MUTE suppresses every LOW, MEDIUM and HIGH message.
            /// </summary>
            LOW = 0, MEDIUM = 1, HIGH = 2, MUTE = 3
        }

        /// <summary>
        /// Process-wide threshold read on every call; with the default HIGH, only HIGH messages, or
        /// any written at MUTE, reach the console.
        /// </summary>
        public static IMPORTANCE_LEVEL importance = IMPORTANCE_LEVEL.HIGH;
        public static void WriteLog(IMPORTANCE_LEVEL _lvl, string _tag, string _log, params object[] _args)
        {
            // A line is the timestamp, then the bracketed tag left-aligned in a 10-character
            // column, then the message; for tag ID the column holds "[ID]" plus six spaces, and a
            // longer tag simply widens it. The message goes through string.Format, so braces in
            // _log must be placeholders matching _args.
            if (_lvl >= importance) UnityEngine.Debug.Log($"{DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss")} - {$"[{_tag}]",-10} - {string.Format(_log, _args)}");
        }

        public static void SetImportanceLevel(IMPORTANCE_LEVEL _lvl)
        {
            // Takes effect for all callers at once, including the MUTE checks in the packet
            // helpers below.
            importance = _lvl;
        }

        public static void WritePacketReception(IMPORTANCE_LEVEL _lvl, string _tag, ClientPacketType _desiredPacketType, NetDataReader _reader)
        {
            // The MUTE check avoids copying and parsing when nothing can print; at other
            // thresholds the description is built before WriteLog decides whether to show it.
            // Parsing runs on a clone, so the caller's reader keeps its position for its own
            // reads.
            if (importance != IMPORTANCE_LEVEL.MUTE) WriteLog(_lvl, _tag, "Received packet : [{0}]", GetPacketDescription(_desiredPacketType, CloneData(_reader)));
        }

        public static void WritePacketReception(IMPORTANCE_LEVEL _lvl, string _tag, ServerPacketType _desiredPacketType, NetDataReader _reader)
        {
            if (importance != IMPORTANCE_LEVEL.MUTE) WriteLog(_lvl, _tag, "Received packet : [{0}]", GetPacketDescription(_desiredPacketType, CloneData(_reader)));
        }
        public static void WritePacketSending(IMPORTANCE_LEVEL _lvl, string _tag, ClientPacketType _desiredPacketType, NetDataWriter _writer)
        {
            // Sending goes through the private writer overload, which first copies the written
            // bytes into a reader.
            if (importance != IMPORTANCE_LEVEL.MUTE) WriteLog(_lvl, _tag, "Sending packet : [{0}]", GetPacketDescription(_desiredPacketType, _writer));
        }

        public static void WritePacketSending(IMPORTANCE_LEVEL _lvl, string _tag, ServerPacketType _desiredPacketType, NetDataWriter _writer)
        {
            if (importance != IMPORTANCE_LEVEL.MUTE) WriteLog(_lvl, _tag, "Sending packet : [{0}]", GetPacketDescription(_desiredPacketType, _writer));
        }

        /// <summary>
        /// Expects the packet's first byte to be its type. Interpolation holes are evaluated left
        /// to right, so the Get calls in each case must follow the order the packet writes its
        /// fields. For ChangeColour holding ints 3 then 1, the text is "ChangeColour : new=3,
        /// old=1". Cases marked null carry no payload to show, and a type with no case yields only
        /// its name and a colon.
        /// </summary>
        public static string GetPacketDescription(ClientPacketType _desiredPacketType, NetDataReader _descReader)
        {
            string _desc = "";
            // Rewinding to zero makes the result independent of how far the reader had already
            // been read.
            _descReader.SetPosition(0);
            ClientPacketType _type = (ClientPacketType)_descReader.GetByte();
            if (_type == _desiredPacketType)
            {
                _desc += $"{_type.ToString()} : ";
                switch (_type)
                {
                    case ClientPacketType.SendSettings:
                        _desc += $"mouse_sensitivity={_descReader.GetFloat()}";
                        break;
                    case ClientPacketType.Introduce:
                        _desc += $"nickname={_descReader.GetString()}";
                        break;
                    case ClientPacketType.CreateLobby:
                        _desc += $"name={_descReader.GetString()}, capacity={_descReader.GetUInt()}";
                        break;
                    case ClientPacketType.JoinLobby:
                        _desc += $"id={_descReader.GetString()}";
                        break;
                    case ClientPacketType.RequestLobbiesList:
                        _desc += $"null";
                        break;
                    case ClientPacketType.LeaveLobby:
                        _desc += $"null";
                        break;
                    case ClientPacketType.PromoteCaptain:
                        _desc += $"id={_descReader.GetInt()}";
                        break;
                    case ClientPacketType.KickPlayer:
                        _desc += $"id={_descReader.GetInt()}";
                        break;
                    case ClientPacketType.ChangeColour:
                        _desc += $"new={_descReader.GetInt()}, old={_descReader.GetInt()}";
                        break;
                    case ClientPacketType.StartGame:
                        _desc += $"null";
                        break;
                    case ClientPacketType.SendReady:
                        _desc += $"null";
                        break;
                    case ClientPacketType.SendInGameInputs:
                        // Floats formatted with 0.00 are rounded to two decimals, so 0.456 prints
                        // as 0.46; values joined by a slash are two consecutive reads for the same
                        // field.
                        _desc += $"xz=({_descReader.GetFloat():0.00},{_descReader.GetFloat():0.00}), jump={_descReader.GetBool()}/{_descReader.GetBool()}, grounded={_descReader.GetBool()}, dash={_descReader.GetBool()}/{_descReader.GetBool()}, run={_descReader.GetBool()}/{_descReader.GetBool()}, crouch={_descReader.GetBool()}/{_descReader.GetBool()}, view=({_descReader.GetFloat():0.00},{_descReader.GetFloat():0.00},{_descReader.GetFloat():0.00},{_descReader.GetFloat():0.00}), time={_descReader.GetFloat():0.00}/{_descReader.GetFloat():0.00}, buffer={_descReader.GetInt()}";
                        break;
                    case ClientPacketType.SendShoot:
                        _desc += $"pos=({_descReader.GetFloat():0.00},{_descReader.GetFloat():0.00},{_descReader.GetFloat():0.00}), dir=({_descReader.GetFloat():0.00},{_descReader.GetFloat():0.00},{_descReader.GetFloat():0.00})";
                        break;
                    case ClientPacketType.SendLoot:
                        _desc += $"null";
                        break;
                    case ClientPacketType.SendChat:
                        _desc += $"message={_descReader.GetString()}";
                        break;
                    case ClientPacketType.GetZoneDamages:
                        _desc += $"damages={_descReader.GetFloat()}";
                        break;
                    case ClientPacketType.Ping:
                        _desc += $"ping_id={_descReader.GetByte()}";
                        break;
                }
            }
            else
            {
                // On a mismatch nothing past the type byte is read; a byte with no named member
                // prints as its number through the enum's ToString.
                _desc = $"PACKET TYPE MISMATCH - (given={_type.ToString()} != desired={_desiredPacketType.ToString()})";
            }
            return _desc;
        }

        private static string GetPacketDescription(ClientPacketType _desiredPacketType, NetDataWriter _writer)
        {
            // Copying the writer's bytes into a reader lets the same parsing code serve both
            // received and sent packets.
            return GetPacketDescription(_desiredPacketType, CloneData(_writer));
        }

        /// <summary>
        /// Same scheme as the client parser, applied to server packet types: type byte first, then
        /// fields in written order.
        /// </summary>
        private static string GetPacketDescription(ServerPacketType _desiredPacketType, NetDataReader _descReader)
        {
            string _desc = "";
            _descReader.SetPosition(0);
            ServerPacketType _type = (ServerPacketType)_descReader.GetByte();
            if (_type == _desiredPacketType)
            {
                _desc += $"{_type.ToString()} : ";
                switch (_type)
                {
                    case ServerPacketType.WelcomePlayer:
                        _desc += $"id={_descReader.GetInt()}";
                        break;
                    case ServerPacketType.SendLobbiesList:
                        // List and snapshot packets show only their leading count, not the entries
                        // that follow it.
                        _desc += $"nb_lobbies={_descReader.GetInt()}";
                        break;
                    case ServerPacketType.PlayerJoinedLobby:
                        // The colour is read as an int index followed by three floats, each
                        // rounded to two decimals.
                        _desc += $"lobby_id={_descReader.GetString()}, player_id={_descReader.GetInt()}, player_nickname={_descReader.GetString()}, colour=(n{_descReader.GetInt()} - ({_descReader.GetFloat():0.00},{_descReader.GetFloat():0.00},{_descReader.GetFloat():0.00})";
                        break;
                    case ServerPacketType.SendLobbyData:
                        // The colour mask is shown as 16 binary digits padded with leading zeros,
                        // so a mask of 5 prints as 0000000000000101.
                        _desc += $"lobby_id={_descReader.GetString()}, lobby_name={_descReader.GetString()}, lobby_captain={_descReader.GetInt()}, lobby_players_count={_descReader.GetInt()}, lobby_capacity={_descReader.GetUInt()}, nb_colours={_descReader.GetInt()}, colour_mask={Convert.ToString(_descReader.GetUShort(), 2).PadLeft(16, '0')}";
                        break;
                    case ServerPacketType.PlayerLeftLobby:
                        _desc += $"lobby_id={_descReader.GetString()}, player_id={_descReader.GetInt()}";
                        break;
                    case ServerPacketType.LobbyCaptainChanged:
                        _desc += $"lobby_id={_descReader.GetString()}, player_id={_descReader.GetInt()}";
                        break;
                    case ServerPacketType.InitiateGame:
                        _desc += $"lobby_id={_descReader.GetString()}, seed={_descReader.GetInt()}, player_count={_descReader.GetInt()}, room_count={_descReader.GetInt()}";
                        break;
                    case ServerPacketType.UpdateColourPicker:
                        _desc += $"lobby_id={_descReader.GetString()}, mask={Convert.ToString(_descReader.GetUShort(), 2).PadLeft(16, '0')}";
                        break;
                    case ServerPacketType.SetPlayersColour:
                        _desc += $"nb_players={_descReader.GetInt()}";
                        break;
                    case ServerPacketType.SendInGameSnapshot:
                        _desc += $"nb_players={_descReader.GetInt()}";
                        break;
                    case ServerPacketType.SendEnemiesSnapshot:
                        _desc += $"nb_enemies={_descReader.GetInt()}";
                        break;
                    case ServerPacketType.BroadcastShot:
                        _desc += $"player_id={_descReader.GetInt()}, origin=({_descReader.GetFloat():0.00}, {_descReader.GetFloat():0.00}, {_descReader.GetFloat():0.00}),  dir=({_descReader.GetFloat():0.00}, {_descReader.GetFloat():0.00}, {_descReader.GetFloat():0.00})";
                        break;
                    case ServerPacketType.BroadcastHit:
                        // Damages and health use the default float format, while the direction is
                        // rounded to two decimals.
                        _desc += $"attacker_id={_descReader.GetInt()}, victim_id={_descReader.GetInt()}, damages={_descReader.GetFloat()}, health={_descReader.GetFloat()}, dir=({_descReader.GetFloat():0.00}, {_descReader.GetFloat():0.00}, {_descReader.GetFloat():0.00})";
                        break;
                    case ServerPacketType.BroadcastKill:
                        _desc += $"victim_id={_descReader.GetInt()}, victim_damageable_id={_descReader.GetInt()}, killer_damageable_id={_descReader.GetInt()}";
                        break;
                    case ServerPacketType.BroadcastLoot:
                        _desc += $"null";
                        break;
                    case ServerPacketType.UpdateStat:
                        _desc += $"player_id={_descReader.GetInt()}, stat={_descReader.GetInt()}, value={_descReader.GetFloat()}, modifier={_descReader.GetInt()}";
                        break;
                    case ServerPacketType.UpdateXP:
                        _desc += $"player_id={_descReader.GetInt()}, value={_descReader.GetFloat()}";
                        break;
                    case ServerPacketType.PlayerLeftGame:
                        _desc += $"id={_descReader.GetInt()}";
                        break;
                    case ServerPacketType.ChatSent:
                        // The timestamp is read last as an int, after the three strings.
                        _desc += $"player_id={_descReader.GetInt()}, lobby_id={_descReader.GetString()}, player_nickname={_descReader.GetString()}, message={_descReader.GetString()}, timestamp={_descReader.GetInt()}";
                        break;
                    case ServerPacketType.Error:
                        _desc += $"type={_descReader.GetString()}, title={_descReader.GetString()}, message={_descReader.GetString()}";
                        break;
                    case ServerPacketType.Success:
                        _desc += $"type={_descReader.GetString()}, title={_descReader.GetString()}, message={_descReader.GetString()}";
                        break;
                    case ServerPacketType.Alert:
                        _desc += $"type={_descReader.GetString()}, header={_descReader.GetString()}, chat={_descReader.GetString()}";
                        break;
                    case ServerPacketType.Ping:
                        // A server ping carries the id byte followed by an int.
                        _desc += $"ping_id={_descReader.GetByte()}, ping={_descReader.GetInt()}";
                        break;
                }
            }
            else
            {
                // As in the client parser, a mismatch stops after the type byte and replaces any
                // partial text.
                _desc = $"PACKET TYPE MISMATCH - (given={_type.ToString()} != desired={_desiredPacketType.ToString()})";
            }
            return _desc;
        }

        private static string GetPacketDescription(ServerPacketType _desiredPacketType, NetDataWriter _writer)
        {
            return GetPacketDescription(_desiredPacketType, CloneData(_writer));
        }

        public static NetDataReader CloneData(NetDataReader _reader)
        {
            // Only the user-data region is copied, starting at UserDataOffset, so position zero of
            // the clone is the packet-type byte whatever precedes it in RawData. The clone owns a
            // new array, so reading it leaves the original reader untouched.
            byte[] _readerBytes = new byte[_reader.UserDataSize];
            Buffer.BlockCopy(_reader.RawData, _reader.UserDataOffset, _readerBytes, 0, _reader.UserDataSize);
            return new NetDataReader(_readerBytes);
        }

        public static NetDataReader CloneData(NetDataWriter _writer)
        {
            // Length bounds the copy to the bytes written so far, so the new reader's size matches
            // the packet rather than the writer's buffer.
            byte[] _writerBytes = new byte[_writer.Length];
            Buffer.BlockCopy(_writer.Data, 0, _writerBytes, 0, _writer.Length);
            return new NetDataReader(_writerBytes);
        }
    }
}
