// Plain stand-in of the game, written for this plug-in's calls: the start. It does the host's part
// (BepInEx's loading, the game's content and scene) and then plays what a player would see.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Plays the game's part for the plug-in: StartPlugins loads it into a manager object and sets
/// PluginAssembly, which Play and Corpse then read. Content and Scene build the world it patches,
/// Report prints what it added, and Play walks one CynoFen through standing, moving, striking,
/// dying and a player's comfort check. Frames steps time in fixed 1/30 s frames and is shared with
/// the tests.
/// </summary>
public static class Program
{
    public const float FrameTime = 1f / 30f;

    /// <summary>The plug-in assembly that StartPlugins loaded.</summary>
    public static Assembly PluginAssembly;

    public static void Main()
    {
        StartPlugins(Directory.GetCurrentDirectory());
        var content = new Content();
        var scene = new Scene(content);
        Report(content, scene);
        Play(scene);
    }

    /// <summary>
    /// BepInEx's part: the config folder under the game folder, Harmony, then each plug-in class
    /// of the plug-in assembly added to one manager object.
    /// </summary>
    public static void StartPlugins(string gameDir)
    {
        Paths.ConfigPath = Path.Combine(gameDir, "BepInEx", "config");
        Directory.CreateDirectory(Paths.ConfigPath);
        Assembly.Load("0Harmony");
        var manager = new GameObject("BepInEx_Manager");
        Object.DontDestroyOnLoad(manager);
        PluginAssembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "GiantHoca.dll"));
        // Unlike BepInEx's chainloader, which scans the plugins folder and orders plug-ins by
        // their dependencies, this loads only GiantHoca.dll beside the program and adds its
        // plug-in classes in the order GetTypes returns them.
        foreach (var t in PluginAssembly.GetTypes())
        {
            var info = t.GetCustomAttribute<BepInPlugin>();
            if (info == null || !typeof(BaseUnityPlugin).IsAssignableFrom(t)) continue;
            Console.WriteLine("[BepInEx] Loading [" + info.Name + " " + info.Version + "]");
            manager.AddComponent(t);
        }
    }

    /// <summary>Runs frames at 30 fps, moving the mover forward at the speed.</summary>
    public static void Frames(float seconds, Transform mover = null, float speed = 0f)
    {
        for (int i = 0; i < Math.Round(seconds / FrameTime); i++)
        {
            if (mover != null) mover.position = mover.position + new Vector3(0f, 0f, speed * FrameTime);
            Time.Frame(FrameTime);
        }
    }

    public static SpawnSystem.SpawnData Spawner(SpawnSystem system, string name) =>
        system.m_spawnLists.SelectMany(l => l.m_spawners).FirstOrDefault(s => s.m_name == name);

    private static void Report(Content content, Scene scene)
    {
        Console.WriteLine("-- ZNetScene: " + scene.ZNetScene.m_prefabs.Count + " prefabs; added:");
        foreach (var p in scene.ZNetScene.m_namedPrefabs.Where(p => !content.Prefabs.Contains(p.Value)))
            Console.WriteLine("   " + p.Value.name + " #" + p.Key);
        var db = ObjectDB.instance;
        Console.WriteLine("-- ObjectDB items: " + string.Join(", ", db.m_items.Select(i => i.name)));
        Console.WriteLine("-- ObjectDB status effects: " + string.Join(", ", db.m_StatusEffects.Select(s => s.name)));
        var don = Content.Shared(db.m_itemByHash["DonMurattiDon".GetStableHashCode()]);
        Console.WriteLine("-- " + don.m_name + ": armor " + don.m_armor + ", movement " + don.m_movementModifier
            + ", equip effect " + don.m_equipStatusEffect?.name + ", set '" + don.m_setName + "'");

        var mob = scene.ZNetScene.m_namedPrefabs["CynoFen".GetStableHashCode()];
        var hum = (Humanoid)mob.GetComponent(typeof(Humanoid));
        var cap = (CapsuleCollider)mob.GetComponent(typeof(CapsuleCollider));
        Console.WriteLine("-- CynoFen: health " + hum.m_health + ", height " + cap.height + ", walk " + hum.m_walkSpeed
            + ", run " + hum.m_runSpeed + ", turn " + hum.m_turnSpeed);
        foreach (var item in hum.m_defaultItems)
        {
            var s = Content.Shared(item);
            Console.WriteLine("   attack " + item.name + " (" + s.m_name + "): " + s.m_attack.m_attackType
                + ", range " + s.m_attack.m_attackRange + ", blunt " + s.m_damages.m_blunt);
        }
        foreach (var d in ((CharacterDrop)mob.GetComponent(typeof(CharacterDrop))).m_drops)
            Console.WriteLine("   drop " + d.m_prefab.name + " at " + d.m_chance * 100f + " %");

        var sp = Spawner(scene.SpawnSystem, "CynoFen");
        Console.WriteLine("-- spawner " + sp?.m_name + ": " + sp?.m_biome + ", max " + sp?.m_maxSpawned
            + ", every " + sp?.m_spawnInterval + " s at " + sp?.m_spawnChance + " %");
        var raid = scene.RandEventSystem.m_events.FirstOrDefault(e => e.m_name == "cynofen_baskin");
        if (raid == null) Console.WriteLine("-- no raid");
        else
            Console.WriteLine("-- raid " + raid.m_name + ": needs " + string.Join(", ", raid.m_requiredGlobalKeys)
                + "; spawns " + string.Join(", ", raid.m_spawn.Select(s => s.m_prefab.name + " up to " + s.m_maxSpawned)));
    }

    private static void Play(Scene scene)
    {
        var mob = Object.Instantiate(Spawner(scene.SpawnSystem, "CynoFen").m_prefab, new Vector3(10f, 0f, 10f), Quaternion.identity);
        var hum = (Humanoid)mob.GetComponent(typeof(Humanoid));
        var anim = mob.GetComponentsInChildren(PluginAssembly.GetType("Karateci.KarateAnim"), false)[0];
        var bone = ((Transform[])anim.GetType().GetField("bones").GetValue(anim))[0];
        void Show(string step) => Console.WriteLine("-- " + step + ": bone 0 " + bone.localRotation + ", root " + mob.transform.position);

        Frames(1f);
        Show("standing");
        Frames(1f, mob.transform, hum.m_walkSpeed);
        Show("walking");
        Frames(1f, mob.transform, hum.m_runSpeed);
        Show("running");
        Frames(1f);
        foreach (var item in hum.m_defaultItems)
        {
            var weapon = Content.Data(item);
            var attack = weapon.m_shared.m_attack;
            bool started = attack.Start(hum, weapon);
            Frames(0.5f);
            attack.OnAttackTrigger();
            Frames(1f);
            Show("attack " + weapon.m_shared.m_name + (started ? "" : " (not started)"));
        }

        var drop = ((CharacterDrop)mob.GetComponent(typeof(CharacterDrop))).m_drops[0];
        hum.OnDeath();
        Frames(FrameTime);
        Console.WriteLine("-- death: CynoFen " + (mob ? "still there" : "gone") + ", corpse " + (Corpse() ? "there" : "none"));
        Frames(13f);
        Console.WriteLine("-- 13 s later: corpse " + (Corpse() ? "there" : "none"));

        var player = (Player)Object.Instantiate(scene.ZNetScene.m_namedPrefabs["Player".GetStableHashCode()], new Vector3(10f, 0f, 12f),
            Quaternion.identity).GetComponent(typeof(Player));
        Player.m_localPlayer = player;
        int before = SE_Rested.CalculateComfortLevel(player);
        var loot = Object.Instantiate(drop.m_prefab, new Vector3(10f, 0f, 11f), Quaternion.identity);
        player.m_legItem = Content.Data(loot);
        Console.WriteLine("-- comfort " + before + ", wearing " + player.m_legItem.m_shared.m_name + ": "
            + SE_Rested.CalculateComfortLevel(player));
    }

    /// <summary>Whether a corpse copy of the creature's model is in the world.</summary>
    public static bool Corpse() =>
        Object.FindObjectsOfType(PluginAssembly.GetType("Karateci.KarateAnim"))
            .Any(a => (bool)a.GetType().GetField("corpse").GetValue(a));
}
