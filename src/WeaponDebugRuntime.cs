/*
 * Watches a weapon component and its controller by reading their private fields through
 * reflection, and infers shots, burst starts and ends, and blocked burst frames by comparing each
 * frame's values with the ones saved the frame before. Awake finds the components, binds the
 * fields and opens a log file. Log sends every message to a 30-entry in-memory buffer, the Unity
 * console and the file. Update does the detection and stores the previous values last. OnGUI draws
 * a panel of live values, counters and the buffered messages, and F1 shows or hides it.
 */
using UnityEngine;
using System.Reflection;

/// <summary>
/// MonoBehaviour runtime pour debug des armes — fonctionne sur Editor ET build.
/// Placer sur le même GameObject que WeaponController_Online.
/// </summary>
public class WeaponDebugRuntime : MonoBehaviour
{
    /// <summary>
    /// F1 in Update flips this flag, and OnGUI draws nothing while it is false.
    /// </summary>
    private bool showOverlay = true;

    /// <summary>
    /// The controller is looked up only on this GameObject, and logicWeapon on this object or its
    /// children. If either is missing, Update returns early and the panel shows a warning instead
    /// of stats.
    /// </summary>
    private WeaponController_Online controller;
    private Ranged_Weapon_Online     logicWeapon;

    // Réflexion pour lire champs privés
    private FieldInfo fi_nextShootTime;
    /// <summary>
    /// A field that is not found stays null, and every read then falls back to -1 (or false for
    /// isBursting) instead of calling GetValue.
    /// </summary>
    private FieldInfo fi_currentAmmo;
    private FieldInfo fi_lastShootTime;
    /// <summary>
    /// Read only by the overlay, not by Update's detection.
    /// </summary>
    private FieldInfo fi_currentBloom;
    private FieldInfo fi_isBursting;

    // Log buffer (affiché dans l'overlay)
    private const int MAX_LOGS = 30;
    /// <summary>
    /// Log keeps this list at MAX_LOGS entries or fewer by dropping the oldest entry first.
    /// </summary>
    private readonly System.Collections.Generic.List<LogEntry> logs = new();
    private Vector2 scrollPos;

    // State tracking
    private float prev_nextShootTime = -1f;
    private float prev_currentAmmo   = -1f;
    private bool  prev_isBursting    = false;
    /// <summary>
    /// Reset when a burst starts, and incremented only for shots detected while the controller
    /// reports a burst in progress.
    /// </summary>
    private int   burstShotsFired    = 0;
    private int   totalShotsFired    = 0;
    /// <summary>
    /// Counts frames, not attempts: each frame of a burst spent waiting on an unchanged future
    /// nextShootTime adds one.
    /// </summary>
    private int   blockedByCanShoot  = 0;

    // Overlay styles (défini lazy)
    private GUIStyle boxStyle;
    private GUIStyle labelStyle;
    private GUIStyle titleStyle;
    /// <summary>
    /// Styles copy GUI.skin, which can only be read during OnGUI, so they are built on the first
    /// draw rather than in Awake.
    /// </summary>
    private bool     stylesInitialized = false;

    // Fichier log (via StreamWriter)
    private System.IO.StreamWriter fileWriter;
    private string logPath;

    // ─────────────────────────────────────────
    void Awake()
    {
        controller  = GetComponent<WeaponController_Online>();
        logicWeapon = GetComponentInChildren<Ranged_Weapon_Online>();

        // These messages, and the field checks from BindReflection, come before InitFileLogger, so
        // fileWriter is still null and they reach only the overlay and the console, not the file.
        if (controller == null) Log("⚠ WeaponController_Online non trouvé !", Color.red);
        if (logicWeapon == null) Log("⚠ Ranged_Weapon_Online non trouvé !", Color.red);
        else BindReflection();

        InitFileLogger();

        Log("=== WeaponDebugRuntime démarré ===", Color.cyan);
        Log($"Platform: {Application.platform}", Color.white);
        Log($"Log path: {logPath}", Color.white);
    }

    void OnDestroy()
    {
        // The writer stays null when opening the file failed, hence the null-conditional.
        fileWriter?.Close();
    }

    // ─────────────────────────────────────────
    void BindReflection()
    {
        // With only NonPublic and Instance, public fields are not matched, and neither are private
        // fields declared on a base class.
        const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
        var weaponType = typeof(Ranged_Weapon_Online);
        fi_nextShootTime = weaponType.GetField("nextShootTime",  flags);
        fi_currentAmmo   = weaponType.GetField("currentAmmo",    flags);
        fi_lastShootTime = weaponType.GetField("lastShootTime",  flags);
        fi_currentBloom  = weaponType.GetField("currentBloom",   flags);

        var controllerType = typeof(WeaponController_Online);
        fi_isBursting = controllerType.GetField("isBursting", flags);

        CheckField(fi_nextShootTime, "nextShootTime");
        CheckField(fi_currentAmmo,   "currentAmmo");
        CheckField(fi_lastShootTime, "lastShootTime");
        CheckField(fi_currentBloom,  "currentBloom");
        CheckField(fi_isBursting,    "isBursting");
    }

    void CheckField(FieldInfo fi, string name)
    {
        if (fi == null)
            Log($"⚠ Champ '{name}' introuvable par réflexion !", Color.red);
        else
            Log($"✓ Champ '{name}' bindé", Color.green);
    }

    // ─────────────────────────────────────────
    void InitFileLogger()
    {
        // persistentDataPath is writable on both editor and player builds, so the same path code
        // serves both.
        logPath = System.IO.Path.Combine(
            Application.persistentDataPath, "WeaponDebug.log");
        try
        {
            // Passing false overwrites the file on each run. AutoFlush pushes each line to disk at
            // once, so the log survives a crash.
            fileWriter = new System.IO.StreamWriter(logPath, false);
            fileWriter.AutoFlush = true;
            fileWriter.WriteLine($"=== WeaponDebug Log — {System.DateTime.Now} ===");
        }
        catch (System.Exception e)
        {
            // On failure fileWriter stays null, and Log then skips file output without further
            // errors.
            Debug.LogError($"[WeaponDebug] Impossible d'écrire le log : {e.Message}");
        }
    }

    // ─────────────────────────────────────────
    void Log(string message, Color color = default)
    {
        // default(Color) is transparent black (0,0,0,0), which would draw invisible text, so it is
        // read as no color given. Passing Color.clear explicitly is turned into white as well.
        if (color == default) color = Color.white;

        // Buffer overlay
        logs.Add(new LogEntry { time = Time.time.ToString("F2"), message = message, color = color });
        // Example: adding the 31st entry removes index 0, leaving the 30 newest.
        if (logs.Count > MAX_LOGS) logs.RemoveAt(0);

        // Console Unity
        string tag = $"[{Time.time:F2}] {message}";
        Debug.Log($"[WeaponDebug] {tag}");

        // Fichier
        fileWriter?.WriteLine(tag);
    }

    // ─────────────────────────────────────────
    void Update()
    {
        // Touche F1 toggle overlay
        if (Input.GetKeyDown(KeyCode.F1))
            showOverlay = !showOverlay;

        // The field reads below need both instances, so detection is skipped entirely when either
        // is missing.
        if (logicWeapon == null || controller == null) return;

        // Lecture état courant
        float nextShootTime = fi_nextShootTime != null ? (float)fi_nextShootTime.GetValue(logicWeapon) : -1f;
        float currentAmmo   = fi_currentAmmo   != null ? (float)fi_currentAmmo.GetValue(logicWeapon)   : -1f;
        float lastShootTime = fi_lastShootTime != null ? (float)fi_lastShootTime.GetValue(logicWeapon) : -1f;
        // GetValue returns a boxed object, so these casts assume the fields are declared as float
        // and bool.
        bool  isBursting    = fi_isBursting    != null ? (bool) fi_isBursting.GetValue(controller)     : false;

        // Détecter début de burst
        if (isBursting && !prev_isBursting)
        {
            // The rising edge of isBursting (true now, false last frame) marks a new burst.
            burstShotsFired = 0;
            Log($"▶ BURST START | ammo={currentAmmo:F1} | nextShoot={nextShootTime:F3}", Color.yellow);
        }

        // Détecter fin de burst
        if (!isBursting && prev_isBursting)
        {
            // Green only when the shots detected during the burst match the configured burstCount
            // exactly.
            Log($"■ BURST END | tirs réussis={burstShotsFired}/{controller.burstCount}",
                burstShotsFired == controller.burstCount ? Color.green : Color.red);
        }

        // Détecter tir
        if (nextShootTime > prev_nextShootTime && prev_nextShootTime >= 0f)
        {
            // A shot is inferred whenever nextShootTime grows. The prev >= 0 test skips the first
            // frame, where prev is still -1, and also skips unbound fields that read -1. Example:
            // prev 1.20, now 1.45, so one shot is counted. Two increases within a single frame are
            // seen as one shot.
            totalShotsFired++;
            if (isBursting) burstShotsFired++;
            // Example: nextShootTime 1.45 at Time.time 1.30 gives wait 0.150s.
            float wait = nextShootTime - Time.time;
            Log($"💥 TIR #{totalShotsFired} | ammo={currentAmmo:F1} | nextShoot dans {wait:F3}s | burst={isBursting}",
                Color.cyan);
        }

        // Détecter blocage CanShoot pendant burst
        if (isBursting && nextShootTime > Time.time && nextShootTime == prev_nextShootTime && prev_isBursting)
        {
            // nextShootTime n'a pas bougé → un tir a été bloqué
            blockedByCanShoot++;
            // Throttles the console and file to the 1st, 6th, 11th… blocked frame, while the
            // counter still counts every frame.
            if (blockedByCanShoot % 5 == 1)
                Log($"🚫 BLOQUÉ par CanShoot | nextShoot dans {(nextShootTime - Time.time):F3}s", Color.red);
        }

        // Saved only after all comparisons, so each check above compares this frame against the
        // previous one.
        prev_nextShootTime = nextShootTime;
        prev_currentAmmo   = currentAmmo;
        prev_isBursting    = isBursting;
    }

    // ─────────────────────────────────────────
    // OVERLAY GUI — tourne sur Editor ET build
    // ─────────────────────────────────────────
    void OnGUI()
    {
        if (!showOverlay) return;

        InitStyles();

        float panelW = 420f;
        // Height follows the screen (85%), while the width is fixed.
        float panelH = Screen.height * 0.85f;
        Rect panelRect = new Rect(10, 10, panelW, panelH);

        // Fond semi-transparent
        GUI.color = new Color(0f, 0f, 0f, 0.75f);
        // GUI.color tints the white texture into translucent black. Resetting it afterwards keeps
        // later widgets from inheriting the tint.
        GUI.DrawTexture(panelRect, Texture2D.whiteTexture);
        GUI.color = Color.white;

        GUILayout.BeginArea(panelRect);
        GUILayout.Space(6);
        GUILayout.Label("🔫 WEAPON DEBUG  [F1 pour masquer]", titleStyle);
        GUILayout.Space(4);

        // ── ÉTAT COURANT ──
        if (logicWeapon != null && controller != null)
        {
            // Values are read again at draw time, and OnGUI can run several times per frame, so
            // they may differ from what Update saw.
            float nextShoot = fi_nextShootTime != null ? (float)fi_nextShootTime.GetValue(logicWeapon) : -1f;
            float ammo      = fi_currentAmmo   != null ? (float)fi_currentAmmo.GetValue(logicWeapon)   : -1f;
            float bloom     = fi_currentBloom  != null ? (float)fi_currentBloom.GetValue(logicWeapon)  : -1f;
            bool  bursting  = fi_isBursting    != null ? (bool) fi_isBursting.GetValue(controller)    : false;
            // CanShoot is called on the weapon itself on every draw, not read from a field.
            bool  canShoot  = logicWeapon.CanShoot();
            // Clamped for display. Example: nextShoot 3.0 at Time.time 3.2 gives 0, shown green as
            // ready.
            float timeUntil = Mathf.Max(0f, nextShoot - Time.time);

            DrawStat("FireMode",      controller.fireMode.ToString(),           Color.white);
            DrawStat("WeaponConfig",  controller.weaponConfig != null
                                        ? controller.weaponConfig.name : "NULL", Color.white);
            DrawStat("CanShoot",      canShoot ? "✅ OUI" : "❌ NON",
                                        canShoot ? Color.green : Color.red);
            DrawStat("Ammo",          $"{ammo:F1} / {(controller.weaponConfig != null ? controller.weaponConfig.maxAmmo.ToString() : "?")}",
                                        Color.white);
            DrawStat("nextShootTime", $"{nextShoot:F3}  (dans {timeUntil:F3}s)",
                                        timeUntil > 0 ? Color.red : Color.green);
            DrawStat("isBursting",    bursting ? "✅ OUI" : "NON",
                                        bursting ? Color.yellow : Color.white);
            DrawStat("burstCount cfg",    controller.burstCount.ToString(),         Color.white);
            DrawStat("burstInterval",     $"{controller.burstInterval:F3}s",         Color.white);
            DrawStat("burstCooldown",     controller.weaponConfig != null
                                            ? $"{controller.weaponConfig.burstCooldown:F3}s" : "?", Color.white);
            DrawStat("fireRate cfg",      controller.weaponConfig != null
                                            ? $"{controller.weaponConfig.fireRate:F3}s" : "?", Color.white);
            DrawStat("Bloom",         $"{bloom:F3}",                             Color.white);
            DrawStat("Tirs burst OK", $"{burstShotsFired} / {controller.burstCount}",
                                        burstShotsFired == controller.burstCount ? Color.green : Color.yellow);
            DrawStat("Total tirs",    totalShotsFired.ToString(),                Color.white);
            DrawStat("Blocages CanShoot", blockedByCanShoot.ToString(),
                                        blockedByCanShoot > 0 ? Color.red : Color.green);
        }
        else
        {
            GUILayout.Label("⚠ Scripts non trouvés", labelStyle);
        }

        GUILayout.Space(8);

        // Bouton clear logs + afficher le chemin du fichier
        GUILayout.BeginHorizontal();
        // Clears the buffer and two counters, but not burstShotsFired or prev state, and leaves
        // the file untouched.
        if (GUILayout.Button("Vider logs", GUILayout.Width(100)))
        {
            logs.Clear();
            blockedByCanShoot = 0;
            totalShotsFired   = 0;
        }
        // Only logs the path again so it appears in the journal. Nothing is opened.
        if (GUILayout.Button("Ouvrir log path", GUILayout.Width(140)))
        {
            Log($"Log path: {logPath}", Color.cyan);
        }
        GUILayout.EndHorizontal();

        GUILayout.Space(4);
        GUILayout.Label("── Journal ──", titleStyle);

        // ── LOGS SCROLL ──
        scrollPos = GUILayout.BeginScrollView(scrollPos);
        // Iterates backwards so the newest entry is at the top of the scroll view.
        for (int i = logs.Count - 1; i >= 0; i--)
        {
            var entry = logs[i];
            GUI.color = entry.color;
            GUILayout.Label($"[{entry.time}] {entry.message}", labelStyle);
        }
        // Restores the tint left over from the last entry's color before later widgets are drawn.
        GUI.color = Color.white;
        GUILayout.EndScrollView();

        GUILayout.EndArea();
    }

    /// <summary>
    /// Draws one row: the label in grey at a fixed 160px width, the value in its own color, then
    /// restores white.
    /// </summary>
    void DrawStat(string label, string value, Color valueColor)
    {
        GUILayout.BeginHorizontal();
        GUI.color = new Color(0.7f, 0.7f, 0.7f);
        GUILayout.Label(label + " :", labelStyle, GUILayout.Width(160));
        GUI.color = valueColor;
        GUILayout.Label(value, labelStyle);
        GUI.color = Color.white;
        GUILayout.EndHorizontal();
    }

    void InitStyles()
    {
        // Set before building, so the styles are created exactly once per component.
        if (stylesInitialized) return;
        stylesInitialized = true;
        boxStyle = new GUIStyle(GUI.skin.box);
        labelStyle = new GUIStyle(GUI.skin.label)
        {
            fontSize = 13,
            wordWrap = true,
            richText = true
        };
        titleStyle = new GUIStyle(GUI.skin.label)
        {
            fontSize = 14,
            fontStyle = FontStyle.Bold,
            normal = { textColor = Color.white }
        };
    }

    // ─────────────────────────────────────────
    private struct LogEntry
    {
        /// <summary>
        /// Time.time formatted to two decimals when the entry is logged, not when it is drawn.
        /// </summary>
        public string time;
        public string message;
        public Color color;
    }
}
