// The start: builds, in code, the objects that the game's scenes and prefabs would hold, with the components and the
// serialized fields that the scripts use (as Unity's loader sets them before Awake).
using Online.Server;
using Online.Shared.Game;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class Scenes
    {
        public const string Server = "Server";
        public const string MainMenu = "Main_Menu";

        public static void Register()
        {
            SceneManager.Register(Server, BuildServer);
            SceneManager.Register(MainMenu, OnlineScene.BuildMainMenu);
            SceneManager.Register(OnlineScene.Name, OnlineScene.Build);
        }

        /// <summary>The dedicated server: NetworkServer and the lobby prefab it instantiates.</summary>
        static void BuildServer()
        {
            var lobby = GameObject.CreateAsset("Lobby");
            lobby.AddComponent<LobbyObject>();
            var server = new GameObject("NetworkServer").AddComponent<NetworkServer>();
            Set(server, "lobbyPrefab", lobby);
        }

        /// <summary>Sets a serialized field, as the scene file would.</summary>
        public static void Set(object target, string field, object value)
        {
            var type = target.GetType();
            System.Reflection.FieldInfo info = null;
            for (var t = type; t != null && info == null; t = t.BaseType)
                info = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
            if (info == null) throw new System.MissingFieldException(type.Name, field);
            info.SetValue(target, value);
        }
    }
}
