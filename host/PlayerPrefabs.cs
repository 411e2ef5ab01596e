// The start: the player prefabs that LobbyObject spawns (Player: a remote player, and every player on the server;
// Client: the local player) and the in-game UI of the online scene, with the components and serialized fields that
// the scripts use. Missing art (meshes, sprites, animator controllers) is a blank placeholder.
using System.Collections.Generic;
using System.Reflection;
using Online.Shared.Game;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using static Host.Scenes;

namespace Host
{
    public static class PlayerPrefabs
    {
        /// <summary>Layer of the player's hitbox: Enemy looks for targets on it (LayerMask.GetMask("Player_Damageable")), and a
        /// PvP room counts the players by it (one collider a player).</summary>
        internal const string DamageableLayer = "Player_Damageable";
        const string WeaponID = "Blaster";

        static GameObject player, client, trail, decal, speedLine, playerIcon;
        static Weapon_Config weapon;
        static StatClass_SO statClass;

        /// <summary>The prefab of LobbyObject.playerPrefab: a root whose child "Player" is a remote player (third-person model).</summary>
        public static GameObject Player() => player ??= Build(false);

        /// <summary>The prefab of LobbyObject.clientPrefab: the same "Player" child driven by Player_Controller, plus its camera
        /// rig, prediction ("Player_Network"), spectator camera ("Player_Spectate") and HUD ("HUD": health, ammo, dash, zone,
        /// win and loss panels; Player_UI_Manager finds "Player" and "Player_Spectate" as its siblings).</summary>
        public static GameObject Client() => client ??= Build(true);

        /// <summary>
        /// The scene's in-game UI under the canvas: "InGameUI" (InGameUIManager: alive bar and count, kill feed, alerts),
        /// hidden until the client is IN_GAME (an UpdateOnGameStart on "InGameUISwitch" shows it then and hides it again
        /// outside a game). The local player's HUD (Player_UI_Manager, win and loss panels) is in the Client prefab.
        /// </summary>
        public static void InGameUI(Transform canvas)
        {
            var root = UI.Node("InGameUI", canvas);
            root.SetActive(false);
            var manager = root.AddComponent<InGameUIManager>();
            var aliveBar = UI.Node("AliveBar", root.transform);
            var aliveCount = UI.Node("AliveCountPanel", root.transform);
            var kill = UI.Node("KillFeed", root.transform);
            var alert = UI.Node("AlertPanel", root.transform);
            Set(manager, "aliveBarPanel", aliveBar);
            Set(manager, "aliveBarContent", (RectTransform)UI.Node("AliveBarContent", aliveBar.transform).transform);
            Set(manager, "playerIconEntryPrefab", PlayerIcon());
            Set(manager, "aliveCountPanel", aliveCount);
            Set(manager, "playerCountText", UI.Text("AliveCount", aliveCount.transform));
            Set(manager, "killPanel", kill);
            Set(manager, "playerKilledText", UI.Text("KilledPlayer", kill.transform));
            Set(manager, "alertPanel", alert);
            Set(manager, "alertText", UI.Text("Alert", alert.transform));

            var toggle = UI.Node("InGameUISwitch", canvas).AddComponent<UpdateOnGameStart>();
            Set(toggle, "stateOnStart", true);
            Set(toggle, "components", new Behaviour[0]);
            Set(toggle, "objects", new[] { root });
        }

        static GameObject Build(bool local)
        {
            int layer = LayerMask.NameToLayer(DamageableLayer);
            var root = GameObject.CreateAsset(local ? "Client" : "Player");

            // "Player": the body that moves. Its trigger capsule is what zones, doors, decals and enemy bullets meet
            // (they compare the collider's object with Player_Health's or Player_Movement's); the solid capsule on
            // "Player_Model" is the hitbox that shots hit and that crouching shrinks (not tagged Player: an enemy bullet hurts once,
            // through the body's capsule, and the solid hitbox only stops it), alone on the damageable layer.
            var body = Part("Player", root.transform);
            body.tag = "Player";
            // PlayerObject first: its Start loads the stats that Player_Health.Start and Player_Movement read.
            var playerObject = body.AddComponent<PlayerObject>();
            var stats = body.AddComponent<PlayerStats>();
            var health = body.AddComponent<Player_Health>();
            var rigidbody = body.AddComponent<Rigidbody>();
            rigidbody.freezeRotation = true;
            var presence = body.AddComponent<CapsuleCollider>();
            presence.isTrigger = true;
            var movement = body.AddComponent<Player_Movement>();
            var controller = local ? body.AddComponent<Player_Controller>() : null;

            // The level sits on its own object, as PlayerLevel expects.
            var level = Part("Level", body.transform).AddComponent<PlayerLevel>();
            Set(level, "xpCurve", AnimationCurve.Linear(1, 100, 10, 1000));
            stats.statClass = StatClass();
            Set(stats, "playerLevel", level);

            var model = Part("Player_Model", body.transform);
            model.layer = layer;
            model.AddComponent<CapsuleCollider>();
            var head = Part("Head_Target", model.transform);
            head.transform.localPosition = new Vector3(0, 0.6f, 0);
            var skin = Part("Body", model.transform).AddComponent<SkinnedMeshRenderer>();
            skin.material = new Material((Shader)null) { name = "PlayerSkin" };

            var nickname = Part("Nickname", body.transform);
            nickname.transform.localPosition = new Vector3(0, 1.3f, 0);
            var billboard = nickname.AddComponent<BillboardText>();
            Set(billboard, "text", nickname.AddComponent<TextMeshPro>());

            // The camera rig: the local one is the singleton that the scripts read (ST_Local_Camera_Rig.Instance); a remote
            // player's turns its model with the view that the server sends.
            var rig = Part("CameraRig", root.transform).AddComponent<ST_Local_Camera_Rig>();
            rig.body = model.transform;
            Set(rig, "isSingleton", local);
            Set(rig, "hasCamera", local);

            Transform weaponParent = head.transform;
            ProceduralRecoil cameraRecoil = null;
            if (local)
            {
                // The camera follows the head (as the Cinemachine camera tracks Head_Target) and the model's yaw.
                var pitch = Part("Pitch", head.transform);
                var tilt = Part("Tilt", pitch.transform);
                var cameraObject = Part("Main Camera", tilt.transform);
                cameraObject.tag = "MainCamera";
                var camera = cameraObject.AddComponent<Camera>();
                cameraObject.AddComponent<CinemachineBrain>();
                var vcamObject = Part("CinemachineCamera", tilt.transform);
                var vcam = vcamObject.AddComponent<CinemachineCamera>();
                var fov = vcamObject.AddComponent<CM_Fov_Override>();
                var recomposer = vcamObject.AddComponent<CinemachineRecomposer>();
                var recoil = vcamObject.AddComponent<ProceduralRecoil>();
                Set(recoil, "isCamRecoil", true);
                Set(recoil, "recomposer", recomposer);
                recoil.rotMultiplier = new Vector3(-1f, 0.5f, 0.5f);
                cameraRecoil = recoil;
                rig.mainCamera = camera;
                rig.virtualCamera = vcam;
                rig.pitchPivot = pitch.transform;
                rig.tiltPivot = tilt.transform;
                rig.fovExt = fov;
                weaponParent = cameraObject.transform;
            }

            var (rangedWeapon, weaponController, hands) = WeaponRig(weaponParent, body.transform, local);
            if (local) Set(rangedWeapon, "cameraRecoil", cameraRecoil);

            Set(playerObject, "movement", movement);
            Set(playerObject, "stats", stats);
            Set(playerObject, "health", health);
            Set(playerObject, "weapon", rangedWeapon);
            Set(playerObject, "nickname", billboard);
            Set(playerObject, "model", skin);

            Set(health, "stats", stats);
            Set(health, "textsRespawn", new TMP_Text[0]);
            health.ennemyColor = Color.red;

            Set(movement, "maskGround", (LayerMask)(Physics.DefaultRaycastLayers & ~(1 << layer)));
            Set(movement, "cameraHandler", rig);
            Set(movement, "stats", stats);
            Set(movement, "isOtherPlayer", !local);

            if (!local)
            {
                // Third-person model: animator, mesh and colour, and the held weapon's model.
                var animator = model.AddComponent<Animator>();
                Set(movement, "animator", animator);
                var swapper = model.AddComponent<PlayerMeshSwapper>();
                swapper.plrMeshes = new List<PlayerMesh>
                {
                    new PlayerMesh { id = "Mesh_A", mesh = new Mesh { name = "Mesh_A" }, materials = new[] { new Material((Shader)null) { name = "Mesh_A" } } },
                    new PlayerMesh { id = "Mesh_B", mesh = new Mesh { name = "Mesh_B" }, materials = new[] { new Material((Shader)null) { name = "Mesh_B" } } },
                };
                Set(swapper, "currentMeshId", "Mesh_A");
                Set(swapper, "skndMesh", skin);
                var gun = Part("Gun_3rdp", hands.transform).AddComponent<MeshRenderer>();
                gun.material = new Material((Shader)null) { name = "Tank" };
                var switcher = model.AddComponent<Player3rdp_WeaponSwitch>();
                Set(switcher, "weaponModelsList", new List<WeaponModelAnim> { new WeaponModelAnim { weaponID = WeaponID, modelObject = gun.gameObject } });
                Set(switcher, "defaultWeaponID", WeaponID);
                Set(switcher, "controller", weaponController);
                Set(switcher, "plrAnimator", animator);
                return root;
            }

            Set(controller, "rwo", rangedWeapon);
            Set(health, "hands", hands);

            // Prediction: Player_Controller finds "Player_Network"; it needs a child "Canvas" (network debug text, shown
            // with the "Network info" action) and the two server position markers.
            var network = Part("Player_Network", root.transform);
            var prediction = network.AddComponent<Player_Prediction>();
            var debugCanvas = Part("Canvas", network.transform, true);
            debugCanvas.SetActive(false);
            Set(debugCanvas.AddComponent<Debug_Menu_Network>(), "textDebug", Text("NetworkDebug", debugCanvas.transform));
            var serverPos = Part("ServerPos", network.transform);
            var serverPosRaw = Part("ServerPosRaw", network.transform);
            serverPos.SetActive(false);
            serverPosRaw.SetActive(false);
            Set(prediction, "showServPos", serverPos.transform);
            Set(prediction, "showServPosRaw", serverPosRaw.transform);
            Set(prediction, "debugUI", debugCanvas);
            Set(movement, "playerPrediction", prediction);

            var spectateObject = Part("Player_Spectate", root.transform);
            spectateObject.AddComponent<CinemachineCamera>();
            var spectate = spectateObject.AddComponent<Player_Spectate>();

            Hud(root.transform, health, model.transform, spectate);
            // Loot: hotbar, interaction, stat inventory and panel, explosive and heal stocks, level bar (LootAssets).
            LootAssets.PlayerParts(root.transform);
            return root;
        }

        /// <summary>WeaponController_Online with its Ranged_Weapon_Online and Weapon_Visual, the weapon model (Animator and
        /// WeaponAnimation, a renderer tagged Weapon), the shoot origin and the weapon recoil. Only the local one fires.</summary>
        static (Ranged_Weapon_Online, WeaponController_Online, GameObject) WeaponRig(Transform parent, Transform owner, bool local)
        {
            var holder = Part("WeaponHolder", parent);
            holder.transform.localPosition = local ? new Vector3(0.25f, -0.25f, 0.4f) : new Vector3(0.3f, -0.3f, 0.3f);
            var weaponObject = Part("Weapon", holder.transform);
            var controller = weaponObject.AddComponent<WeaponController_Online>();
            var ranged = weaponObject.AddComponent<Ranged_Weapon_Online>();
            var visual = weaponObject.AddComponent<Weapon_Visual>();
            var recoilObject = Part("WeaponRecoil", weaponObject.transform);
            var recoil = recoilObject.AddComponent<ProceduralRecoil>();
            recoil.posMultiplier = new Vector3(0.005f, 0.005f, -0.03f);
            recoil.rotMultiplier = new Vector3(-2f, 1f, 1f);
            var model = Part("Weapon_Model", recoilObject.transform);
            var animator = model.AddComponent<Animator>();
            model.AddComponent<WeaponAnimation>();
            var mesh = Part("Mesh", model.transform);
            mesh.tag = "Weapon";
            mesh.AddComponent<SkinnedMeshRenderer>().material = new Material((Shader)null) { name = "Weapon" };
            var origin = Part("ShootOrigin", model.transform);
            origin.transform.localPosition = new Vector3(0, 0.05f, 0.6f);

            controller.weaponConfig = Weapon();
            Set(controller, "weaponBehaviour", ranged);
            Set(controller, "shootWeapon", local);
            // A burst's shots wait burstInterval, and one sooner than the fire rate is refused (CanShoot): 3 rounds a press.
            controller.burstInterval = Weapon().fireRate;
            Set(ranged, "shootOrigin", origin.transform);
            Set(ranged, "player", owner);
            Set(ranged, "hitMask", Weapon().hitMask);
            Set(ranged, "weaponPrefab", model);
            Set(ranged, "weaponRecoil", recoil);
            Set(ranged, "trailPrefab", Trail());
            Set(ranged, "impactDecalPrefab", Decal());
            Set(visual, "weaponModelsList", new List<WeaponModelAnim> { new WeaponModelAnim { weaponID = WeaponID, modelObject = mesh } });
            Set(visual, "weaponAnimator", animator);
            return (ranged, controller, holder);
        }

        /// <summary>The local player's HUD, a sibling of "Player": health, damage feedback, ammo, dash, zone timer and
        /// warning, player icon and nickname, respawn overlay, speed lines, and the result panel (win or loss letter, perf
        /// texts, and the spectate controls shown after a loss).</summary>
        static void Hud(Transform root, Player_Health health, Transform model, Player_Spectate spectate)
        {
            var hud = Part("HUD", root, true);
            var ui = hud.AddComponent<Player_UI_Manager>();

            var healthBG = Rect("HealthBarBG", hud.transform, new Vector2(200, 20));
            var healthBar = Rect("HealthBar", healthBG, new Vector2(200, 20));
            Set(ui, "healthBarBG", healthBG);
            Set(ui, "healthBar", healthBar);
            var healthCaption = healthBG.gameObject.AddComponent<BarCaption>();
            Set(healthCaption, "bar", healthBar);
            Set(healthCaption, "background", healthBG);
            Set(healthCaption, "caption", Text("Health", healthBG));

            Set(ui, "damageFeedBack", Image("DamageOverlay", hud.transform, new Color(1, 1, 1, 0)));
            var direction = Image("DamageDirection", hud.transform);
            direction.material = new Material((Shader)null) { name = "DamageDirection" };
            Set(ui, "damageFeedback", direction);

            var ammoBG = Rect("AmmoBarBG", hud.transform, new Vector2(150, 10));
            var ammo = Image("AmmoBar", ammoBG);
            ammo.type = UnityEngine.UI.Image.Type.Filled;
            Set(ui, "ammoBarBG", ammoBG);
            Set(ui, "ammoBar", ammo);
            var dashBG = Rect("DashBarBG", hud.transform, new Vector2(150, 10));
            Set(ui, "dashBarBG", dashBG);
            Set(ui, "dashBar", Rect("DashBar", dashBG, new Vector2(150, 10)));

            var zoneWarning = Part("ZoneIndication", hud.transform, true);
            Text("ZoneWarning", zoneWarning.transform, "The zone is closing!");
            zoneWarning.SetActive(false);
            Set(ui, "zoneIndication", zoneWarning);
            Set(ui, "zoneTimer", Text("ZoneTimer", hud.transform));

            var icon = Image("PlayerIcon", hud.transform);
            Image("PlayerIconMask", icon.transform);
            Set(ui, "playerIcon", icon);
            Set(ui, "spriteIcon", new[] { Sprite("Icon_A"), Sprite("Icon_B") });
            Set(ui, "spriteMask", new[] { Sprite("Mask_A"), Sprite("Mask_B") });
            Set(ui, "nickname", Text("PlayerNickname", hud.transform));
            Set(ui, "model", model);

            var respawn = Image("RespawnOverlay", hud.transform);
            respawn.material = new Material((Shader)null) { name = "RespawnTransition" };
            Set(health, "imageRespawn", respawn);

            var speedLines = Part("SpeedLines", hud.transform, true).AddComponent<ST_Speed_Lines>();
            Set(speedLines, "shaderCanvasTransf", speedLines.transform);
            Set(speedLines, "speedLineImage", SpeedLine());

            // Result panel: Player_UI_Manager shows it with the "Letter" trigger and puts the win or loss picture on
            // Letter/Result; the console shows that picture's name as "ResultTitle".
            var result = Part("ResultPanel", hud.transform, true);
            result.AddComponent<Animator>();
            var letter = Part("Letter", result.transform, true);
            var picture = Image("Result", letter.transform);
            var title = picture.gameObject.AddComponent<ImageCaption>();
            Set(title, "image", picture);
            Set(title, "caption", Text("ResultTitle", letter.transform));
            Set(ui, "imagesResult", new[] { Sprite("Victory"), Sprite("Defeat") });
            Set(ui, "resultNameText", Text("ResultName", result.transform));
            Set(ui, "resultText", Text("ResultStats", result.transform, "Kills [Kills] - Enemies [Puppet] - Level [Lvl] - Chests [Chest]"));
            var spectatePanel = Part("Spectate", result.transform, true);
            Call(spectatePanel.transform, "StartSpectate", spectate, "StartSpectate");
            Call(spectatePanel.transform, "NextPlayer", spectate, "SwitchSpectateTarget", 1);
            Call(spectatePanel.transform, "PreviousPlayer", spectate, "SwitchSpectateTarget", -1);
            Call(spectatePanel.transform, "LeaveGame", spectate, "Leave");
            Set(ui, "spectatorNickname", Text("SpectatedPlayer", spectatePanel.transform));
            Set(ui, "resultUI", result);
            result.SetActive(false);
        }

        /// <summary>The weapon: Weapon_Config values of a plain automatic rifle.</summary>
        internal static Weapon_Config Weapon()
        {
            if (weapon != null) return weapon;
            weapon = ScriptableObject.CreateInstance<Weapon_Config>();
            weapon.name = WeaponID;
            weapon.weaponID = WeaponID;
            weapon.weaponType = WeaponType.Ranged;
            weapon.weaponIcon = Sprite(WeaponID);
            weapon.damage = 10f;           // 10 hits from full health (100), before the DAMAGE stat (1)
            weapon.fireRate = 0.2f;        // 5 shots a second
            weapon.range = 100f;
            weapon.hitMask = Physics.DefaultRaycastLayers; // every layer but Ignore Raycast: players (Player_Damageable), enemies, walls
            weapon.maxAmmo = 30;
            weapon.reloadRate = 10f;       // rounds a second, once regeneration starts
            weapon.reloadDelay = 1.5f;     // seconds after the last shot
            weapon.spreadAngle = 1.5f;
            weapon.spreadMultADS = 0.5f;
            weapon.burstCooldown = 0.3f;
            return weapon;
        }

        static StatClass_SO StatClass()
        {
            if (statClass != null) return statClass;
            statClass = ScriptableObject.CreateInstance<StatClass_SO>();
            statClass.name = "PlayerClass";
            Set(statClass, "health", 100f);
            Set(statClass, "moveSpeed", 50f);  // Player_Movement's own default speed
            Set(statClass, "damage", 1f);      // multiplies the weapon's damage
            statClass.levelStats = new List<StatType> { StatType.HEALTH, StatType.MOVE_SPEED };
            return statClass;
        }

        static GameObject Trail()
        {
            if (trail != null) return trail;
            trail = GameObject.CreateAsset("BulletTrail");
            trail.AddComponent<TrailRenderer>().material = new Material((Shader)null) { name = "Trail" };
            trail.AddComponent<BulletTrail>();
            return trail;
        }

        static GameObject Decal()
        {
            if (decal != null) return decal;
            decal = GameObject.CreateAsset("ImpactDecal");
            decal.AddComponent<DecalProjector>().material = new Material((Shader)null) { name = "Decal" };
            decal.AddComponent<ImpactDecalRandomizer>();
            return decal;
        }

        static GameObject SpeedLine()
        {
            if (speedLine != null) return speedLine;
            speedLine = GameObject.CreateAsset("SpeedLine");
            speedLine.AddComponent<Image>();
            return speedLine;
        }

        static GameObject PlayerIcon()
        {
            if (playerIcon != null) return playerIcon;
            playerIcon = GameObject.CreateAsset("PlayerIcon");
            playerIcon.AddComponent<RectTransform>();
            Set(playerIcon.AddComponent<PlayerIconEntry>(), "icon", Image("Icon", playerIcon.transform));
            return playerIcon;
        }

        // Parts of a prefab: each is an asset itself, so nothing of it joins the loop, the queries or the physics
        // until the prefab is instantiated.
        static RectTransform Rect(string name, Transform parent, Vector2 size)
        {
            var rect = (RectTransform)Part(name, parent, true).transform;
            rect.sizeDelta = size;
            return rect;
        }
        static Sprite Sprite(string name) => new Sprite { name = name, texture = Texture2D.whiteTexture, rect = new Rect(0, 0, 4, 4) };
        static void Call(Transform parent, string name, MonoBehaviour target, string method, int? argument = null)
        {
            var go = Part(name, parent, true);
            go.AddComponent<Image>();
            go.AddComponent<Button>();
            var call = go.AddComponent<ButtonCall>();
            Set(call, "target", target);
            Set(call, "method", method);
            Set(call, "hasArgument", argument.HasValue);
            Set(call, "argument", argument ?? 0);
        }
    }

    /// <summary>
    /// A button's persistent onClick call, as a prefab file keeps it (target object, method name, int argument): the
    /// UnityEvent stand-in keeps only listeners added in code, and those are not copied by Instantiate.
    /// </summary>
    public class ButtonCall : MonoBehaviour
    {
        [SerializeField] MonoBehaviour target;
        [SerializeField] string method;
        [SerializeField] bool hasArgument;
        [SerializeField] int argument;

        void Awake() => GetComponent<Button>().onClick.AddListener(Fire);

        void Fire()
        {
            if (target == null) return;
            var m = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            m?.Invoke(target, hasArgument ? new object[] { argument } : null);
        }
    }

    /// <summary>The console's view of a picture: the name of the sprite that an Image shows, as a text (win or loss).</summary>
    public class ImageCaption : MonoBehaviour
    {
        [SerializeField] Image image;
        [SerializeField] TMP_Text caption;

        void LateUpdate()
        {
            string shown = image != null && image.sprite != null ? image.sprite.name : "";
            if (caption.text != shown) caption.text = shown;
        }
    }

    /// <summary>The console's view of a bar: its fill (width over the background's width) as a percentage text.</summary>
    public class BarCaption : MonoBehaviour
    {
        [SerializeField] RectTransform bar;
        [SerializeField] RectTransform background;
        [SerializeField] TMP_Text caption;

        void LateUpdate()
        {
            float full = background.sizeDelta.x;
            int percent = full > 0 ? Mathf.RoundToInt(100f * Mathf.Max(0f, bar.sizeDelta.x) / full) : 0;
            string shown = $"{percent}%";
            if (caption.text != shown) caption.text = shown;
        }
    }
}
