// Plain stand-in of the game, written for this plug-in's calls: the game content that the plug-in
// uses, kept like assets under an inactive object, and the scene that the game activates.
using System.Collections.Generic;
using UnityEngine;
using ItemType = ItemDrop.ItemData.SharedData.ItemType;

/// <summary>
/// Builds a small set of game content as prefab objects parented under the inactive _Assets object,
/// so they stay inactive in the hierarchy. Scene then puts that content into a main-menu ObjectDB
/// and a game object, and it activates each one only after its fields are filled. Every object made
/// through Prefab lands in Prefabs, which Scene hands to ZNetScene. Items also land in Items for
/// the ObjectDB, except the troll's weapons: Weapon drops them from Items, so they are reachable
/// only as the troll's default items. The spawn list and both events point at the same troll and
/// greyling prefabs.
/// </summary>
public class Content
{
    public readonly GameObject Assets = new GameObject("_Assets");
    public readonly List<GameObject> Prefabs = new List<GameObject>();
    public readonly List<GameObject> Items = new List<GameObject>();
    public readonly List<StatusEffect> StatusEffects = new List<StatusEffect>();
    public SpawnSystemList SpawnList;
    public readonly List<RandomEvent> Events = new List<RandomEvent>();

    /// <summary>Troll, Draugr and Player, armor, a spawn list and two events.</summary>
    public Content()
    {
        Assets.SetActive(false);
        var hit = Prefab("sfx_hit");
        var trollRagdoll = Prefab("Troll_ragdoll");
        trollRagdoll.AddComponent(typeof(Ragdoll));
        var trollDeath = Prefab("vfx_troll_death");
        var playerRagdoll = Prefab("Player_ragdoll");
        playerRagdoll.AddComponent(typeof(Ragdoll));
        var playerDeath = Prefab("vfx_player_death");
        var playerHit = Prefab("vfx_player_hit");
        var greyling = Prefab("Greyling");

        var punch = Weapon("troll_punch", Attack.AttackType.Horizontal, 70f, null, hit, trollRagdoll);
        var slam = Weapon("troll_groundslam", Attack.AttackType.Area, 90f, null, hit);
        var throwing = Weapon("troll_throw", Attack.AttackType.Projectile, 60f, Prefab("troll_throw_projectile"), hit);

        var troll = Prefab("Troll");
        troll.AddComponent(typeof(ZNetView));
        troll.AddComponent(typeof(ZSyncTransform));
        var body = (Rigidbody)troll.AddComponent(typeof(Rigidbody));
        body.mass = 50f;
        body.constraints = RigidbodyConstraints.FreezeRotation;
        var capsule = (CapsuleCollider)troll.AddComponent(typeof(CapsuleCollider));
        capsule.height = 4.2f;
        capsule.radius = 1f;
        capsule.sharedMaterial = new PhysicsMaterial { name = "Creature" };
        var hum = Humanoid(troll, typeof(Humanoid), "$enemy_troll", 600f, 2f, 7f, 2f, 60f,
            Effects(hit), Effects(trollRagdoll, trollDeath));
        hum.m_defaultItems = new[] { punch, slam, throwing };
        var ai = (MonsterAI)troll.AddComponent(typeof(MonsterAI));
        ai.m_alertedEffects = Effects(hit);
        troll.AddComponent(typeof(ZSyncAnimation));
        var visual = Child(troll, "Visual");
        var animator = (Animator)visual.AddComponent(typeof(Animator));
        animator.runtimeAnimatorController = new RuntimeAnimatorController { name = "troll" };
        animator.applyRootMotion = true;
        var head = Child(visual, "Head");
        var evt = (CharacterAnimEvent)visual.AddComponent(typeof(CharacterAnimEvent));
        evt.m_head = head.transform;
        evt.m_feets = new[] { new CharacterAnimEvent.Foot { m_transform = head.transform } };
        var skin = (SkinnedMeshRenderer)Child(visual, "Body").AddComponent(typeof(SkinnedMeshRenderer));
        var trollMat = new Material(Shader.Find("Custom/Creature"));
        trollMat.SetTexture("_MainTex", Texture(new Color32(90, 120, 160, 255)));
        trollMat.SetTexture("_BumpMap", Texture(new Color32(128, 128, 255, 255)));
        trollMat.SetColor("_Color", new Color(0.8f, 0.9f, 1f, 1f));
        skin.sharedMaterial = trollMat;

        var draugr = Prefab("Draugr");
        Humanoid(draugr, typeof(Humanoid), "$enemy_draugr", 100f, 1.5f, 5f, 2f, 300f, Effects(hit), Effects(trollDeath));
        var player = Prefab("Player");
        var ph = Humanoid(player, typeof(Player), "Human", 25f, 1.6f, 7f, 4f, 300f, Effects(playerHit), Effects(playerRagdoll, playerDeath));
        ph.m_equipEffects = Effects(hit);

        var rags = Armor("ArmorRagsLegs", ItemType.Legs, 1f, 1f, 2);
        var ragsMat = new Material(Shader.Find("Custom/Player"));
        ragsMat.SetTexture("_MainTex", Texture(new Color32(200, 180, 140, 255)));
        ragsMat.SetTexture("_BumpMap", Texture(new Color32(128, 128, 255, 255)));
        var ragsShared = Shared(rags);
        ragsShared.m_armorMaterial = ragsMat;
        ragsShared.m_setName = "rags";
        ragsShared.m_setSize = 2;
        ragsShared.m_setStatusEffect = ScriptableObject.CreateInstance(typeof(SE_Stats)) as StatusEffect;
        ((SkinnedMeshRenderer)Child(rags, "attach_skin").AddComponent(typeof(SkinnedMeshRenderer))).sharedMaterial = ragsMat;
        Armor("HelmetIron", ItemType.Helmet, 12f, 1f, 3);
        Armor("HelmetBronze", ItemType.Helmet, 8f, 3f, 4);
        Armor("ArmorIronChest", ItemType.Chest, 14f, 2f, 4);
        Armor("ArmorBronzeChest", ItemType.Chest, 8f, 2f, 4);
        Armor("ArmorIronLegs", ItemType.Legs, 14f, 2f, 2);
        Armor("Wood", ItemType.Material, 50f, 0f, 1);

        var rested = (StatusEffect)ScriptableObject.CreateInstance(typeof(SE_Rested));
        rested.name = "Rested";
        StatusEffects.Add(rested);

        SpawnList = (SpawnSystemList)Assets.AddComponent(typeof(SpawnSystemList));
        SpawnList.m_spawners.Add(Spawn("Greyling", greyling, Heightmap.Biome.Meadows, 2));
        var trollSpawn = Spawn("Troll", troll, Heightmap.Biome.BlackForest, 1);
        trollSpawn.m_requiredEnvironments.Add("Misty");
        trollSpawn.m_requiredGlobalKey = "defeated_eikthyr";
        SpawnList.m_spawners.Add(trollSpawn);
        Events.Add(Event("army_eikthyr", Spawn("Greyling", greyling, Heightmap.Biome.Meadows, 3)));
        Events.Add(Event("foresttrolls", Spawn("Troll", troll, Heightmap.Biome.BlackForest, 2),
            Spawn("Greyling", greyling, Heightmap.Biome.BlackForest, 2)));
    }

    private GameObject Prefab(string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(Assets.transform, false);
        Prefabs.Add(go);
        return go;
    }

    private static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    public static ItemDrop.ItemData Data(GameObject item) => ((ItemDrop)item.GetComponent(typeof(ItemDrop))).m_itemData;

    public static ItemDrop.ItemData.SharedData Shared(GameObject item) => Data(item).m_shared;

    private static Texture2D Texture(Color32 color)
    {
        var t = new Texture2D(2, 2, TextureFormat.RGBA32, false);
        t.SetPixels32(new[] { color, color, color, color });
        return t;
    }

    private static EffectList Effects(params GameObject[] prefabs)
    {
        var list = new EffectList { m_effectPrefabs = new EffectList.EffectData[prefabs.Length] };
        for (int i = 0; i < prefabs.Length; i++) list.m_effectPrefabs[i] = new EffectList.EffectData { m_prefab = prefabs[i] };
        return list;
    }

    private static Humanoid Humanoid(GameObject go, System.Type type, string name, float health, float walk,
                                     float run, float speed, float turn, EffectList hit, EffectList death)
    {
        go.AddComponent(typeof(ZNetView));
        var h = (Humanoid)go.AddComponent(type);
        h.m_name = name;
        h.m_health = health;
        h.m_walkSpeed = walk;
        h.m_runSpeed = run;
        h.m_speed = speed;
        h.m_turnSpeed = turn;
        h.m_runTurnSpeed = turn / 2f;
        h.m_hitEffects = hit;
        h.m_deathEffects = death;
        return h;
    }

    private GameObject Item(string name, ItemType type)
    {
        var go = Prefab(name);
        var shared = ((ItemDrop)go.AddComponent(typeof(ItemDrop))).m_itemData.m_shared;
        shared.m_name = "$item_" + name.ToLowerInvariant();
        shared.m_itemType = type;
        Items.Add(go);
        return go;
    }

    private GameObject Armor(string name, ItemType type, float armor, float perLevel, int maxQuality)
    {
        var go = Item(name, type);
        var shared = Shared(go);
        shared.m_armor = armor;
        shared.m_armorPerLevel = perLevel;
        shared.m_maxQuality = maxQuality;
        return go;
    }

    private GameObject Weapon(string name, Attack.AttackType type, float blunt, GameObject projectile, params GameObject[] hitEffects)
    {
        var go = Item(name, ItemType.OneHandedWeapon);
        Items.Remove(go);
        var shared = Shared(go);
        shared.m_damages.m_blunt = blunt;
        shared.m_aiAttackRange = 3f;
        shared.m_aiAttackRangeMin = 0.5f;
        var atk = shared.m_attack;
        atk.m_attackType = type;
        atk.m_attackProjectile = projectile;
        atk.m_attackRange = 3f;
        atk.m_attackHeight = 1f;
        atk.m_attackOffset = 0.5f;
        atk.m_startEffect = Effects(hitEffects[0]);
        atk.m_hitEffect = Effects(hitEffects);
        return go;
    }

    private static SpawnSystem.SpawnData Spawn(string name, GameObject prefab, Heightmap.Biome biome, int max) =>
        new SpawnSystem.SpawnData { m_name = name, m_prefab = prefab, m_biome = biome, m_maxSpawned = max, m_spawnInterval = 1000f, m_spawnChance = 10f };

    private static RandomEvent Event(string name, params SpawnSystem.SpawnData[] spawns)
    {
        var e = new RandomEvent { m_name = name, m_biome = Heightmap.Biome.BlackForest };
        e.m_requiredGlobalKeys.Add("defeated_bonemass");
        e.m_notRequiredGlobalKeys.Add("defeated_goblinking");
        e.m_altRequiredKnownItems.Add("Wood");
        e.m_spawn.AddRange(spawns);
        return e;
    }
}

/// <summary>The game scene, activated as the game does.</summary>
public class Scene
{
    public ObjectDB MenuDB;
    public ZNetScene ZNetScene;
    public ObjectDB ObjectDB;
    public SpawnSystem SpawnSystem;
    public RandEventSystem RandEventSystem;

    /// <summary>
    /// The main menu's ObjectDB wakes first; the game's copies it with CopyOtherDB, then ZNetScene,
    /// ObjectDB, SpawnSystem and RandEventSystem wake as their object is turned on.
    /// </summary>
    public Scene(Content content)
    {
        var menu = new GameObject("_MainMenu");
        menu.SetActive(false);
        MenuDB = (ObjectDB)menu.AddComponent(typeof(ObjectDB));
        MenuDB.m_items.AddRange(content.Items);
        MenuDB.m_StatusEffects.AddRange(content.StatusEffects);
        menu.SetActive(true);

        var game = new GameObject("_GameMain");
        game.SetActive(false);
        ZNetScene = (ZNetScene)game.AddComponent(typeof(ZNetScene));
        ZNetScene.m_prefabs.AddRange(content.Prefabs);
        ObjectDB = (ObjectDB)game.AddComponent(typeof(ObjectDB));
        ObjectDB.CopyOtherDB(MenuDB);
        SpawnSystem = (SpawnSystem)game.AddComponent(typeof(SpawnSystem));
        SpawnSystem.m_spawnLists.Add(content.SpawnList);
        RandEventSystem = (RandEventSystem)game.AddComponent(typeof(RandEventSystem));
        RandEventSystem.m_events.AddRange(content.Events);
        game.SetActive(true);
    }
}
