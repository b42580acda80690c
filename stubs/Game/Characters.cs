// A stand-in for the game's characters, not the game's own code: health, hits, death and
// respawn, skills, known biomes, sleep and movement states, and the data a character carries.
// Methods the plugin patches are never inlined, so a patch always takes hold.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    public string m_name = "";
    public float m_health = 100f;
    public float m_maxHealth = 100f;
    public bool m_boss;
    private HitData m_lastHit;

    public float GetHealth() => m_health;
    public float GetMaxHealth() => m_maxHealth;
    public bool IsDead() => m_health <= 0f;
    public bool IsBoss() => m_boss;
    public bool IsPlayer() => this is Player;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ApplyDamage(HitData hit)
    {
        m_lastHit = hit;
        m_health = Math.Max(0f, m_health - hit.m_damage);
        if (m_health <= 0f) OnDeath();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnDeath() => Destroy(gameObject);
}

public class Player : Character
{
    public static Player m_localPlayer;
    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    private HashSet<string> m_knownBiome = new HashSet<string>();
    private readonly Dictionary<Skills.SkillType, float> m_skillLevels = new Dictionary<Skills.SkillType, float>();
    private long m_playerID;
    private bool m_sleeping;
    internal bool m_swimming, m_riding, m_onGround = true;
    internal Ship m_aboard;

    internal void Load(PlayerProfile profile)
    {
        m_name = profile.m_name;
        m_playerID = profile.m_playerID;
        m_customData = new Dictionary<string, string>(profile.m_customData);
        m_knownBiome = new HashSet<string>(profile.m_knownBiomes);
    }

    // Writes what the character carries into its profile, which the game then writes to disk.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Save(PlayerProfile profile)
    {
        profile.m_customData = new Dictionary<string, string>(m_customData);
        profile.m_knownBiomes = new List<string>(m_knownBiome);
    }

    public long GetPlayerID() => m_playerID;
    public string GetPlayerName() => m_name;
    public bool IsSleeping() => m_sleeping;
    public bool IsSwimming() => m_swimming;
    public bool IsRiding() => m_riding;
    public bool IsOnGround() => m_onGround;
    // This stand-in has no portals and no debug flight: a teleport is a plain jump in position.
    public bool IsTeleporting() => false;
    public bool IsDebugFlying() => false;

    // The player comes back at full health.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnDeath() => m_health = m_maxHealth;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSkillLevelup(Skills.SkillType skill, float level) => m_skillLevels[skill] = level;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddKnownBiome(BiomeSector biome) => m_knownBiome.Add(biome.GetName(false));

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetSleeping(bool sleep) => m_sleeping = sleep;

    private void OnDestroy()
    {
        if (m_localPlayer == this) m_localPlayer = null;
    }
}

public class HitData
{
    public enum HitType
    {
        Undefined, EnemyHit, Fall, Drowning, Burning, Freezing, Poisoned, Smoke, Water, EdgeOfWorld, Impact, Cart,
        Tree, Self, Structural, Turret, Boat, Stalagtite, Catapult, CinderFire, AshlandsOcean, AshlandsLava,
        Incinerator, Drawbridge,
    }

    public float m_damage;
    public HitType m_hitType;
    public Character m_attacker;

    public Character GetAttacker() => m_attacker;
}

public class Skills
{
    public enum SkillType { None, Swords, Axes, Bows, Blocking, Pickaxes, WoodCutting, Run, Jump, Swim }
}

public class BiomeSector
{
    private readonly string m_name;

    public BiomeSector(string name) => m_name = name;

    public string GetName(bool localize) => localize ? Localization.instance.Localize(m_name) : m_name;
}

public class Ship : MonoBehaviour
{
    // The ship the local player is aboard, if any.
    public static Ship GetLocalShip() => Player.m_localPlayer != null ? Player.m_localPlayer.m_aboard : null;
}
