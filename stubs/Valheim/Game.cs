// Plain stand-in of the game, written for this plug-in's calls: only the types and members that the
// plug-in names, in the global namespace as the game's are. Each method that the plug-in patches
// is kept from inlining, so that the JIT never calls past its patch.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Holds the game types as plain field containers with defaults, plus the few methods that do work.
/// The stable hash runs two sums over alternate characters and stops at the string's end or at a
/// NUL. Each step multiplies a sum by 33 and XORs in the character, and the result is h1 + h2 *
/// 1566083941. In Awake, ZNetScene and ObjectDB key their dictionaries by that hash of each
/// object's name, so a later object with the same name replaces an earlier one. CopyOtherDB copies
/// the other database's lists and rebuilds the item table. Clone on SpawnData and RandomEvent is
/// shallow, so a clone shares its lists.
/// </summary>
public static class StringExtensionMethods
{
    /// <summary>The game's stable name hash, which the plug-in computes the same way.</summary>
    public static int GetStableHashCode(this string str)
    {
        int h1 = 5381, h2 = h1;
        for (int i = 0; i < str.Length && str[i] != '\0'; i += 2)
        {
            h1 = ((h1 << 5) + h1) ^ str[i];
            if (i == str.Length - 1 || str[i + 1] == '\0') break;
            h2 = ((h2 << 5) + h2) ^ str[i + 1];
        }
        return h1 + h2 * 1566083941;
    }
}

public class ZNetScene : MonoBehaviour
{
    public List<GameObject> m_prefabs = new List<GameObject>();
    public Dictionary<int, GameObject> m_namedPrefabs = new Dictionary<int, GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        foreach (var p in m_prefabs) m_namedPrefabs[p.name.GetStableHashCode()] = p;
    }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();
    public Dictionary<int, GameObject> m_itemByHash = new Dictionary<int, GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        foreach (var item in m_items) m_itemByHash[item.name.GetStableHashCode()] = item;
    }

    /// <summary>Takes over the other database's items and status effects.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CopyOtherDB(ObjectDB other)
    {
        m_items = new List<GameObject>(other.m_items);
        m_StatusEffects = new List<StatusEffect>(other.m_StatusEffects);
        m_itemByHash.Clear();
        foreach (var item in m_items) m_itemByHash[item.name.GetStableHashCode()] = item;
    }
}

public class StatusEffect : ScriptableObject
{
    public string m_name = string.Empty;
    public string m_tooltip = string.Empty;
    public Sprite m_icon;
}

public class SE_Stats : StatusEffect
{
    public float m_staminaRegenMultiplier = 1f;
    public float m_runStaminaDrainModifier;
}

public class SE_Rested : SE_Stats
{
    /// <summary>The player's base comfort; the game adds what stands around the player.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static int CalculateComfortLevel(Player player) => 1;
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    [Serializable]
    public class ItemData
    {
        public SharedData m_shared = new SharedData();

        [Serializable]
        public class SharedData
        {
            public enum ItemType { None, Material, OneHandedWeapon, Helmet, Chest, Legs }

            public string m_name = string.Empty;
            public string m_description = string.Empty;
            public Sprite[] m_icons = new Sprite[0];
            public ItemType m_itemType;
            public float m_armor;
            public float m_armorPerLevel;
            public int m_maxQuality = 1;
            public float m_movementModifier;
            public float m_weight = 1f;
            public bool m_useDurability = true;
            public float m_maxDurability = 100f;
            public bool m_teleportable = true;
            public string m_setName = string.Empty;
            public int m_setSize;
            public StatusEffect m_setStatusEffect;
            public StatusEffect m_equipStatusEffect;
            public Material m_armorMaterial;
            public HitData.DamageTypes m_damages;
            public Attack m_attack = new Attack();
            public float m_aiAttackRange = 2f;
            public float m_aiAttackRangeMin;
        }
    }
}

public class HitData
{
    [Serializable]
    public struct DamageTypes
    {
        public float m_damage, m_blunt, m_slash, m_pierce, m_fire;
    }
}

[Serializable]
public class Attack
{
    public enum AttackType { Horizontal, Vertical, Projectile, None, Area }

    public AttackType m_attackType;
    public GameObject m_attackProjectile;
    public float m_attackRange = 1.5f;
    public float m_attackHeight = 0.6f;
    public float m_attackOffset;
    public EffectList m_startEffect = new EffectList();
    public EffectList m_triggerEffect = new EffectList();
    public EffectList m_hitEffect = new EffectList();
    public EffectList m_hitTerrainEffect = new EffectList();
    [NonSerialized] public Humanoid m_character;
    [NonSerialized] public ItemDrop.ItemData m_weapon;

    /// <summary>An attack needs a weapon; it then belongs to the character until it ends.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Start(Humanoid character, ItemDrop.ItemData weapon)
    {
        m_character = character;
        m_weapon = weapon;
        return weapon != null;
    }

    /// <summary>The animation's hit event; the game's hit tests need its physics, which this stand-in has not.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnAttackTrigger() { }
}

[Serializable]
public class EffectList
{
    public EffectData[] m_effectPrefabs = new EffectData[0];

    [Serializable]
    public class EffectData
    {
        public GameObject m_prefab;
    }
}

public class Ragdoll : MonoBehaviour
{
}

public class Character : MonoBehaviour
{
    public string m_name = string.Empty;
    public float m_health = 10f;
    public Transform m_eye;
    public Transform m_head;
    public float m_walkSpeed = 1f;
    public float m_speed = 10f;
    public float m_runSpeed = 20f;
    public float m_turnSpeed = 300f;
    public float m_runTurnSpeed = 300f;
    public EffectList m_hitEffects = new EffectList();
    public EffectList m_deathEffects = new EffectList();
    public Action m_onDeath;

    /// <summary>Tells who listens, then the character is gone.</summary>
    public void OnDeath()
    {
        m_onDeath?.Invoke();
        Destroy(gameObject);
    }
}

public class Humanoid : Character
{
    public GameObject[] m_defaultItems = new GameObject[0];
    public GameObject[] m_randomWeapon = new GameObject[0];
    public EffectList m_equipEffects = new EffectList();
    [NonSerialized] public ItemDrop.ItemData m_legItem;
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
}

public class MonsterAI : MonoBehaviour
{
    public EffectList m_alertedEffects = new EffectList();
}

public class ZNetView : MonoBehaviour
{
    public bool m_persistent;
}

public class ZSyncTransform : MonoBehaviour
{
}

public class ZSyncAnimation : MonoBehaviour
{
}

public class CharacterAnimEvent : MonoBehaviour
{
    public bool m_footIK = true;
    public bool m_headRotation = true;
    public bool m_femaleHack;
    public Foot[] m_feets = new Foot[0];
    public Transform m_head;

    [Serializable]
    public class Foot
    {
        public Transform m_transform;
    }
}

public class CharacterDrop : MonoBehaviour
{
    public List<Drop> m_drops = new List<Drop>();

    [Serializable]
    public class Drop
    {
        public GameObject m_prefab;
        public int m_amountMin = 1;
        public int m_amountMax = 1;
        public float m_chance = 1f;
        public bool m_onePerPlayer;
        public bool m_levelMultiplier = true;
    }
}

public class Heightmap
{
    [Flags]
    public enum Biome
    {
        None = 0, Meadows = 1, Swamp = 2, Mountain = 4, BlackForest = 8, Plains = 16,
        AshLands = 32, DeepNorth = 64, Ocean = 256, Mistlands = 512,
    }
}

public class SpawnSystem : MonoBehaviour
{
    public List<SpawnSystemList> m_spawnLists = new List<SpawnSystemList>();

    /// <summary>The game starts its spawn timers here; the stand-in has none.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() { }

    [Serializable]
    public class SpawnData
    {
        public string m_name = string.Empty;
        public bool m_enabled = true;
        public GameObject m_prefab;
        public Heightmap.Biome m_biome;
        public int m_maxSpawned = 1;
        public float m_spawnInterval = 4f;
        public float m_spawnChance = 100f;
        public int m_groupSizeMin = 1;
        public int m_groupSizeMax = 1;
        public bool m_huntPlayer;
        public string m_requiredGlobalKey = string.Empty;
        public List<string> m_requiredEnvironments = new List<string>();
        public bool m_spawnAtDay = true;
        public bool m_spawnAtNight = true;
        public bool m_inForest = true;
        public bool m_outsideForest = true;
        public float m_minAltitude = -1000f;
        public float m_maxAltitude = 1000f;
        public int m_minLevel = 1;
        public int m_maxLevel = 1;

        public SpawnData Clone() => (SpawnData)MemberwiseClone();
    }
}

public class SpawnSystemList : MonoBehaviour
{
    public List<SpawnSystem.SpawnData> m_spawners = new List<SpawnSystem.SpawnData>();
}

public class RandEventSystem : MonoBehaviour
{
    public List<RandomEvent> m_events = new List<RandomEvent>();

    /// <summary>The game starts its event timer here; the stand-in has none.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() { }
}

[Serializable]
public class RandomEvent
{
    public string m_name = string.Empty;
    public bool m_enabled = true;
    public bool m_random = true;
    public string m_startMessage = string.Empty;
    public string m_endMessage = string.Empty;
    public Heightmap.Biome m_biome;
    public List<string> m_requiredGlobalKeys = new List<string>();
    public List<string> m_notRequiredGlobalKeys = new List<string>();
    public List<string> m_altRequiredPlayerKeysAny = new List<string>();
    public List<string> m_altRequiredPlayerKeysAll = new List<string>();
    public List<string> m_altNotRequiredPlayerKeys = new List<string>();
    public List<string> m_altRequiredKnownItems = new List<string>();
    public List<string> m_altRequiredNotKnownItems = new List<string>();
    public List<SpawnSystem.SpawnData> m_spawn = new List<SpawnSystem.SpawnData>();

    public RandomEvent Clone() => (RandomEvent)MemberwiseClone();
}
