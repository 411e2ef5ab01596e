// The start: builds, in code, the objects that the game's scenes and prefabs would hold, with the components and the
// serialized fields that the scripts use (as Unity's loader sets them before Awake).
using Online.Server;
using Online.Shared.Game;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

namespace Host
{
    public static class Scenes
    {
        public const string Server = "Server";
        public const string MainMenu = "Main_Menu";

        public static void Register()
        {
            SceneManager.Register(Server, BuildServer);
            SceneManager.Register(OnlineScene.Name, OnlineScene.Build);
            OfflineScenes.Register();
            LootAssets.Register();
        }

        /// <summary>The dedicated server: NetworkServer and the lobby prefab it instantiates.</summary>
        static void BuildServer()
        {
            var server = new GameObject("NetworkServer").AddComponent<NetworkServer>();
            Set(server, "lobbyPrefab", LobbyPrefab());
        }

        /// <summary>The lobby prefab that the server and the client instantiate, with the game's prefabs.</summary>
        public static GameObject LobbyPrefab()
        {
            var lobby = GameObject.CreateAsset("Lobby");
            var lobbyObject = lobby.AddComponent<LobbyObject>();
            Set(lobbyObject, "clientPrefab", PlayerPrefabs.Client());
            Set(lobbyObject, "playerPrefab", PlayerPrefabs.Player());
            Set(lobbyObject, "mapGeneratorPrefab", MapPrefabs.MapGenerator());
            Set(lobbyObject, "prefabEnemy1_CAC", EnemyPrefabs.CacMirror());
            Set(lobbyObject, "prefabEnemy2_DIST", EnemyPrefabs.DistMirror());
            Set(lobbyObject, "prefabEnemy3_FLY", EnemyPrefabs.FlyMirror());
            MapPrefabs.SetEnemyPrefabs(EnemyPrefabs.Cac(), EnemyPrefabs.Dist(), EnemyPrefabs.Fly());
            return lobby;
        }

        /// <summary>A part of a prefab: an asset itself, so nothing of it joins the loop until the prefab is instantiated.</summary>
        public static GameObject Part(string name, Transform parent, bool rect = false)
        {
            var go = GameObject.CreateAsset(name);
            if (rect) go.AddComponent<RectTransform>();
            go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>A text part of a prefab, set as the prefab file holds it (no change is shown while building).</summary>
        public static TextMeshProUGUI Text(string name, Transform parent, string text = "")
        {
            var t = Part(name, parent, true).AddComponent<TextMeshProUGUI>();
            Set(t, "m_text", text);
            return t;
        }
        /// <summary>An image part of a prefab.</summary>
        public static Image Image(string name, Transform parent, Color? color = null)
        {
            var image = Part(name, parent, true).AddComponent<Image>();
            if (color.HasValue) image.color = color.Value;
            return image;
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
