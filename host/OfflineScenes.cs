// The start: the offline scenes (the main menu with the settings panels, the tutorial, the shooting range and the
// dungeon generation) with the objects and the serialized fields that their scripts use. Missing art is a blank
// placeholder; the audio libraries hold blank clips under the names that the code plays.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Online.Client;
using TMPro;
using Unity.AI.Navigation;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Host.Scenes;

namespace Host
{
    public static class OfflineScenes
    {
        public const string Tutorial = "Tutorial", Range = "ShootingRange", Dungeon = "Dungeon";

        public static void Register()
        {
            SceneManager.Register(MainMenu, BuildMainMenu);
            SceneManager.Register(Tutorial, BuildTutorial);
            SceneManager.Register(Range, BuildRange);
            SceneManager.Register(Dungeon, BuildDungeon);
        }

        // ─── Audio ───────────────────────────────────────────────────────────

        /// <summary>Every sound name that the code plays (PlaySound, PlaySoundAtLocation, ...).</summary>
        static readonly string[] SoundNames =
        {
            "HoverButton", "ClickButton", "OpenMenu", "CloseMenu", "Shoot", "Jump", "Slide", "Dash", "FootStep", "Hurt", "Die",
            "Level_Up", "XP", "PickUp", "Grid", "Explosion", "Alarm", "Door", "DoorDash", "DoorOpening", "Chest", "ChestDrop",
            "ChestHalo", "Health_Mini", "HurtWoodenDummy", "AttackWoodenDummy", "DieWoodenDummy", "ShootWoodenDummy",
            "PlayerDetected", "WinParty", "LoseParty", "ZoneBegin", "ZoneMovement", "TimerLastTime",
        };
        /// <summary>The menu playlist, then the tracks that the code plays by name.</summary>
        static readonly string[] PlaylistNames = { "Menu1", "Menu2" }, MusicNames = { "Menu1", "Menu2", "Battle", "InGame3" };
        public const float TrackLength = 10f;
        public static readonly AudioMixer Mixer = new() { name = "Main" };
        static AudioLibrary sounds, music, playlist;
        static AudioLibrary Sounds => sounds ??= Library("Sounds", SoundNames, "Sfx", 1f);
        static AudioLibrary Music => music ??= Library("Music", MusicNames, "Music", TrackLength);
        static AudioLibrary Playlist => playlist ??= Library("Playlist", PlaylistNames, "Music", TrackLength);

        static AudioLibrary Library(string name, IEnumerable<string> names, string group, float length)
        {
            var library = ScriptableObject.CreateInstance<AudioLibrary>();
            library.name = name;
            foreach (var n in names)
                library.sounds.Add(new AudioLibrary.Sound { name = n, clip = new AudioClip { name = n, length = length }, mixerGroup = Mixer.FindMatchingGroups(group)[0] });
            return library;
        }

        /// <summary>What every offline scene holds: an idle NetworkClient (never connected: the offline scripts read its
        /// state and id), the persistent settings, colour and audio managers (a second copy destroys itself) and the
        /// scene's playlist.</summary>
        static void Managers()
        {
            new GameObject("NetworkClient").AddComponent<NetworkClient>();
            var settings = new GameObject("Settings_Manager").AddComponent<Settings_Manager>();
            Set(settings, "mainMixer", Mixer);
            new GameObject("TeamColorManager").AddComponent<TeamColorManager>();
            var audio = new GameObject("AudioManager").AddComponent<AudioManager>();
            Set(audio, "soundLibrary", Sounds);
            Set(audio, "musicLibrary", Music);
            Watch.Add(audio.transform, "NowPlaying", audio, "musicSource.clip.name", "{0}");
            var list = new GameObject("PlaylistManager").AddComponent<PlaylistManager>();
            Set(list, "playlistLibrary", Playlist);
        }

        /// <summary>A button that makes the UI sounds (ButtonFeedback comes before the Button, so its click sound plays
        /// before a scene load that the click starts).</summary>
        static Button Btn(string name, Transform parent, UnityAction onClick = null)
        {
            var go = UI.Node(name, parent);
            go.AddComponent<Image>();
            go.AddComponent<ButtonFeedback>();
            var b = go.AddComponent<Button>();
            if (onClick != null) b.onClick.AddListener(onClick);
            return b;
        }

        /// <summary>A slider whose value shows in NAMEValue (Slider_Value_To_Text).</summary>
        static Slider ValueSlider(string name, Transform parent, float min, float max)
        {
            var slider = UI.Slider(name, parent, min, max);
            var label = slider.gameObject.AddComponent<Slider_Value_To_Text>();
            Set(label, "textMeshPro", UI.Text(name + "Value", slider.transform));
            slider.onValueChanged.AddListener(label.SetTextValue);
            return slider;
        }

        // ─── Main menu ───────────────────────────────────────────────────────

        /// <summary>UI_Events buttons to the other scenes and Quit, the settings panels (active, so that the saved
        /// values and key overrides load at each start), the colour buttons (ColorChangerUI), the menu character
        /// (CharacterSwapper) and the managers.</summary>
        static void BuildMainMenu()
        {
            Managers();
            var canvas = UI.Node("Main Menu").transform;
            var events = canvas.gameObject.AddComponent<UI_Events>();
            Btn("Online", canvas, () => events.LoadScene(OnlineScene.Name));
            foreach (var scene in new[] { Tutorial, Range, Dungeon })
                Btn(scene, canvas, () => events.LoadScene(scene));
            Btn("Quit", canvas, events.Quit);

            var rows = SettingsPanels(UI.Node("SettingsPanel", canvas).transform, true);
            Btn("ResetDefaults", canvas, () =>
            {
                Settings_Manager.instance.ResetToDefaults();
                foreach (var row in rows) row.ResetToDefault();
                events.LoadScene(MainMenu);
            });

            var look = UI.Node("Look", canvas).AddComponent<ColorChangerUI>();
            Btn("RandomColour", look.transform, look.SetRandomColor);
            Btn("BlueColour", look.transform, look.SetColorBlue);

            var character = new GameObject("MenuCharacter");
            var characterAnimator = character.AddComponent<Animator>();
            var skin = character.AddComponent<SkinnedMeshRenderer>();
            var swapper = character.AddComponent<CharacterSwapper>();
            Set(swapper, "skinnedMeshRenderer", skin);
            Set(swapper, "characters", Enumerable.Range(0, 2).Select(i => new CharacterData
            { name = "Character" + i, mesh = new Mesh { name = "Character" + i }, material = new Material((Shader)null) { name = "Character" + i } }).ToList());
            var background = new GameObject("MenuBackground");
            background.AddComponent<Animator>();
            Set(background.AddComponent<Main_Menu_Effects>(), "playerAnim", characterAnimator);
        }

        // ─── Settings ────────────────────────────────────────────────────────

        static readonly (string action, string part)[] KeyRows =
        {
            ("Move", "up"), ("Move", "down"), ("Move", "left"), ("Move", "right"),
            ("Jump", ""), ("Crouch", ""), ("Sprint", ""), ("Dash", ""), ("Interact", ""), ("ViewMap", ""),
        };

        /// <summary>The settings panels (also the pause menu's options); returns the key rows.</summary>
        static List<Keybinds_Settings_Panel> SettingsPanels(Transform parent, bool musicSwitch)
        {
            var audio = UI.Node("AudioPanel", parent).AddComponent<Audio_Settings_Panel>();
            foreach (var channel in new[] { "master", "music", "sfx", "ui" })
            {
                string name = char.ToUpperInvariant(channel[0]) + channel[1..] + "Volume";
                Set(audio, channel + "VolumeSlider", ValueSlider(name, audio.transform, 0f, 1f));
            }
            Set(audio, "muteToggle", UI.Toggle("Mute", audio.transform));
            if (musicSwitch)
            {
                var tracks = UI.Node("MusicSwitch", audio.transform).AddComponent<AudioSwitch>();
                Set(tracks, "musicLibrary", Playlist);
                Set(tracks, "musicTitleText", UI.Text("MusicTitle", tracks.transform));
                Btn("PreviousTrack", tracks.transform, tracks.PreviousTrack);
                Btn("NextTrack", tracks.transform, tracks.NextTrack);
            }

            // Option order matches Settings_Manager's fullscreen codes: 0 borderless, 1 exclusive, 2 windowed.
            var video = UI.Node("VideoPanel", parent).AddComponent<Video_Settings_Panel>();
            var mode = UI.Dropdown("DisplayMode", video.transform);
            mode.options = new List<TMP_Dropdown.OptionData> { new("Borderless"), new("Fullscreen"), new("Windowed") };
            mode.captionText = UI.Text("DisplayModeLabel", mode.transform);
            Set(video, "displayModeDropdown", mode);
            Set(video, "vsyncToggle", UI.Toggle("VSync", video.transform));
            Set(video, "framerateInput", UI.Input("FrameRate", video.transform));
            var fps = UI.Slider("FrameRateSlider", video.transform, 30f, 240f);
            fps.wholeNumbers = true;
            Set(video, "framerateSlider", fps);

            var mouse = UI.Node("MousePanel", parent).AddComponent<Mouse_Settings_Panel>();
            Set(mouse, "sensitivityInput", UI.Input("Sensitivity", mouse.transform));
            Set(mouse, "sensitivitySlider", UI.Slider("SensitivitySlider", mouse.transform, 0f, 1f));

            var keys = UI.Node("KeybindsPanel", parent).transform;
            var rows = new List<Keybinds_Settings_Panel>();
            foreach (var (action, part) in KeyRows)
            {
                string label = action + (part == "" ? "" : char.ToUpperInvariant(part[0]) + part[1..]);
                var row = UI.Node(label + "Row", keys).AddComponent<Keybinds_Settings_Panel>();
                Set(row, "actionReference", InputActionReference.Create(InputSystem.actions.FindAction(action)));
                Set(row, "compositePart", part);
                Set(row, "keyLabel", UI.Text(label + "Key", row.transform));
                Set(row, "rebindButton", Btn(label + "Rebind", row.transform));
                rows.Add(row);
            }
            return rows;
        }

        // ─── Gameplay scenes: player, pause menu, floor ──────────────────────

        static GameObject rangePlayer, dungeonPlayer, popup, visitedSmall, visitedMedium, visitedLarge;

        /// <summary>The local player (PlayerPrefabs.Client) as the offline scenes hold it: the tutorial's and the range's
        /// with the weapon cheats (Ranged_Weapon_Debug, which Range_Behaviour drives), the dungeon's with the minimap.</summary>
        static GameObject OfflinePlayer(bool minimap)
        {
            if (!minimap && rangePlayer) return rangePlayer;
            if (minimap && dungeonPlayer) return dungeonPlayer;
            // Instantiated under an asset, the copy is an asset too: a prefab variant of the client player.
            var root = Object.Instantiate(PlayerPrefabs.Client(), GameObject.CreateAsset("OfflinePrefabs").transform);
            root.name = minimap ? "DungeonClient" : "Client";
            var body = root.transform.Find("Player").gameObject;
            if (!minimap)
            {
                var cheats = body.AddComponent<Ranged_Weapon_Debug>();
                Set(cheats, "infiniteAmmo", false);
                Set(cheats, "showPanel", false);
                return rangePlayer = root;
            }
            // Visit_Manager marks the rooms that a collider on layer 7 carrying the Minimap_Manager enters.
            body.layer = 7;
            var minimapManager = body.AddComponent<Minimap_Manager>();
            var panel = Part("Minimap", root.transform.Find("HUD"), true);
            Set(minimapManager, "visitMap", Part("VisitMap", panel.transform, true).AddComponent<RawImage>());
            Set(minimapManager, "zoneMap", Part("ZoneMap", panel.transform, true).AddComponent<RawImage>());
            Set(minimapManager, "visitedMapShader", new ComputeShader { name = "VisitedMap" });
            Set(minimapManager, "zoneShader", new ComputeShader { name = "ZoneMap" });
            Set(minimapManager, "cursor", Part("MapCursor", panel.transform, true).transform);
            Watch.Add(panel.transform, "MapVisited", minimapManager, "visitedCells.Count", "Visited rooms: {0}", true);
            Watch.Add(panel.transform, "MapOpen", minimapManager, "isUpdating", "Map open: {0}", true, invert: true);
            return dungeonPlayer = root;
        }

        static void Floor(Vector3 center, Vector3 size)
        {
            var floor = new GameObject("Floor").AddComponent<BoxCollider>();
            floor.transform.position = center;
            floor.size = size;
        }

        /// <summary>The pause menu: Pause_Manager and Pause_Menu_UI, the menu (Resume, Options, Leave) and the options
        /// (the pause sensitivity slider and the settings panels).</summary>
        public static void PauseMenu(Transform canvas, Scene_Manager scene)
        {
            var root = UI.Node("Pause", canvas);
            var pause = root.AddComponent<Pause_Manager>();
            var pauseUI = root.AddComponent<Pause_Menu_UI>();
            var menu = UI.Node("PauseMenu", root.transform);
            menu.SetActive(false);
            UI.Text("PauseTitle", menu.transform, "Paused");
            var layout = UI.Node("PauseLayout", menu.transform);
            var options = UI.Node("OptionsLayout", menu.transform);
            Btn("Resume", layout.transform, pause.TogglePauseMenu);
            Btn("Options", layout.transform, () => { pauseUI.OnOptionsPressed(); options.SetActive(true); });
            Btn("Leave", layout.transform, () => { pauseUI.OnLeavePressed(); scene.LeaveOnline(); });
            var sensitivity = ValueSlider("PauseSensitivity", options.transform, 0f, 1f);
            sensitivity.onValueChanged.AddListener(_ => pause.OnSensitivityChanged());
            SettingsPanels(options.transform, false);
            Btn("Return", options.transform, () => { options.SetActive(false); pauseUI.OnReturnPressed(); });
            options.SetActive(false);
            Set(pause, "menuVisual", menu);
            Set(pause, "sliderComp", sensitivity);
            Set(pauseUI, "menuLayout", layout);
            Set(pauseUI, "optionsLayout", options);
        }

        /// <summary>Managers, Scene_Manager, a canvas with the pause menu, a floor and the player at the origin.</summary>
        static (Transform canvas, GameObject player) Gameplay(Vector3 floorCenter, Vector3 floorSize)
        {
            Managers();
            var scene = new GameObject("Scene_Manager").AddComponent<Scene_Manager>();
            var canvas = UI.Node("Canvas").transform;
            PauseMenu(canvas, scene);
            Floor(floorCenter, floorSize);
            // Standing on the floor: the body's capsule (2 high) rests on it, its ground ray (1.2 long) reaches it.
            var player = Object.Instantiate(OfflinePlayer(false), new Vector3(0, 1f, 0), Quaternion.identity);
            player.name = "Client";
            return (canvas, player);
        }

        // ─── Tutorial ────────────────────────────────────────────────────────

        /// <summary>A row of trigger zones along +z: each shows its message (Tuto_Txt: the keys of its actions) while the
        /// player is inside; doing the required action there ticks the task, then adds its progress. Then the zone (its
        /// trigger starts the closing zone around (7.5, 100); a death there respawns the player at z 190.5), the practice
        /// dummy, the fight room, and the last zone, which counts down and loads the shooting range.</summary>
        static void BuildTutorial()
        {
            var (canvas, player) = Gameplay(new Vector3(0, -0.1f, 160), new Vector3(20, 0.2f, 340));
            Floor(new Vector3(7.5f, -0.1f, 100), new Vector3(40, 0.2f, 40));   // the zone's circle
            var health = player.GetComponentInChildren<Player_Health>();

            var tutoUI = UI.Node("TutoUI");
            var tuto = tutoUI.AddComponent<Tuto_Manager>();
            var bar = UI.Image("TutoProgressBar", tutoUI.transform);
            bar.type = UnityEngine.UI.Image.Type.Filled;
            Set(tuto, "tutoProgressBar", bar);
            Set(tuto, "tutoProgressText", UI.Text("TutoProgress", tutoUI.transform));
            var tick = UI.Node("TaskComplete", tutoUI.transform);
            tick.SetActive(false);
            UI.Text("TaskCompleteText", tick.transform, "Task complete!");
            Set(tuto, "taskCompleteIcon", tick);

            Message("MoveZone", 10, 20, "Move around", canvas, "Move");
            Message("JumpZone", 25, 20, "Jump", canvas, "Jump");
            Message("DashZone", 40, 20, "Dash", canvas, "Dash");
            Message("ShootZone", 55, 20, "Shoot", canvas, "Attack");
            Message("InfoZone", 70, 0, "Stay here to read the rules", canvas);
            Set(Zone("ProgressPoint", 85).AddComponent<Tuto_Trigger_Progress>(), "progress", 20);

            // The zone: GameLoop_Manager only names it for the HUD's timer (no generator, no game loop); its damage is local.
            var loop = MapPrefabs.GameLoop(null, TutorialZoneDamage);
            Set(loop, "startGameLoop", false);
            Set(loop, "initZone", false);
            var zone = Object.Instantiate(loop.gameObject).transform.Find("Zone").GetComponent<Zone_Manager>();
            zone.transform.parent.name = "GameLoop_Manager";
            zone.transform.position = new Vector3(7.5f, 0.5f, 100);
            Set(zone, "playerHealth", health);
            var zoneTrigger = Zone("ZoneTrigger", 100).AddComponent<Zone_Trigger>();
            Set(zoneTrigger, "zoneManager", zone);
            Set(zoneTrigger, "player", health);

            Dummy(health.gameObject, new Vector3(7.5f, 1, 205));
            Fight(canvas, 235);

            var rangeTrigger = Zone("RangeZone", 320).AddComponent<Keybind_Range_Trigger>();
            var panel = UI.Node("RangePanel", canvas);
            var transition = UI.Node("RangeTransition", canvas);
            var overlay = UI.Image("RangeTransitionImage", transition.transform);
            overlay.material = new Material((Shader)null) { name = "RespawnTransition" };
            Set(rangeTrigger, "panel", panel);
            Set(rangeTrigger, "panelBis", transition);
            Set(rangeTrigger, "txt", UI.Text("RangeCountdown", panel.transform));
            Set(rangeTrigger, "respawnImg", overlay);
            Set(rangeTrigger, "isRange", true);
            Set(rangeTrigger, "zm", zone);
            panel.SetActive(false);
            transition.SetActive(false);
        }

        /// <summary>Zone_Manager: damage a player outside the tutorial's zone takes each second.</summary>
        public const float TutorialZoneDamage = 20f;

        /// <summary>The fight room: on entering, Enemy_Counter shows how many of the spawner's enemies are still to come; the
        /// spawner, 45 m further, releases them one at a time once the player is within its reach (50 m).</summary>
        static void Fight(Transform canvas, float z)
        {
            var spawner = new GameObject("TutoEnemySpawner").AddComponent<Enemy_Spawner>();
            spawner.transform.position = new Vector3(0, 0, z + 45);
            Set(spawner, "EnemyCacPrefab", EnemyPrefabs.Cac());
            Set(spawner, "EnemyDistPrefab", EnemyPrefabs.Dist());
            Set(spawner, "EnemyFlyPrefab", EnemyPrefabs.Fly());
            Set(spawner, "isActivatedByPlayerPresence", true);
            Set(spawner, "isSpawnAmountRandomised", false);
            Set(spawner, "enemyAmount", 4);
            Set(spawner, "isSpawnRateRandomised", false);
            Set(spawner, "spawnInterval", 2f);
            var counter = Zone("FightRoom", z).AddComponent<Enemy_Counter>();
            var panel = UI.Node("EnemyCounterPanel", canvas);
            panel.SetActive(false);
            Set(counter, "panel", panel);
            Set(counter, "txt", UI.Text("EnemyCount", panel.transform));
            Set(counter, "enemies", spawner);
        }

        /// <summary>The practice dummy, facing the way the player comes: it roams and chases the player it sees
        /// (Tag_Player_Behaviour, NavMeshAgent, Animator "IsMoving"), takes the shots on its capsule through Player_Health
        /// (isDummy) and, at 0 health, ragdolls (RagdollHandler on its model, whose hips hold the ragdoll's body).</summary>
        static void Dummy(GameObject player, Vector3 position)
        {
            var dummy = new GameObject("Dummy");
            dummy.transform.SetPositionAndRotation(position, Quaternion.Euler(0, 180, 0));
            var animator = dummy.AddComponent<Animator>();
            var agent = dummy.AddComponent<NavMeshAgent>();
            agent.speed = 2f;
            var surface = dummy.AddComponent<NavMeshSurface>();
            dummy.AddComponent<CapsuleCollider>();
            var health = dummy.AddComponent<Player_Health>();
            health.isDummy = true;
            Set(health, "stats", dummy.AddComponent<PlayerStats>());
            var tag = dummy.AddComponent<Tag_Player_Behaviour>();
            Set(tag, "player", player);
            Set(tag, "roamingRange", 3f);   // its pen: the stand-in's NavMesh has no edges
            var model = Child("DummyModel", dummy.transform);
            var ragdoll = model.AddComponent<RagdollHandler>();
            var hips = Child("Hips", model.transform);
            hips.AddComponent<BoxCollider>().size = new Vector3(0.6f, 0.6f, 0.4f);
            Set(ragdoll, "playerAnimator", animator);
            Set(ragdoll, "mainRb", hips.AddComponent<Rigidbody>());
            Set(health, "rh", ragdoll);
            Set(health, "navMeshSurface", surface);
            Set(health, "navMeshAgent", agent);
            Watch.Add(dummy.transform, "DummyHealth", health, "playerHealth", "Dummy health {0}");
            Watch.Add(dummy.transform, "DummyRagdoll", animator, "enabled", "Dummy ragdoll: {0}", invert: true);
        }

        /// <summary>A trigger box across the floor at z.</summary>
        static GameObject Zone(string name, float z)
        {
            var zone = new GameObject(name);
            zone.transform.position = new Vector3(0, 1, z);
            var box = zone.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(20, 4, 8);
            return zone;
        }

        static void Message(string name, float z, int progress, string message, Transform canvas, params string[] actions)
        {
            var trigger = Zone(name, z).AddComponent<Tuto_Trigger_Message>();
            var panel = UI.Node(name + "Panel", canvas);
            panel.SetActive(false);
            // The keys of the actions before the message; a zone without actions shows the message alone.
            var label = UI.Text(name + "Text", panel.transform, actions.Length == 0 ? message : "");
            if (actions.Length > 0)
            {
                var text = panel.AddComponent<Tuto_Txt>();
                Set(text, "message", message);
                Set(text, "separator", "/");
                Set(text, "txt", label);
                Set(text, "requiredActions", actions.Select(a => InputActionReference.Create(InputSystem.actions.FindAction(a))).ToArray());
            }
            Set(trigger, "panel", panel);
            Set(trigger, "playerUi", new GameObject[0]);
            Set(trigger, "progress", progress);
            if (actions.Length > 0) Set(trigger, "requiredAction", InputActionReference.Create(InputSystem.actions.FindAction(actions[0])));
        }

        // ─── Shooting range ──────────────────────────────────────────────────

        /// <summary>Three targets ahead of the player (the third moves along its path when moving targets are on), and
        /// the range menu (F3, Range_Behaviour): infinite ammo, moving targets, respawn.</summary>
        static void BuildRange()
        {
            var (_, player) = Gameplay(new Vector3(0, -0.1f, 10), new Vector3(30, 0.2f, 40));
            new GameObject("LootManager").AddComponent<LootSinglePlayerInit>();   // single player: the loot manager is the local server
            var range = new GameObject("RangeManager").AddComponent<Range_Behaviour>();
            // Range_Behaviour stays across scenes: its menu is its child.
            var menu = UI.Node("RangeMenu", range.transform);
            menu.SetActive(false);
            UI.Text("RangeMenuTitle", menu.transform, "Range options");
            UI.Toggle("InfiniteAmmo", menu.transform).onValueChanged.AddListener(range.Infinite_Ammunition);
            UI.Toggle("MovingTargets", menu.transform).onValueChanged.AddListener(range.Enemy_Moving);
            UI.Toggle("Respawn", menu.transform).onValueChanged.AddListener(range.Enemy_Respawn);
            Set(range, "panel", menu);
            Set(range, "ranged_weapon", player.GetComponentInChildren<Ranged_Weapon_Debug>());

            for (int i = 0; i < 3; i++) Target("Target" + (i + 1), new Vector3(3 * i - 3, 1.5f, 12));
            var path = new GameObject("Target3Path").transform;
            foreach (var x in new[] { 2f, 8f })
            {
                var end = new GameObject("PathEnd").transform;
                end.SetParent(path, false);
                end.position = new Vector3(x, 1.5f, 12);
            }
            var moving = GameObject.Find("Target3").AddComponent<Range_Enemies_Behaviour>();
            Set(moving, "transformsParent", path.gameObject);
            Set(moving, "speedMax", 1f);
        }

        /// <summary>A target: its body (MeshCollider, 2 x 3 x 0.3), a head (BoxCollider and Hitbox), a mesh, and its
        /// UI: health bar, damage popups and a label, hidden while it is dead.</summary>
        static void Target(string name, Vector3 position)
        {
            var root = new GameObject(name);
            root.transform.position = position;
            root.transform.localScale = new Vector3(2f, 3f, 0.3f);
            root.AddComponent<MeshCollider>();
            var target = root.AddComponent<Shooting_Target>();
            Child(name + "Mesh", root.transform).AddComponent<MeshRenderer>().material = new Material((Shader)null) { name = "Target" };
            var head = Child(name + "Head", root.transform);
            head.transform.localPosition = new Vector3(0, 0.65f, 0);
            head.AddComponent<BoxCollider>().size = new Vector3(1, 0.3f, 1);
            head.AddComponent<Hitbox>();
            var ui = UI.Node(name + "UI", root.transform);
            var health = UI.Image(name + "Health", ui.transform);
            health.type = UnityEngine.UI.Image.Type.Filled;
            var popups = UI.Node(name + "Popups", ui.transform).AddComponent<DamagePopUpGenerator>();
            Set(popups, "textPrefab", Popup());
            Set(target, "imageHealth", health);
            Set(target, "popUpGenerator", popups);
            Set(target, "panel", new[] { UI.Text(name + "Label", ui.transform).gameObject });
            Watch.Add(ui.transform, name + "Life", target, "life", name + " life {0}");
        }

        static GameObject Child(string name, Transform parent)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>The damage popup prefab: DamagePopUpAnimation (one second: fades, rises) and its text.</summary>
        static GameObject Popup()
        {
            if (popup) return popup;
            popup = GameObject.CreateAsset("DamagePopup");
            popup.AddComponent<RectTransform>();
            var animation = popup.AddComponent<DamagePopUpAnimation>();
            Set(animation, "opacityCurve", AnimationCurve.Linear(0, 1, 1, 0));
            Set(animation, "scaleCurve", AnimationCurve.Constant(0, 1, 1));
            Set(animation, "heightCurve", AnimationCurve.Linear(0, 0, 1, 0.5f));
            Text("DamagePopupText", popup.transform);
            return popup;
        }

        // ─── Dungeon generation ──────────────────────────────────────────────

        /// <summary>The map generator (MapPrefabs) generating offline: one player, ten rooms, a new random seed on each
        /// "Generate Map"; it spawns the player (with the minimap) in the spawn room. Each room marks itself visited on the
        /// minimap (Visit_Manager). Escape returns to the menu (Scene_Manager goBackMenu).</summary>
        static void BuildDungeon()
        {
            Managers();
            Set(new GameObject("Scene_Manager").AddComponent<Scene_Manager>(), "goBackMenu", true);
            // Room_Instanciate puts the rooms beside the generator, under its parent.
            var map = Object.Instantiate(MapPrefabs.MapGenerator(), new GameObject("Dungeon").transform);
            map.name = "Map_Generator";
            var generator = map.GetComponent<Map_Generator>();
            Set(generator, "generateOnStart", true);
            Set(generator, "nbRoom", 10);
            Set(generator, "nbPlayer", 1);
            Set(generator, "randomSeed", true);
            Set(generator, "spawnPlayer", true);
            map.GetComponent<Dungeon_Bootstrap>().playerPrefab = OfflinePlayer(true);
            // No server to charge the zone's damage to: the zone hurts the player itself (the prefab that the generator spawns).
            Set(map.GetComponentInChildren<Zone_Manager>(true), "playerHealth", OfflinePlayer(true).transform.Find("Player").GetComponent<Player_Health>());
            // Room streaming follows the lobby's player: online only.
            map.GetComponent<RoomStreamManager>().enabled = false;
            var rooms = map.GetComponent<Room_Instanciate>();
            visitedSmall ??= Visited(Field<GameObject>(rooms, "SmallRoomPrefab"));
            visitedMedium ??= Visited(Field<List<GameObject>>(rooms, "MediumRoomPrefabs")[0]);
            visitedLarge ??= Visited(Field<List<GameObject>>(rooms, "LargeRoomPrefabs")[0]);
            Set(rooms, "SmallRoomPrefab", visitedSmall);
            Set(rooms, "MediumRoomPrefabs", new List<GameObject> { visitedMedium });
            Set(rooms, "LargeRoomPrefabs", new List<GameObject> { visitedLarge });
        }

        /// <summary>A room prefab variant: a trigger over the room with Visit_Manager (the room's name, "TYPE_(x, y)",
        /// gives the cell), and its enemy spawners off.</summary>
        static GameObject Visited(GameObject room)
        {
            var copy = Object.Instantiate(room, GameObject.CreateAsset("OfflineRooms").transform);
            copy.name = room.name;
            var floor = copy.transform.GetChild(0).GetComponent<BoxCollider>();
            var area = copy.AddComponent<BoxCollider>();
            area.isTrigger = true;
            area.size = new Vector3(floor.size.x, 4f, floor.size.z);
            area.center = new Vector3(0, 2f, 0);
            copy.AddComponent<Visit_Manager>();
            // No enemies in the generation scene.
            foreach (var spawner in copy.GetComponentsInChildren<Enemy_Spawner>(true)) spawner.enabled = false;
            return copy;
        }

        static T Field<T>(object target, string name)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
                if (t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is FieldInfo f)
                    return (T)f.GetValue(target);
            throw new System.MissingFieldException(target.GetType().Name, name);
        }
    }

    /// <summary>The console's view of a value that the screen shows without text (the music playing, the minimap): a
    /// path of fields or properties read on a component each frame, shown as a text when it changes.</summary>
    public class Watch : MonoBehaviour
    {
        [SerializeField] Component source;
        [SerializeField] string path;
        [SerializeField] string format;
        [SerializeField] bool invert;
        [SerializeField] TMP_Text caption;
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static void Add(Transform parent, string name, Component source, string path, string format, bool asset = false, bool invert = false)
        {
            var go = asset ? GameObject.CreateAsset(name) : new GameObject(name);
            go.AddComponent<RectTransform>();
            go.transform.SetParent(parent, false);
            var caption = go.AddComponent<TextMeshProUGUI>();
            var watch = go.AddComponent<Watch>();
            (watch.source, watch.path, watch.format, watch.invert, watch.caption) = (source, path, format, invert, caption);
        }

        void LateUpdate()
        {
            object value = source;
            foreach (var name in path.Split('.'))
            {
                if (value == null || value is Object o && !o) { value = null; break; }
                var type = value.GetType();
                MemberInfo member = null;
                for (; member == null && type != null; type = type.BaseType)
                    member = type.GetMember(name, Any).FirstOrDefault();
                value = member is FieldInfo f ? f.GetValue(value) : ((PropertyInfo)member).GetValue(value);
            }
            if (invert && value is bool b) value = !b;
            string shown = value == null ? "" : string.Format(System.Globalization.CultureInfo.InvariantCulture, format, value);
            if (caption.text != shown) caption.text = shown;
        }
    }
}
