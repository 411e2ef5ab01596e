// The start: the loot assets that the game loads from Resources (what the project's Resources folder holds): the item,
// inventory and drop-table databases, loaded by their type names (DatabaseTemplate), the item prefabs and "ChestPrefab";
// and the loot parts of the local player prefab (hotbar, interaction, stat inventory and stat panel, explosive and heal
// stocks with their HUDs, level bar, third-person weapon models). Missing art is a blank placeholder.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Loot;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Host.Scenes;

namespace Host
{
    public static class LootAssets
    {
        /// <summary>The hotbar's InventoryData id. The hotbar in the player prefab is a serialized Inventory whose data id
        /// is not serialized, so the loaded copy reports 0: the data it registers with is the one with id 0.</summary>
        public const int HotbarDataID = 0;
        public const int ChestTableID = 1;

        public static ItemData Blaster, Shotgun, Vitality, Medkit, Grenade, Landmine, PowerShard;
        public static InventoryData HotbarData;
        public static DropTable ChestTable;
        /// <summary>The rooms' drop table (Room_Creation.dropTables).</summary>
        public static DropTable Table { get { Build(); return ChestTable; } }
        /// <summary>Prefabs: the item picked up with Interact, the one collected by walking into it, the chest, and a placed
        /// landmine (MineProjectile with its sensor).</summary>
        public static GameObject Pickup, Collectible, Chest, Mine;
        public static readonly ItemRarity[] Rarities = { ItemRarity.Common, ItemRarity.Rare, ItemRarity.Epic, ItemRarity.Legendary };
        static readonly float[] RarityFactors = { 1f, 1.5f, 2f, 3f };
        static ItemDataDB items;
        static InventoryDataDB inventories;
        static DropTableDB tables;

        /// <summary>Registers the databases and "ChestPrefab" with Resources (built once).</summary>
        public static void Register()
        {
            Build();
            Resources.Register(nameof(ItemDataDB), items);
            Resources.Register(nameof(InventoryDataDB), inventories);
            Resources.Register(nameof(DropTableDB), tables);
            Resources.Register("ChestPrefab", Chest);
        }

        static void Build()
        {
            if (items != null) return;
            Pickup = PickupPrefab();
            Collectible = CollectiblePrefab();
            Chest = ChestPrefab();
            Mine = MinePrefab();
            var pickup = Pickup.GetComponent<ItemEntity_Pickup>();

            Blaster = Item(1, "Blaster", ItemType.WeaponPrimary, ItemRarity.Common, PlayerPrefabs.Weapon(), pickup);
            Shotgun = Item(2, "Shotgun", ItemType.WeaponPrimary, ItemRarity.Rare, ShotgunConfig(), pickup);
            Vitality = Item(3, "Vitality", ItemType.Any, ItemRarity.Rare, VitalityItem(), pickup);
            Medkit = Item(4, "Medkit", ItemType.Any, ItemRarity.Rare, Config("Medkit", WeaponType.Heal, ThrowableType.Bomb), pickup);
            Grenade = Item(5, "Grenade", ItemType.Throwable, ItemRarity.Common, Config("Grenade", WeaponType.Bomb, ThrowableType.Bomb), pickup);
            Landmine = Item(6, "Landmine", ItemType.Throwable, ItemRarity.Common, Config("Landmine", WeaponType.Bomb, ThrowableType.Mine), pickup);
            var shard = ScriptableObject.CreateInstance<ModifierClass_SO>();
            shard.name = "PowerShard";
            shard.type = StatType.DAMAGE;
            shard.multiplication = ModifierType.PERCENT;
            shard.value = 10f;
            PowerShard = Item(7, "PowerShard", ItemType.Any, ItemRarity.Common, shard, Collectible.GetComponent<ItemEntity_Collectible>());

            HotbarData = Inventory(HotbarDataID, "Hotbar", ItemType.Any, ItemType.Any, ItemType.Any);
            ChestTable = DropTable(ChestTableID, "ChestTable", (Shotgun, 3), (Vitality, 2), (Medkit, 2), (Grenade, 2), (Landmine, 1), (PowerShard, 2));

            items = Database<ItemDataDB>(Blaster, Shotgun, Vitality, Medkit, Grenade, Landmine, PowerShard);
            inventories = Database<InventoryDataDB>(HotbarData);
            tables = Database<DropTableDB>(ChestTable);
        }

        // ---- Data: ids and serialized fields as the asset files hold them.

        public static ItemData Item(int id, string name, ItemType type, ItemRarity rarity, ScriptableObject script, ItemEntity prefab)
        {
            var data = ScriptableObject.CreateInstance<ItemData>();
            data.name = name;
            Set(data, "m_id", id);
            Set(data, "m_name", name);
            Set(data, "m_type", type);
            Set(data, "m_rarity", rarity);
            Set(data, "m_script", script);
            Set(data, "m_prefab", prefab);
            return data;
        }

        public static InventoryData Inventory(int id, string name, params ItemType[] slotTypes)
        {
            var data = ScriptableObject.CreateInstance<InventoryData>();
            data.name = name;
            Set(data, "m_id", id);
            Set(data, "m_slots", slotTypes.Select(t => { var slot = new SlotData(); Set(slot, "m_type", t); return slot; }).ToArray());
            return data;
        }

        /// <summary>A drop table whose entries weigh their base weight (multiplier 1, as the editor computes finalWeight)
        /// and whose total is their sum, unless another total is given.</summary>
        public static DropTable DropTable(int id, string name, params (ItemData item, float weight)[] pool) => DropTable(id, name, null, pool);
        public static DropTable DropTable(int id, string name, float? total, params (ItemData item, float weight)[] pool)
        {
            var table = ScriptableObject.CreateInstance<DropTable>();
            table.name = name;
            Set(table, "m_id", id);
            Set(table, "m_dropPool", pool.Select(p => new ItemWeight { item = p.item, baseWeight = p.weight, multiplier = 1f, finalWeight = p.weight }).ToList());
            Set(table, "m_multipliers", new List<LootWeight>());
            Set(table, "totalWeight", total ?? pool.Sum(p => p.weight));
            return table;
        }

        static T Database<T>(params DatabaseObject[] entries) where T : DataBaseTemplateBase
        {
            var db = ScriptableObject.CreateInstance<T>();
            db.name = typeof(T).Name;
            var list = Field<System.Collections.IList>(db, "m_dataBaseList");
            foreach (var e in entries) list.Add(e);
            return db;
        }

        static Weapon_Config ShotgunConfig()
        {
            var config = Config("Shotgun", WeaponType.Ranged, ThrowableType.Bomb);
            config.damage = 25f;
            config.fireRate = 0.8f;
            config.range = 30f;
            config.maxAmmo = 6;
            config.reloadRate = 3f;
            config.spreadAngle = 4f;
            return config;
        }

        static Weapon_Config Config(string id, WeaponType type, ThrowableType throwable)
        {
            var config = ScriptableObject.CreateInstance<Weapon_Config>();
            config.name = config.weaponID = id;
            config.weaponType = type;
            config.throwableType = throwable;
            config.weaponIcon = Sprite(id);
            config.bigHealSprite = Sprite(id + "_Big");
            return config;
        }

        static StatItem_SO VitalityItem()
        {
            var item = ScriptableObject.CreateInstance<StatItem_SO>();
            item.name = item.displayName = "Vitality";
            item.id = "vitality";
            item.description = "More health, harder hits.";
            item.icon = Sprite("Vitality");
            item.modifiers = new List<StatModifier>
            {
                new StatModifier(StatType.HEALTH, 10f, ModifierType.FLAT),
                new StatModifier(StatType.DAMAGE, 20f, ModifierType.PERCENT),
            };
            return item;
        }

        // ---- Prefabs.

        /// <summary>An item picked up with Interact: a solid box that rests on the floor and a trigger sphere that the
        /// interaction ray finds, a rigidbody that the drop throws, the model's attach point, the hover prompt (hidden until hovered) and the
        /// world label (WorldItem_UI: name, rarity, silhouette, four stars).</summary>
        static GameObject PickupPrefab()
        {
            var root = GameObject.CreateAsset("ItemPickup");
            var entity = root.AddComponent<ItemEntity_Pickup>();
            root.AddComponent<BoxCollider>().size = new Vector3(0.6f, 0.4f, 0.6f);
            var sphere = root.AddComponent<SphereCollider>();
            sphere.isTrigger = true;
            sphere.radius = 0.6f;
            root.AddComponent<Rigidbody>().freezeRotation = true;
            Set(entity, "m_attachPoint", Part("Model", root.transform).transform);
            var prompt = Part("PickupPrompt", root.transform, true);
            Text("Prompt", prompt.transform, "Pick up");
            prompt.SetActive(false);
            Set(entity, "canvas", prompt);

            var label = Part("ItemUI", root.transform, true);
            label.transform.localPosition = new Vector3(0, 0.8f, 0);
            var ui = label.AddComponent<WorldItem_UI>();
            Set(ui, "weaponNameText", Text("ItemName", label.transform));
            Set(ui, "rarityText", Text("ItemRarity", label.transform));
            var silhouette = Part("Silhouette", label.transform, true);
            var silhouetteImage = silhouette.AddComponent<Image>();
            silhouette.AddComponent<AdaptiveSilhouette>();
            Set(ui, "silhouette", silhouetteImage);
            Set(ui, "raretyImage", Image("RarityBackground", label.transform));
            var stars = Part("Stars", label.transform, true);
            for (int i = 0; i < 4; i++) Image("Star" + i, stars.transform);
            Set(ui, "starsParent", stars);
            return root;
        }

        /// <summary>An item collected by walking into it: a trigger sphere that meets the player, a solid box that rests on
        /// the floor and a rigidbody that the drop throws.</summary>
        static GameObject CollectiblePrefab()
        {
            var root = GameObject.CreateAsset("ItemCollectible");
            var entity = root.AddComponent<ItemEntity_Collectible>();
            root.AddComponent<BoxCollider>().size = new Vector3(0.3f, 0.3f, 0.3f);
            var sphere = root.AddComponent<SphereCollider>();
            sphere.isTrigger = true;
            sphere.radius = 0.8f;
            root.AddComponent<Rigidbody>().freezeRotation = true;
            Set(entity, "m_attachPoint", Part("Model", root.transform).transform);
            return root;
        }

        /// <summary>The chest: a solid box that the interaction ray hits, its model's Animator ("Open" trigger), the hover
        /// prompt (hidden until hovered), and the spawn point the drops leave from. The spawn point faces backwards in the chest: the drop's
        /// rotation is a yaw of its local rotation's y times its world rotation, so the two half turns give the chest's
        /// own facing (a spawn point without a turn would give a zero rotation).</summary>
        static GameObject ChestPrefab()
        {
            var root = GameObject.CreateAsset("Chest");
            var chest = root.AddComponent<ChestEntity>();
            var box = root.AddComponent<BoxCollider>();
            box.size = new Vector3(1.2f, 1f, 0.8f);
            box.center = new Vector3(0, 0.5f, 0);
            var model = Part("ChestModel", root.transform);
            Set(chest, "m_animator", model.AddComponent<Animator>());
            Set(chest, "m_animationTrigger", "Open");
            var spawn = Part("ItemSpawnPoint", root.transform);
            spawn.transform.localPosition = new Vector3(0, 1f, 0.5f);
            spawn.transform.localRotation = Quaternion.Euler(0, 180f, 0);
            Set(chest, "m_itemSpawnPoint", spawn.transform);
            var prompt = Part("ChestPrompt", root.transform, true);
            Text("Prompt", prompt.transform, "Open");
            prompt.SetActive(false);
            Set(chest, "canvas", prompt);
            Set(chest, "itemToDrop", (byte)4);
            Set(chest, "itemDelay", 0.3f);
            Set(chest, "throwPower", 4f);
            return root;
        }

        /// <summary>A placed landmine: MineProjectile, and its sensor (a trigger sphere with MineTrigger) as a child.</summary>
        static GameObject MinePrefab()
        {
            var root = GameObject.CreateAsset("Landmine");
            var mine = root.AddComponent<MineProjectile>();
            Set(mine, "damage", 50f);
            Set(mine, "explosionRadius", 4f);
            Set(mine, "armDelay", 1f);
            var sensor = Part("Sensor", root.transform);
            var trigger = sensor.AddComponent<SphereCollider>();
            trigger.isTrigger = true;
            trigger.radius = 1.5f;
            sensor.AddComponent<MineTrigger>();
            return root;
        }

        // ---- The local player's loot parts.

        /// <summary>
        /// Adds to the local player prefab (Client) what the loot scripts use: "Hotbar" (HotbarComponent: the hotbar that
        /// registers with the loot manager and its starting items; WeaponController switches its slots), the
        /// PlayerInteractionComponent on the body (Interact ray from the camera, walking into collectibles), the
        /// third-person weapon models (Player3rdp_WeaponSwitch), the weapon models of the loot weapons, and under "HUD":
        /// the explosive and heal stocks and their HUDs, the stat inventory, the stat panel (StatPanel action), the level
        /// bar, and captions that show on the console what these draw.
        /// </summary>
        public static void PlayerParts(Transform root)
        {
            Build();
            var body = root.Find("Player");
            var stats = body.GetComponent<PlayerStats>();
            var health = body.GetComponent<Player_Health>();
            var level = body.GetComponentInChildren<PlayerLevel>();
            var controller = root.GetComponentInChildren<WeaponController_Online>();
            var camera = root.GetComponentInChildren<Camera>().transform;
            var hud = root.Find("HUD");

            var hotbar = Part("Hotbar", root).AddComponent<HotbarComponent>();
            Set(hotbar, "m_hotbar", new Hotbar(HotbarData));
            Set(hotbar, "m_inventoryData", HotbarData);
            Set(hotbar, "m_startingItems", new List<ItemData> { Blaster, Shotgun });
            Set(controller, "hotbarComponent", hotbar);
            WeaponModels(root, body, controller);

            // Stocks and stat inventory first: the interaction and the HUDs read them.
            var stocks = Part("Stocks", hud, true);
            stocks.AddComponent<ExplosiveInventory>();
            stocks.AddComponent<HealInventory>();
            var statInventory = Part("StatInventory", hud, true).AddComponent<StatInventory>();

            var interaction = body.gameObject.AddComponent<PlayerInteractionComponent>();
            Set(interaction, "m_hotbar", hotbar);
            Set(interaction, "m_transform", camera);
            Set(interaction, "playerStats", stats);
            Set(interaction, "statInventory", statInventory);
            Set(interaction, "weaponController", controller);

            var hotbarView = Part("HotbarView", hud, true).AddComponent<HotbarCaption>();
            Set(hotbarView, "hotbar", hotbar);
            Set(hotbarView, "caption", Text("HotbarSlots", hotbarView.transform));

            ConsumableHud(hud);
            StatPanel(hud, stats, health, statInventory);
            LevelBar(hud, level);
        }

        /// <summary>The loot weapons' first-person models beside the starting one, and the third-person models on the body
        /// (Player3rdp_WeaponSwitch shows the held one).</summary>
        static void WeaponModels(Transform root, Transform body, WeaponController_Online controller)
        {
            var visual = root.GetComponentInChildren<Weapon_Visual>();
            var models = Field<List<WeaponModelAnim>>(visual, "weaponModelsList");
            var firstPerson = models[0].modelObject.transform.parent;
            models.Add(new WeaponModelAnim { weaponID = "Shotgun", modelObject = Mesh("Shotgun_Mesh", firstPerson, "Weapon") });

            var thirdPerson = Part("Weapons_3rdp", body.Find("Player_Model"));
            var switcher = thirdPerson.AddComponent<Player3rdp_WeaponSwitch>();
            Set(switcher, "weaponModelsList", new List<WeaponModelAnim>
            {
                new WeaponModelAnim { weaponID = Blaster.Name, modelObject = Mesh("Blaster_3rdp", thirdPerson.transform, "Tank") },
                new WeaponModelAnim { weaponID = Shotgun.Name, modelObject = Mesh("Shotgun_3rdp", thirdPerson.transform, "Tank") },
            });
            Set(switcher, "defaultWeaponID", Blaster.Name);
            Set(switcher, "controller", controller);
            Set(switcher, "plrAnimator", thirdPerson.AddComponent<Animator>());
        }

        /// <summary>Explosive HUD (grenade and landmine icons, the selected one's count) and heal HUD (one icon a rarity,
        /// the selected rarity's count), with captions naming the icons shown.</summary>
        static void ConsumableHud(Transform hud)
        {
            var explosives = Part("ExplosiveHUD", hud, true);
            var icons = new[] { Image("GrenadeIcon", explosives.transform), Image("LandmineIcon", explosives.transform) };
            Set(explosives.AddComponent<ExplosiveHud_Manager>(), "explosiveSprites", icons);
            Set(explosives.AddComponent<ExplosiveQuantity_HUD>(), "quantityText", Text("ExplosiveCount", explosives.transform));
            Caption(explosives.transform, "ExplosiveSelected", icons.Select(i => i.gameObject).ToArray());

            var heals = Part("HealHUD", hud, true);
            var entries = Rarities.Select(r => new HealHUD_Manager.HealSpriteEntry { image = Image("Heal" + r, heals.transform), rarity = r }).ToArray();
            var manager = heals.AddComponent<HealHUD_Manager>();
            Set(manager, "healSprites", entries);
            Set(manager, "quantityText", Text("HealCount", heals.transform));
            Caption(heals.transform, "HealSelected", entries.Select(e => e.image.gameObject).ToArray());
        }

        /// <summary>StatContainer (the stats the panel lists), StatisticUI (the panel shown while StatPanel is held, its stat
        /// rows and health), the stat inventory's cards in the panel, and a caption that lists the panel while shown.</summary>
        static void StatPanel(Transform hud, PlayerStats stats, Player_Health health, StatInventory inventory)
        {
            var container = Part("StatContainer", hud, true).AddComponent<StatContainer>();
            Set(container, "playerStats", stats);
            container.itemRaritiesColors = Rarities.Select(r => new ItemRarityColor { rarity = r, color = WorldItem_UI.GetRarityColor(r) }).ToList();

            var statUI = Part("StatUI", hud, true);
            var panel = Part("StatPanel", statUI.transform, true);
            var statisticUI = statUI.AddComponent<StatisticUI>();
            var row = GameObject.CreateAsset("StatRow");
            row.AddComponent<RectTransform>();
            row.AddComponent<TextMeshProUGUI>();
            Set(statisticUI, "statUITemplate", row);
            Set(statisticUI, "statParent", Part("StatList", panel.transform, true).transform);
            Set(statisticUI, "healthText", Text("StatHealth", statUI.transform));
            Set(statisticUI, "canvas", hud);
            Set(statisticUI, "statPanel", panel);
            Set(statisticUI, "playerHealth", health);
            Set(statisticUI, "statInventory", inventory);

            Set(inventory, "playerStats", stats);
            Set(inventory, "statInventoryUI", Part("StatItems", panel.transform, true));
            Set(inventory, "statItemTemplate", StatCard());
            inventory.raritiesFactors = Rarities.Select((r, i) => new RarityFactorStatItem { rarity = r, factor = RarityFactors[i] }).ToList();

            var view = Part("StatPanelView", statUI.transform, true).AddComponent<PanelCaption>();
            Set(view, "panel", panel);
            Set(view, "caption", Text("StatPanelShown", view.transform));
        }

        /// <summary>A stat item's card in the stat inventory (StatItemUI): name, rarity, description, amount, icons, and a
        /// line a modifier.</summary>
        static GameObject StatCard()
        {
            var card = GameObject.CreateAsset("StatItemCard");
            card.AddComponent<RectTransform>();
            var ui = card.AddComponent<StatItemUI>();
            var line = GameObject.CreateAsset("StatItemLine");
            line.AddComponent<RectTransform>();
            line.AddComponent<TextMeshProUGUI>();
            Set(ui, "statItemText", line);
            Set(ui, "statsLayout", Part("StatItemLines", card.transform, true));
            Set(ui, "itemName", Text("StatItemName", card.transform));
            Set(ui, "itemRarity", Text("StatItemRarity", card.transform));
            Set(ui, "statItemDescription", Text("StatItemDescription", card.transform));
            ui.itemAmountText = Text("StatItemAmount", card.transform);
            Set(ui, "statItemIcon", Image("StatItemIcon", card.transform));
            Set(ui, "statItemPanelIcon", Image("StatItemPanelIcon", card.transform));
            Set(ui, "rarityPanel", Image("StatItemRarityPanel", card.transform));
            return card;
        }

        /// <summary>The level bar (LevelUI): the XP bar with its fill as a percentage caption, the XP text and the level.</summary>
        static void LevelBar(Transform hud, PlayerLevel level)
        {
            var root = Part("LevelBar", hud, true);
            var ui = root.AddComponent<LevelUI>();
            var background = (RectTransform)Part("XPBarBG", root.transform, true).transform;
            background.sizeDelta = new Vector2(200, 10);
            var fill = (RectTransform)Part("XPBar", background, true).transform;
            fill.sizeDelta = new Vector2(0, 10);
            Set(ui, "playerLevel", level);
            Set(ui, "xpBarBackground", background);
            Set(ui, "xpBarFill", fill);
            Set(ui, "xpTextAmount", Text("XPAmount", root.transform));
            Set(ui, "levelTextAmount", Text("Level", root.transform, "1"));
            var bar = background.gameObject.AddComponent<BarCaption>();
            Set(bar, "bar", fill);
            Set(bar, "background", background);
            Set(bar, "caption", Text("XPBarFill", root.transform));
        }

        // ---- Builders (parts of a prefab are assets themselves until it is instantiated).

        static GameObject Mesh(string name, Transform parent, string material)
        {
            var go = Part(name, parent);
            go.AddComponent<MeshRenderer>().material = new Material((Shader)null) { name = material };
            return go;
        }
        static void Caption(Transform parent, string name, GameObject[] shown)
        {
            var caption = Part(name + "View", parent, true).AddComponent<ShownCaption>();
            Set(caption, "objects", shown);
            Set(caption, "caption", Text(name, caption.transform));
        }
        static Sprite Sprite(string name) => new Sprite { name = name, texture = Texture2D.whiteTexture, rect = new Rect(0, 0, 4, 4) };
        static T Field<T>(object target, string name)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
                if (t.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly) is { } f)
                    return (T)f.GetValue(target);
            throw new System.MissingFieldException(target.GetType().Name, name);
        }
    }

    /// <summary>The console's view of the hotbar: its registered id and each slot's item, the selected one in brackets
    /// (e.g. "#1 [Blaster] Shotgun -"); empty until the hotbar has its id.</summary>
    public class HotbarCaption : MonoBehaviour
    {
        [SerializeField] HotbarComponent hotbar;
        [SerializeField] TMP_Text caption;

        void LateUpdate()
        {
            var bar = hotbar != null ? hotbar.Hotbar : null;
            string shown = bar == null || bar.ID <= 0 ? "" : $"#{bar.ID} " + string.Join(" ", Enumerable.Range(0, bar.Size).Select(i =>
            {
                string item = bar[i].Item?.Data.Name ?? "-";
                return i == bar.GetSelectedSlotIndex() ? $"[{item}]" : item;
            }));
            if (caption.text != shown) caption.text = shown;
        }
    }

    /// <summary>The console's view of icons: the names of those shown (e.g. the selected explosive's icon).</summary>
    public class ShownCaption : MonoBehaviour
    {
        [SerializeField] GameObject[] objects;
        [SerializeField] TMP_Text caption;

        void LateUpdate()
        {
            string shown = string.Join(", ", objects.Where(o => o != null && o.activeSelf).Select(o => o.name));
            if (caption.text != shown) caption.text = shown;
        }
    }

    /// <summary>The console's view of a panel: while it is shown, its texts (rich-text tags dropped) joined by " | ".</summary>
    public class PanelCaption : MonoBehaviour
    {
        [SerializeField] GameObject panel;
        [SerializeField] TMP_Text caption;

        void LateUpdate()
        {
            string shown = panel == null || !panel.activeInHierarchy ? "" : string.Join(" | ", panel.GetComponentsInChildren<TMP_Text>()
                .Select(t => Regex.Replace(t.text ?? "", "<.*?>", " ").Trim()).Where(t => t.Length > 0));
            if (caption.text != shown) caption.text = shown;
        }
    }
}
