/*
 * Runs the client program inside a World and drives it as a player would, with typed commands sent
 * by Do and time advanced by Step in 0.05 s frames, then checks the "[ui]" lines it prints and, by
 * reflection, state the console never shows. T finds a type by name among the assemblies the World
 * has loaded, Get follows a dotted path of fields and properties, and Call invokes a method picked
 * by name and argument count; the other helpers are built from these three. Restart replaces the
 * World with a new one that reads the same PlayerPrefs file, so a test can check what a setting
 * keeps from one start to the next. Each test makes its own World, and Dispose releases whichever
 * one is current.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using Xunit;

namespace Game.Tests;

/// <summary>The offline jobs from the client start, driven by typed commands. What the console does not print (mixer,
/// screen, music, cursor) is read, and sliders and dropdowns (no typed command) are set, by reflection in the program.</summary>
public class OfflineJobTests : IDisposable
{
    /// <summary>
    /// The program under test; Start sets it, Restart replaces it, and Dispose releases the last
    /// one.
    /// </summary>
    World w;
    public void Dispose() => w?.Dispose();

    /// <summary>
    /// The first Step lets the program reach its start screen; with a scene given, the button of
    /// that name is clicked and Go steps once more so the scene loads.
    /// </summary>
    void Start(string name, string scene = null)
    {
        w = new World("client", name);
        w.Step();
        if (scene != null) Go("click " + scene);
    }
    /// <summary>The next start: a new program on the same PlayerPrefs file.</summary>
    void Restart()
    {
        // Read before Dispose, because S reaches PlayerPrefs through the old World's loaded
        // assemblies.
        var file = S("PlayerPrefs:FilePath");
        w.Dispose();
        // w.Name is read from the old World before w is reassigned, so the new name is the old one
        // with a "+" added.
        w = new World("client", w.Name + "+");
        // FilePath is set before Reload so the new program loads the first program's saved values
        // and not its own file; Reset and the Main_Menu load (load mode 0) then bring it to its
        // start screen before the first Step.
        T("PlayerPrefs").GetField("FilePath").SetValue(null, file);
        Call(T("PlayerPrefs"), "Reload");
        Call(T("Engine"), "Reset");
        Call(T("SceneManagement.SceneManager"), "LoadScene", "Main_Menu", Enum.ToObject(T("SceneManagement.LoadSceneMode"), 0));
        w.Step();
    }
    /// <summary>
    /// Fixed 0.05 s frames, so Steps(0.3f) gives about six frames and any request rounds up to
    /// whole frames.
    /// </summary>
    void Steps(float seconds) { for (float t = 0; t < seconds; t += 0.05f) w.Step(0.05f); }
    /// <summary>Steps until the condition holds, at most that many seconds.</summary>
    void StepsUntil(Func<bool> done, float seconds) { for (float t = 0; t < seconds && !done(); t += 0.05f) w.Step(0.05f); }
    /// <summary>
    /// Do sends commands without a frame; Go adds one Step so results that need a frame, such as a
    /// scene load, are in place.
    /// </summary>
    void Do(params string[] commands) { foreach (var c in commands) w.Do(c); }
    void Go(params string[] commands) { Do(commands); w.Step(); }

    /// <summary>
    /// 4 + 8 + 16 + 32: Instance, Static, Public and NonPublic.
    /// </summary>
    const BindingFlags Any = (BindingFlags)60;   // instance, static, public, non-public
    /// <summary>
    /// Reads World's private "context" field to reach the program's own AssemblyLoadContext, so the
    /// types match the objects the program made and not the test's references; the first assembly
    /// holding the name, bare or under "UnityEngine.", wins.
    /// </summary>
    Type T(string name) => ((AssemblyLoadContext)typeof(World).GetField("context", Any).GetValue(w)).Assemblies
        .Select(a => a.GetType(name) ?? a.GetType("UnityEngine." + name)).First(t => t != null);
    /// <summary>
    /// Each dot-separated name is resolved on the current value's type, and a Type as the value
    /// means static members, so "transform.position.z" goes from an object to its transform, its
    /// position, then z.
    /// </summary>
    static object Get(object o, string path)
    {
        foreach (var name in path.Split('.'))
        {
            MemberInfo m = null;
            // Walks up BaseType because GetMember does not return private members declared in base
            // classes.
            for (var t = o as Type ?? o.GetType(); m == null; t = t.BaseType) m = t.GetMember(name, Any).FirstOrDefault();
            // A member that is not a field is taken as a property; for a Type the target is null
            // so static members read.
            o = m is FieldInfo f ? f.GetValue(o is Type ? null : o) : ((PropertyInfo)m).GetValue(o is Type ? null : o);
        }
        return o;
    }
    /// <summary>
    /// The spec is "Type:path", e.g. "Screen:fullScreenMode" reads that static member of the Screen
    /// type.
    /// </summary>
    object S(string spec) => Get(T(spec.Split(':')[0]), spec.Split(':')[1]);
    /// <summary>
    /// Overloads are told apart by argument count only, so the first method with the name and that
    /// many parameters is invoked; a Type as target calls it statically.
    /// </summary>
    static object Call(object o, string method, params object[] args) => (o as Type ?? o.GetType()).GetMethods(Any)
        .First(m => m.Name == method && m.GetParameters().Length == args.Length).Invoke(o is Type ? null : o, args);
    object Find(string name) => Call(T("GameObject"), "Find", name);
    object Component(string name, string type) => Call(Find(name), "GetComponent", T(type));
    void SetValue(string name, string type, object v) { var c = Component(name, type); c.GetType().GetProperty("value").SetValue(c, v); }
    /// <summary>
    /// Takes the latest matching line and cuts off the prefix: 7 is the length of "[ui] " plus ":
    /// ", so "[ui] NowPlaying: Menu2" gives "Menu2".
    /// </summary>
    string Shown(string text) => w.Output.Last(l => l.StartsWith($"[ui] {text}: "))[(text.Length + 7)..];
    /// <summary>
    /// Callers pass an Output count taken earlier as from, to look only at lines printed since.
    /// </summary>
    bool Saw(string text, int from = 0) => w.Saw("[ui] " + text, from);
    string Scene() => (string)Get(Call(T("SceneManagement.SceneManager"), "GetActiveScene"), "name");
    (string, string, string) Video() => ($"{S("Screen:fullScreenMode")}", $"{S("QualitySettings:vSyncCount")}", $"{S("Application:targetFrameRate")}");
    (string, bool, bool) Cursor(string action) => ($"{S("Cursor:lockState")}", (bool)S("Cursor:visible"), (bool)Get(Call(S("InputSystem.InputSystem:actions"), "FindAction", action, false), "enabled"));
    /// <summary>
    /// Reflection writes the out parameter back into the argument array, so the mixer's value is
    /// read from a[1] after the call.
    /// </summary>
    float Master() { var a = new object[] { "MasterVolume", 0f }; Call(S("Host.OfflineScenes:Mixer"), "GetFloat", a); return (float)a[1]; }
    /// <summary>
    /// The names of the clips the button's AudioSource has played as one-shots.
    /// </summary>
    object[] Played(string button) => ((IEnumerable)Get(Component(button, "AudioSource"), "oneShots")).Cast<object>().Select(c => Get(c, "name")).ToArray();
    /// <summary>
    /// Holds forward movement until the text is printed or 20 s pass, then releases and lets the
    /// player settle for 0.3 s before asserting.
    /// </summary>
    void WalkTo(string text)
    {
        w.Do("hold Move 0 1");
        StepsUntil(() => Saw(text), 20f);
        w.Do("release Move");
        Steps(0.3f);
        Assert.True(Saw(text), text);
    }

    [Fact]
    public void MainMenuMusicSoundsScenesEscapeAndQuit()
    {
        Start("menu");
        Assert.True(Saw("NowPlaying: Menu1"));
        Steps(10.5f);   // a track lasts 10 s: the playlist goes on
        // After 10.5 s the first 10 s track has ended and the playlist has moved to the second.
        Assert.Equal("Menu2", Shown("NowPlaying"));
        Do("click NextTrack");
        Assert.Equal("Menu2", Shown("MusicTitle"));
        Assert.Contains("ClickButton", Played("NextTrack"));
        Go("click Dungeon");
        Assert.Equal("Dungeon", Scene());
        // Escape from the Dungeon returns to the main menu within one 0.1 s wait.
        Do("press Escape");
        Steps(0.1f);
        Assert.Equal("Main_Menu", Scene());
        Do("click Quit");
        Assert.True((bool)S("Application:quitRequested"));
    }

    [Fact]
    public void SettingsShowDefaultsClampApplySaveLoadAndReset()
    {
        Start("settings");
        foreach (var shown in new[] { "MasterVolumeValue: 0.80", "MusicVolumeValue: 0.40", "FrameRateText: 144", "SensitivityText: 0.50" })
            Assert.True(Saw(shown), shown);
        // 20 · log10(0.8) ≈ -1.94 dB, the mixer value for the default slider value of 0.80.
        Assert.Equal(20 * MathF.Log10(0.8f), Master(), 3);   // dB
        SetValue("MasterVolume", "UI.Slider", 0.5f);
        // 20 · log10(0.5) ≈ -6.02 dB.
        Assert.Equal(-6.02f, Master(), 2);
        Do("click Mute");
        Assert.Equal(-80f, Master());
        SetValue("MasterVolume", "UI.Slider", 0.6f);   // muted: stays silent
        Assert.Equal(-80f, Master());
        // Dropdown entry 2 is the windowed mode, as Video then reports.
        SetValue("DisplayMode", "TMPro.TMP_Dropdown", 2);
        Do("click VSync", "type FrameRate 500");
        // The typed 500 comes out as 240, the highest frame rate kept.
        Assert.Equal(("Windowed", "1", "240"), Video());
        // 10 and 3 lie outside the ranges: the frame rate shows 30 after the restart and the
        // sensitivity comes out as 1.
        Do("type FrameRate 10", "type Sensitivity 3");
        Assert.Equal(1f, Call(S("Settings_Manager:instance"), "GetSensitivity"));
        // The comma decimal is accepted: it reads back as 0.25 after the restart.
        Do("type Sensitivity 0,25");

        Restart();
        // The 0.6 set while muted was saved, even though the mixer stayed silent.
        foreach (var shown in new[] { "MasterVolumeValue: 0.60", "FrameRateText: 30", "SensitivityText: 0.25", "DisplayModeLabel: Windowed" })
            Assert.True(Saw(shown), shown);
        Assert.Equal(-80f, Master());   // muted
        Assert.Equal(("Windowed", "1", "30"), Video());
        // Go steps once so the reset defaults are applied before the next start reads them.
        Go("click ResetDefaults");
        Restart();
        Assert.Equal(("144", "0.50", "0.80"), (Shown("FrameRateText"), Shown("SensitivityText"), Shown("MasterVolumeValue")));
        Assert.Equal(20 * MathF.Log10(0.8f), Master(), 3);
        Assert.Equal(("FullScreenWindow", "0", "144"), Video());
    }

    [Fact]
    public void KeyRebindingSavesEachBindingAndLoadsItBack()
    {
        Start("keys");
        // Each rebind takes the next key pressed, and the label shows it in upper case.
        foreach (var (row, key) in new[] { ("MoveRight", "l"), ("MoveUp", "i"), ("Jump", "j") })
        {
            Do($"click {row}Rebind", $"press <Keyboard>/{key}");
            Assert.Equal(key.ToUpperInvariant(), Shown(row + "Key"));
        }
        Do("click DashRebind", "press <Keyboard>/escape");   // cancels
        Assert.Equal("Q", Shown("DashKey"));
        // The first start must bring back the rebound keys; ResetDefaults then makes the second
        // start show the default ones.
        foreach (var keys in new[] { ("I", "L", "J", "Q"), ("W", "D", "Space", "Q") })
        {
            Restart();
            Go("press Interact");   // a performed action refreshes the labels from the bindings in use
            Assert.Equal(keys, (Shown("MoveUpKey"), Shown("MoveRightKey"), Shown("JumpKey"), Shown("DashKey")));
            Go("click ResetDefaults");
        }
    }

    [Fact]
    public void PauseFreesTheCursorStopsThePlayerAndSetsTheSensitivity()
    {
        Start("pause");
        Go("type Sensitivity 0.3", "click Tutorial");
        // The sensitivity was typed on the main menu before the Tutorial was opened, then Escape
        // pauses there.
        Go("press Escape");
        Assert.True(Saw("PauseTitle: Paused"));
        // Paused: cursor unlocked and visible, and the Move action disabled.
        Assert.Equal(("None", true, false), Cursor("Move"));
        Assert.Equal(0.3f, S("ST_Local_Camera_Rig:Instance.sensitivity"));   // the saved one, after a key
        var body = Get(Find("Player"), "transform");
        var start = Get(body, "position.z");
        Do("hold Move 0 1");
        Steps(0.5f);   // paused: no move
        Assert.Equal(start, Get(body, "position.z"));
        Do("click Options");
        // The pause menu's slider changes both its label and the camera rig's sensitivity straight
        // away.
        SetValue("PauseSensitivity", "UI.Slider", 0.8f);
        Assert.Equal("0.80", Shown("PauseSensitivityValue"));
        Assert.Equal(0.8f, S("ST_Local_Camera_Rig:Instance.sensitivity"));
        Do("click Return", "click Resume");
        // Resuming locks and hides the cursor again and re-enables Move, so the held input now
        // moves the player.
        Assert.Equal(("Locked", false, true), Cursor("Move"));
        Do("hold Move 0 1");
        Steps(0.5f);
        Assert.NotEqual(start, Get(body, "position.z"));
    }

    [Fact]
    public void TutorialZonesShowMessagesTickTasksAdvanceProgressAndLeadToTheRange()
    {
        Start("tuto", "Tutorial");
        Assert.Equal("0%", Shown("TutoProgress"));
        // Each action zone adds 20 %, so four of them reach 80 % and the info zone walked into
        // later brings 100 %.
        foreach (var (zone, action, progress) in new[] { ("MoveZone", "Move", 20), ("JumpZone", "Jump", 40), ("DashZone", "Dash", 60), ("ShootZone", "Attack", 80) })
        {
            // "[ " is the start of the key hint every action zone shows, such as "[ W/S/A/D ]".
            WalkTo($"{zone}Text: [ ");
            int mark = w.Output.Count;
            Do("press " + action);
            Steps(0.2f);
            // Within 0.2 s the task is marked done but no progress line has been printed yet.
            Assert.True(Saw("TaskCompleteText: Task complete!", mark) && !Saw("TutoProgress", mark), zone);
            Steps(1f);   // the progress comes 1 s after the action
            Assert.Equal($"{progress}%", Shown("TutoProgress"));
        }
        Assert.True(Saw("MoveZoneText: [ W/S/A/D ] Move around") && Saw("ShootZoneText: [ LMB ] Shoot"));
        WalkTo("InfoZoneText: Stay here to read the rules");
        Steps(5.5f);   // a zone without an action closes after 5 s inside, without progress
        Assert.Null(Find("InfoZonePanel"));
        WalkTo("TutoProgress: 100%");
        Assert.Equal(1f, S("Tuto_Manager:instance.tutoProgressBar.fillAmount"));
        Place("Player", 0, 1, 310);   // past the zone, the dummy and the fight room
        // The countdown starts at 3, reads 1 two seconds later, and after two more seconds the
        // range scene is loaded.
        WalkTo("RangeCountdown: Go to the shooting range in : 3");
        Steps(2f);
        Assert.True(Saw("RangeCountdown: Go to the shooting range in : 1"));
        Steps(2f);
        Assert.Equal("ShootingRange", Scene());
    }

    [Fact]
    public void TutorialZoneStartsOnEntryHurtsOutsideAndMovesTheRespawnPoint()
    {
        Start("zone", "Tutorial");
        var zone = Component("Zone", "Zone_Manager");
        Assert.Same(zone, Get(Component("RangeZone", "Keybind_Range_Trigger"), "zm"));   // the range resets this zone
        Place("Player", 0, 1, 100);   // into the zone's trigger
        Steps(0.2f);
        // Entering the trigger starts the zone: a 14 s timer, the warning, and its renderer turned
        // on.
        Assert.True(Saw("ZoneTimer: 00:14") && Saw("ZoneWarning: The zone is closing!") && (bool)Get(Component("Zone", "MeshRenderer"), "enabled"));
        Assert.Equal(("7.5", "100"), ($"{Get(zone, "transform.position.x")}", $"{Get(zone, "transform.position.z")}"));
        Assert.InRange((float)Call(zone, "GetRadius"), 35f, 36f);   // 18 wide, closing
        // The zone keeps closing until a death is printed, within at most 20 s.
        StepsUntil(() => Saw("DiedByBot"), 20f);
        Assert.True(Saw("Health: 80%") && Saw("ZoneTimer: 00:05"));   // hurt outside once the zone has closed past the player
        int death = w.Output.Count;
        // Full health again marks the respawn; the wait looks only at lines printed after the
        // death.
        StepsUntil(() => Saw("Health: 100%", death), 10f);
        var body = Get(Find("Player"), "transform.position");
        Assert.Equal((7.5f, 190.5f), ((float)Get(body, "x"), (float)Get(body, "z")));   // respawned at the new point
        Steps(0.1f);
        Assert.Null(Find("ZoneTrigger"));   // left: the setup ran once
        Assert.False((bool)Get(zone, "zoneInit"));   // reset by the respawn
    }

    [Fact]
    public void TutorialFightCountsTheEnemiesToComeAndTheyFightThePlayer()
    {
        Start("fight", "Tutorial");
        Place("Player", 0, 1, 235);   // in the fight room, within the spawner's reach
        Steps(0.1f);
        // The spawner announces four enemies when the player enters the room.
        Assert.True(Saw("EnemyCount: Enemies : 4"));
        var panel = Find("EnemyCounterPanel");
        StepsUntil(() => Saw("EnemyCount: Enemies : 0"), 10f);
        // At zero the panel is still shown; 1.1 s later it and the room are gone.
        Assert.True((bool)Get(panel, "activeSelf"));
        Steps(1.1f);
        Assert.False((bool)Get(panel, "activeSelf"));
        Assert.Null(Find("FightRoom"));   // gone 1 s after the last one came
        var enemies = w.All("Enemy");
        Assert.Equal(4, enemies.Length);
        var first = enemies[0];
        // Up to 20 tries: the first enemy is put ahead of the player and a shot fired, until its
        // life drops below its maximum.
        for (int i = 0; i < 20 && (float)World.Field(first, "life") == (float)World.Field(first, "maxLife"); i++)
        {
            first.transform.position = w.Vector(0, 0, 240);   // ahead of the player
            Go("press Attack");
            Steps(0.3f);
        }
        Assert.True((float)World.Field(first, "life") < (float)World.Field(first, "maxLife"));
        // Waits for any printed health other than 100 %, i.e. the enemies have hit back.
        StepsUntil(() => w.Output.Any(l => l.StartsWith("[ui] Health: ") && l != "[ui] Health: 100%"), 10f);
        Assert.True((float)Call(Component("Player", "Player_Health"), "GetHealth") < 100f);   // they fight back
    }

    [Fact]
    public void TutorialDummyRoamsChasesThePlayerItSeesRagdollsWhenShotAndGoes()
    {
        Start("dummy", "Tutorial");
        var dummy = Find("Dummy");
        // IsMoving on the dummy's Animator is how roaming and chasing are seen.
        bool Moving() => (bool)Call(Component("Dummy", "Animator"), "GetBool", "IsMoving");
        StepsUntil(Moving, 0.5f);
        Assert.True(Moving());   // roams
        StepsUntil(() => !Moving(), 6f);   // to its point, where it stops
        Place("Dummy", 0, 1, 210, 180);   // facing the way the player comes
        Place("Player", 0, 1, 201);   // 9 m ahead of it
        Steps(0.5f);
        // It starts 9 m away and must have come 0.5 to 2 m toward the player within 0.5 s.
        Assert.InRange((float)Get(dummy, "transform.position.z"), 208f, 209.5f);   // chases it
        Assert.True(Moving());
        Go("press ChangeFireMode");
        Go("press ChangeFireMode");   // burst, then automatic
        Do("hold Attack");
        // Automatic fire is held until the ragdoll line appears, at most 3 s.
        StepsUntil(() => Saw("DummyRagdoll: Dummy ragdoll: True"), 3f);
        Do("release Attack");
        Assert.True(Saw("DummyHealth: Dummy health 0") && Saw("DummyRagdoll: Dummy ragdoll: True"));
        Assert.False((bool)Get(Component("Hips", "Rigidbody"), "isKinematic"));   // the ragdoll falls
        // Still there after 1.9 s, gone by 2.1 s.
        Steps(1.9f);
        Assert.NotNull(Find("Dummy"));
        Steps(0.2f);
        Assert.Null(Find("Dummy"));   // removed 2 s after
    }

    /// <summary>Moves an object, and turns it to a heading if one is given.</summary>
    void Place(string name, float x, float y, float z, float? yaw = null)
    {
        // Position and rotation are set by reflection, with values built by the program's own
        // Vector and Quaternion types; the yaw turns about the vertical axis.
        var t = Get(Find(name), "transform");
        t.GetType().GetProperty("position").SetValue(t, (object)w.Vector(x, y, z));
        if (yaw.HasValue) t.GetType().GetProperty("rotation").SetValue(t, Call(T("Quaternion"), "Euler", 0f, yaw.Value, 0f));
    }

    [Fact]
    public void RangeTargetsTakeDamageShowPopupsDieAndRespawnWithTheMenuOptions()
    {
        Start("range", "ShootingRange");
        foreach (var command in new[] { "press Escape", "click Leave", "click ShootingRange" }) Go(command);   // a second visit
        // 0.4 s between shots gives the bloom time to reset, so each shot is aimed alike.
        void Shoot(int shots) { for (int i = 0; i < shots; i++) { Do("press Attack"); Steps(0.4f); } }   // the bloom resets
        void Menu(params string[] options)
        {
            // F3 opens the range menu, which frees the cursor and disables Attack; the options and
            // the closing F3 are sent in a single Go.
            Go("press <Keyboard>/f3");
            Assert.True(Saw("RangeMenuTitle: Range options") && Cursor("Attack") == ("None", true, false));
            Go(options.Select(o => "click " + o).Append("press <Keyboard>/f3").ToArray());
        }
        var weapon = Component("Weapon", "Ranged_Weapon_Online");
        void Aim() { Do("hold Aim"); Steps(0.1f); Do("release Aim"); Steps(0.1f); }
        Aim();
        Assert.False((bool)Call(Component("Weapon_Model", "Animator"), "GetBool", "Shoot"));   // no shot, no shooting animation
        Shoot(1);
        // One shot does 10 damage: Target2 goes from 100 to 90.
        Assert.True(Saw("DamagePopupText: 10"));
        Assert.Equal("Target2 life 90", Shown("Target2Life"));
        Menu("Respawn", "MovingTargets", "InfiniteAmmo");
        // Target3's position before moving targets have had any frame, for the comparison below.
        var moving = Get(Find("Target3"), "transform.position");
        // Nine more shots of 10 take the remaining 90.
        Shoot(9);
        Assert.True(Saw("Target2Life: Target2 life 0"));
        // The shots' marks on it, 12 m away, spread by the angle there (1.5 degrees, 0.3 m), not at the full range (4.5).
        var hits = w.All("ImpactDecalRandomizer").Select(d => ((float)d.transform.position.x, (float)d.transform.position.y)).ToArray();
        // Each mark must lie within 0.5 m of the marks' mean point.
        var (x, y) = (hits.Average(h => h.Item1), hits.Average(h => h.Item2));
        Assert.All(hits, h => Assert.InRange(MathF.Sqrt(MathF.Pow(h.Item1 - x, 2) + MathF.Pow(h.Item2 - y, 2)), 0f, 0.5f));
        Steps(1f);
        Assert.Equal("Target2 life 100", Shown("Target2Life"));   // respawned
        // Ten shots fired with infinite ammo, yet the magazine still holds 30.
        Assert.Equal(30f, Get(weapon, "CurrentAmmo"));   // infinite
        Assert.NotEqual(moving, Get(Find("Target3"), "transform.position"));
        // Respawn is clicked again, switching it off: after twelve shots and 1.5 s the target is
        // still at 0.
        Menu("Respawn");
        Shoot(12);
        Steps(1.5f);
        Assert.Equal("Target2 life 0", Shown("Target2Life"));   // dead for good
        World.SetField(weapon, "weaponAnim", null);   // a weapon model without its animation
        int mark = w.Output.Count;
        Aim();
        // Aiming with no weapon animation must print no exception.
        Assert.False(w.Saw("Exception", mark));

        // A player's lethal hit here, where no game loop runs, shows the loss.
        Call(Component("Player", "Player_Health"), "TakeDamage", 150f, w.Vector(0, 0, 0), -1, false, true, false);
        Steps(0.1f);
        Assert.True(Saw("ResultTitle: Defeat"));
    }

    [Fact]
    public void DungeonGeneratesOfflineAndTheMinimapMarksVisitedRoomsAndOpens()
    {
        Start("dungeon", "Dungeon");
        Steps(0.3f);
        var rooms = ((IEnumerable)S("Dungeon_Bootstrap:Instance.dungeonContext.roomsGo")).Cast<object>().ToList();
        Assert.Equal(11, rooms.Count);   // ten rooms and the spawn
        Assert.Equal("Visited rooms: 1", Shown("MapVisited"));
        var zone = Component("Zone", "Zone_Manager");
        // The zone paint material's stored "_Vector3" value, read dynamically to get at x and z.
        dynamic painted = ((IDictionary)Get(zone, "zonePaintMat.values"))["_Vector3"];
        Assert.Equal((Get(zone, "transform.position.x"), Get(zone, "transform.position.z")), ((object)(float)painted.x, (object)(float)painted.z));   // the shader's zone centre
        var body = Get(Find("Player"), "transform");
        body.GetType().GetProperty("position").SetValue(body, Get(rooms.First(r => !$"{r}".StartsWith("SPAWN")), "transform.position"));   // in another room
        Steps(0.2f);
        Assert.Equal("Visited rooms: 2", Shown("MapVisited"));
        // Press toggles the map open then shut; a hold keeps it open until released.
        foreach (var (command, open) in new[] { ("press", "True"), ("press", "False"), ("hold", "True"), ("release", "False") })
        {
            Do($"{command} ViewMap");
            Steps(0.1f);
            Assert.Equal("Map open: " + open, Shown("MapOpen"));
        }
        // The current map and the minimap's render textures are kept to compare with what the
        // regeneration leaves.
        var map = S("Dungeon_Bootstrap:Instance.dungeonContext.currentMap");
        var textures = new[] { "visitedMapRT", "zoneRT" }.Select(f => Get(Component("Player", "Minimap_Manager"), f)).ToArray();
        int mark = w.Output.Count;
        // "Generate Map" is the name of an input action.
        Do("press Generate Map");
        Steps(0.3f);
        Assert.NotSame(map, S("Dungeon_Bootstrap:Instance.dungeonContext.currentMap"));
        // Unity's Object-to-bool conversion is false once the object is destroyed.
        Assert.False((bool)Call(T("Object"), "op_Implicit", body));   // its player replaces the old one
        Assert.All(textures, t => Assert.False((bool)Call(t, "IsCreated")));   // the old minimap's are released
        Assert.All(((IEnumerable)Call(Component("Map_Generator", "Map_Generator"), "GetAllSpawners")).Cast<object>(), s => Assert.True((bool)Call(T("Object"), "op_Implicit", s)));   // the new rooms' spawners only
        Assert.Equal("Visited rooms: 1", Shown("MapVisited"));
        Assert.Equal(1f, S("Time:timeScale"));   // one player: no game end
        Do("press ViewMap");
        Steps(0.1f);
        // Opening the map of the new dungeon must print no exception.
        Assert.False(w.Saw("Exception", mark));
    }

    [Fact]
    public void DungeonZoneDeathRespawnsBeforeTheZoneWarningAndIsFinalAfterIt()
    {
        Start("dungeonzone", "Dungeon");
        var health = Component("Player", "Player_Health");
        var spawn = Get(health, "transform.position");
        // Puts the player far off the map and waits up to 30 s for a death or a result screen,
        // looking only at lines after the move.
        void Leave() { Place("Player", 500, 1, 500); int mark = w.Output.Count; StepsUntil(() => w.Saw("DiedByBot", mark) || Saw("ResultTitle", mark), 30f); }
        World.SetField(Component("Zone", "Zone_Manager"), "zoneDamage", 250f);   // a hit beyond the maximum and more
        Leave();   // off the map: out of the zone, a hit a second
        // A death before the zone warning is followed by a respawn.
        Assert.True(w.Saw("DiedByBot") && !Saw("ZoneWarning"));
        StepsUntil(() => (float)Call(health, "GetHealth") > 0, 10f);
        Assert.Equal(100f, Call(health, "GetHealth"));   // respawned whole
        Assert.Equal((Get(spawn, "x"), Get(spawn, "z")), (Get(health, "transform.position.x"), Get(health, "transform.position.z")));   // back at the spawn
        // Once the warning is out, the next zone death is final: Defeat shows and the player is
        // really dead.
        StepsUntil(() => Saw("ZoneWarning: The zone is closing!"), 30f);
        Leave();
        Assert.True(Saw("ResultTitle: Defeat") && (bool)Call(health, "IsReallyDead"));
    }

    [Fact]
    public void PredictionCorrectionShiftsTheInputAndEveryLaterOneByTheServersGap()
    {
        Start("prediction", "Tutorial");
        var prediction = Component("Player_Network", "Player_Prediction");
        // The index the first stored input will get, and so the one the server corrects.
        int first = (int)Get(prediction, "bufferIndex");
        var type = T("Online.Shared.Game.InputsData");
        foreach (var (x, yaw) in new[] { (0f, 0f), (1f, 5f), (2f, 10f) })   // three inputs as the client stored them
        {
            var input = Activator.CreateInstance(type);
            type.GetField("posX").SetValue(input, x);
            type.GetField("yaw").SetValue(input, yaw);
            Call(prediction, "StockInputInBuffer", input);
        }
        // The server had the first one at x 10 and yaw 20.
        Call(prediction, "CorrectInputs", first, w.Vector(10, 0, 0));
        // Called through GetMethod with explicit types because Call tells overloads apart by
        // argument count only, and this overload also takes two.
        prediction.GetType().GetMethod("CorrectInputs", new[] { typeof(int), T("Vector2") }).Invoke(prediction, new[] { first, Activator.CreateInstance(T("Vector2"), 20f, 0f) });
        // The buffer is a dictionary keyed by input index.
        var stored = Enumerable.Range(first, 3).Select(i => ((IDictionary)Get(prediction, "inputBuffer"))[i]).ToArray();
        // The server's x is 10 where the client had 0, so each stored x shifts by 10: 0, 1, 2
        // become 10, 11, 12; yaw shifts by 20: 0, 5, 10 become 20, 25, 30.
        Assert.Equal(new[] { 10f, 11f, 12f }, stored.Select(e => (float)type.GetField("posX").GetValue(e)));
        Assert.Equal(new[] { 20f, 25f, 30f }, stored.Select(e => (float)type.GetField("yaw").GetValue(e)));
        Assert.Equal(12f, Get(prediction, "targetPos.x"));   // where the correction takes the player
    }

    [Fact]
    public void PaintChangesTheGroundDampingAndAReplayedInputMovesAlongTheModel()
    {
        Start("movement", "Tutorial");
        var movement = Component("Player", "Online.Shared.Game.Player_Movement");
        Steps(0.2f);
        Assert.Equal(8f, Get(Component("Player", "Rigidbody"), "linearDamping"));   // on the ground
        // Paint state 2 doubles the damping from 8 to 16.
        Call(movement, "OnPaint", Enum.ToObject(T("Online.Shared.Game.Player_Movement+paintState"), 2));   // in another team's paint
        Steps(0.05f);
        Assert.Equal(16f, Get(Component("Player", "Rigidbody"), "linearDamping"));

        // Yaw 90 turns the player to face +x, so a forward input moves it along x.
        Place("Player", 0, 1, 0, 90);   // facing +x
        Steps(0.05f);
        var input = Activator.CreateInstance(T("Online.Shared.Game.InputsData"));
        input.GetType().GetField("z").SetValue(input, 1f);   // forward
        Call(movement, "ReplaySequence", input);
        // A forward z of 1 replayed while facing +x gives a movement of 1 along x.
        Assert.Equal(1f, (float)Get(Call(movement, "GetMovement"), "x"), 3);   // as the input moved it
    }

    [Fact]
    public void PlayerLookTakesTheChosenColourAndTheCharacterOfItsId()
    {
        Start("look");
        Assert.Equal("Character0", Get(Component("MenuCharacter", "SkinnedMeshRenderer"), "sharedMesh.name"));   // offline: entry 0
        // The chosen colour must reach the colour manager and, in the range scene, the HUD icon
        // and ammo bar.
        Do("click BlueColour");
        var blue = S("Color:blue");
        Assert.Equal(blue, S("TeamColorManager:instance.playerColor"));
        Go("click ShootingRange");
        Assert.Equal(blue, Get(Component("PlayerIconMask", "UI.Image"), "color"));   // HUD icon and ammo bar
        Assert.Equal(blue, Get(Component("AmmoBar", "UI.Image"), "color"));
    }
}
