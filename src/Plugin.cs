/*
 * Records a player's Valheim days through Harmony patches and reads them back as sagas.
 * Plugin.Awake binds the configuration, applies the patches in the assembly, and adds the
 * SagaPanel and Recorder components to its own game object. Patches on PlayerProfile, Game, Player
 * and Character turn game events into Chronicle.Add or Chronicle.Lowest calls, each with a short
 * key, a name and an amount. Recorder samples travel and closes the day a few seconds after waking
 * or on logout; on logout it holds the menu until the saga is read or skipped. Console commands
 * share past sagas and lifetime deeds in chat, one line at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace OdinsSaga
{
    // Odin notices what you do, writes it down, and at the day's end reads out a Norse saga
    // of your deeds.
    [BepInPlugin(Guid, Name, Version)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also serves as the Harmony instance id in Awake, so UnpatchSelf in OnDestroy removes
        /// only the patches made under this id.
        /// </summary>
        public const string Guid = "talvira.valheim.odinssaga";
        public const string Name = "Odin's Saga";
        public const string Version = BuildInfo.Version;
        /// <summary>
        /// Assigned at the start of Awake and null until then.
        /// </summary>
        internal static ManualLogSource Log;

        // Two keys: the first opens your lifetime Deeds page, the second reads your past sagas
        // back to you.
        internal static ConfigEntry<KeyboardShortcut> DeedsKey;
        internal static ConfigEntry<KeyboardShortcut> PastSagaKey;
        internal static ConfigEntry<float> ShowSeconds;
        internal static ConfigEntry<float> FadeInSeconds;
        internal static ConfigEntry<float> FadeOutSeconds;
        internal static ConfigEntry<float> PositionX;
        internal static ConfigEntry<float> PositionY;
        internal static ConfigEntry<bool> ShowOnSleep;
        internal static ConfigEntry<bool> ShowOnLogout;
        internal static ConfigEntry<float> LogoutSeconds;
        internal static ConfigEntry<int> SagaLines;
        internal static ConfigEntry<bool> ShowFlavor;
        internal static ConfigEntry<int> HistorySize;

        // Where /saga and /deeds send their lines.
        internal enum ShareChannel { Shout, Say }
        /// <summary>
        /// Read by SagaCommands.SendLines: Say sends as Talker.Type.Normal, and any other value
        /// sends as Shout.
        /// </summary>
        internal static ConfigEntry<ShareChannel> ShareTo;
        internal static ConfigEntry<bool> TrackKills;
        internal static ConfigEntry<bool> TrackDeaths;
        internal static ConfigEntry<bool> TrackCloseCalls;
        internal static ConfigEntry<bool> TrackTravel;
        internal static ConfigEntry<bool> TrackGathering;
        internal static ConfigEntry<bool> TrackBuilding;
        internal static ConfigEntry<bool> TrackFood;
        internal static ConfigEntry<bool> TrackSkills;
        internal static ConfigEntry<bool> TrackExploration;
        internal static ConfigEntry<bool> TrackOddities;

        private Harmony _harmony;
        private SagaPanel _panel;

        private void Awake()
        {
            Log = Logger;

            // Both keys default to J, and PastSagaKey adds LeftShift as a modifier. The entries
            // are bound before the patches and components are created, because Recorder and the
            // patches read these static fields, which stay null until bound.
            DeedsKey = Config.Bind("Display", "DeedsKey", new KeyboardShortcut(KeyCode.J), "Key that opens your lifetime Deeds page. Press again to close it early, or while it's fading to bring it back.");
            PastSagaKey = Config.Bind("Display", "PastSagaKey", new KeyboardShortcut(KeyCode.J, KeyCode.LeftShift), "Key that reads back your past sagas. The first press shows the latest; each press after that goes one further back.");
            // AcceptableValueRange has BepInEx keep each value inside its range, so ShowSeconds,
            // for example, stays between 3 and 120.
            ShowSeconds = Config.Bind("Display", "ShowSeconds", 20f,
                new ConfigDescription("How long a saga or the Deeds page stays fully visible before it starts to fade.", new AcceptableValueRange<float>(3f, 120f)));
            FadeInSeconds = Config.Bind("Display", "FadeInSeconds", 0.3f,
                new ConfigDescription("How long the page takes to fade in. Also used when closing it with the key. 0 = instant.", new AcceptableValueRange<float>(0f, 2f)));
            FadeOutSeconds = Config.Bind("Display", "FadeOutSeconds", 5f,
                new ConfigDescription("How long the page takes to fade away once ShowSeconds is up. 0 = vanish at once.", new AcceptableValueRange<float>(0f, 30f)));

            // Where the reading desk sits: 0,0 is the bottom left corner, 1,1 the top right.
            PositionX = Config.Bind("Display", "PositionX", 0.5f, new ConfigDescription("Horizontal position of the page, 0 = left edge, 1 = right edge.", new AcceptableValueRange<float>(0f, 1f)));
            PositionY = Config.Bind("Display", "PositionY", 0.6f, new ConfigDescription("Vertical position of the page, 0 = bottom, 1 = top.", new AcceptableValueRange<float>(0f, 1f)));

            ShowOnSleep = Config.Bind("General", "ShowOnSleep", true, "Odin reads you the day's saga when you wake up in a bed.");
            ShowOnLogout = Config.Bind("General", "ShowOnLogout", true, "Odin reads you the saga when you log out or quit from the menu, holding the door for LogoutSeconds. Any key leaves at once.");
            LogoutSeconds = Config.Bind("General", "LogoutSeconds", 12f, new ConfigDescription("How long Odin holds the door on logout before letting you go.", new AcceptableValueRange<float>(2f, 60f)));
            SagaLines = Config.Bind("General", "SagaLines", 5, new ConfigDescription("How many deeds make it into a saga. Odin picks the most remarkable.", new AcceptableValueRange<int>(1, 10)));
            ShowFlavor = Config.Bind("General", "ShowFlavor", true, "Odin's remark after each deed. Off = just the facts.");
            HistorySize = Config.Bind("General", "HistorySize", 20, new ConfigDescription("How many past sagas Odin keeps for PastSagaKey and /saga.", new AcceptableValueRange<int>(1, 100)));
            ShareTo = Config.Bind("General", "ShareTo", ShareChannel.Shout, "Where /saga and /deeds send their lines: Shout (everyone in the world) or Say (players near you).");

            TrackKills = Config.Bind("Categories", "Kills", true, "Creatures slain, bosses felled and milestones.");
            TrackDeaths = Config.Bind("Categories", "Deaths", true, "Your deaths and what caused them.");
            TrackCloseCalls = Config.Bind("Categories", "CloseCalls", true, "The lowest health you survived, and kills made while nearly dead.");
            TrackTravel = Config.Bind("Categories", "Travel", true, "Distance walked, sailed, swum and ridden.");
            TrackGathering = Config.Bind("Categories", "Gathering", true, "Trees felled, rocks broken, things hauled, crops harvested, fish caught.");
            TrackBuilding = Config.Bind("Categories", "Building", true, "Pieces built and torn down, items crafted.");
            TrackFood = Config.Bind("Categories", "Food", true, "Meals eaten and favourite food.");
            TrackSkills = Config.Bind("Categories", "Skills", true, "Skill levels gained.");
            TrackExploration = Config.Bind("Categories", "Exploration", true, "Biomes discovered and portals used.");
            TrackOddities = Config.Bind("Categories", "Oddities", true, "Jumps, doors, petting, taming, bee robbery and other things Odin noticed.");

            // PatchAll applies every HarmonyPatch class in this assembly: the recording patches,
            // the menu patches and the console command registration below.
            _harmony = new Harmony(Guid);
            _harmony.PatchAll(typeof(Plugin).Assembly);

            // The panel is kept in _panel so OnDestroy can remove it; Recorder sets itself as
            // Recorder.Instance in its own Awake.
            _panel = gameObject.AddComponent<SagaPanel>();
            gameObject.AddComponent<Recorder>();
            Logger.LogInfo($"{Name} {Version} loaded. Huginn and Muninn are taking notes.");
        }

        private void OnDestroy()
        {
            // The null-conditional covers a destroy that happens before Awake created the Harmony
            // instance.
            _harmony?.UnpatchSelf();
            if (_panel != null) Destroy(_panel);
        }
    }

    // Watches the player: distance travelled, waking from sleep, and the farewell on logout.
    internal class Recorder : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake. The static Holding and Leaving properties and the patches reach the
        /// recorder through it, and they treat null as having no recorder.
        /// </summary>
        internal static Recorder Instance;
        private const float SampleInterval = 0.5f;
        /// <summary>
        /// A move larger than this between two samples is not counted as travel, but it still
        /// becomes the new baseline.
        /// </summary>
        private const float TeleportDistance = 60f; // ignore portals and login placement

        private Vector3 _lastPos;
        /// <summary>
        /// False until a first position is stored. It is cleared whenever there is no local player,
        /// so the first sample after logging in only sets the baseline.
        /// </summary>
        private bool _hasLastPos;
        private float _nextSample;
        private const float WakeDelay = 3f; // saga a few seconds after standing up
        /// <summary>
        /// Unscaled time at which the sleep saga is due; -1 means none is pending.
        /// </summary>
        private float _tellAt = -1f;

        // Someone is mid-farewell with the door held. Read by MenuUpdatePatch, so the page they
        // are reading cannot be dismissed by Menu.Update's own key handling.
        internal static bool Holding => Instance != null && Instance._holding;
        private bool _holding;

        // Odin is letting go: the next logout/quit is the real one.
        internal static bool Leaving => Instance != null && Instance._leaving;
        private bool _leaving;

        private void Awake() => Instance = this;

        private void Update()
        {
            var player = Player.m_localPlayer;
            if (player == null) { _hasLastPos = false; return; }

            // Chronicle.Bind receives the current local player on every frame that has one, before
            // any sampling or closing of the day.
            Chronicle.Bind(player);

            // Unscaled time keeps the half-second sampling and the wake delay running at real
            // speed even when the game's time scale changes.
            if (Time.unscaledTime >= _nextSample)
            {
                _nextSample = Time.unscaledTime + SampleInterval;
                SampleTravel(player);
            }

            if (_tellAt >= 0f && Time.unscaledTime >= _tellAt)
            {
                // The pending time is cleared first, so the day is closed only once per wake. The
                // day is closed even with ShowOnSleep off; that setting only decides whether the
                // panel shows the record, and a null record shows nothing.
                _tellAt = -1f;
                var record = Chronicle.CloseDay("sleep");
                if (record != null && Plugin.ShowOnSleep.Value)
                    SagaPanel.Instance?.ShowSaga(record);
            }
        }

        /// <summary>
        /// Keys that end the logout hold early. AnyKeyDown checks them along with the two mouse
        /// buttons, two joystick buttons and the Deeds key.
        /// </summary>
        private readonly static KeyCode[] SkipKeys = { KeyCode.Escape, KeyCode.Space, KeyCode.Return, KeyCode.KeypadEnter, KeyCode.E };

        private void SampleTravel(Player player)
        {
            var pos = player.transform.position;
            // No travel is counted when there is no baseline, or when the player is dead,
            // teleporting, debug flying or sleeping. The position is only stored, so the next
            // sample measures from here.
            if (!_hasLastPos || player.IsDead() || player.IsTeleporting() || player.IsDebugFlying() || player.IsSleeping())
            {
                _lastPos = pos;
                _hasLastPos = true;
                return;
            }

            float d = Vector3.Distance(pos, _lastPos);
            _lastPos = pos;
            // A move below 0.05 units counts as standing still, and one above TeleportDistance is
            // dropped. A move of 80 units between samples is discarded, while a move of 3 units
            // goes on to be classified.
            if (d < 0.05f || d > TeleportDistance) return;

            // The order decides the kind: a local ship wins over riding, riding over swimming, and
            // swimming needs the player off the ground. Movement that matches none of these, such
            // as being mid-air at the sample, is not recorded at all.
            if (Ship.GetLocalShip() != null) Chronicle.Add("sail", "", d);
            else if (player.IsRiding()) Chronicle.Add("ride", "", d);
            else if (player.IsSwimming() && !player.IsOnGround()) Chronicle.Add("swim", "", d);
            else if (player.IsOnGround()) Chronicle.Add("walk", "", d);
        }

        /// <summary>
        /// Schedules the sleep saga WakeDelay seconds ahead. A second wake before the saga is due
        /// only moves the time later.
        /// </summary>
        internal void OnWoke() => _tellAt = Time.unscaledTime + WakeDelay;

        // Called from the logout/quit patches. Returning true lets the game carry on; returning
        // false holds it off until the page has been read.
        internal bool Farewell(Action leave)
        {
            // The order of these checks matters. HoldTheDoor invokes leave, which re-enters the
            // patched menu method and, through it, this method, so _leaving must be tested before
            // anything else.
            if (_leaving) return true;                 // Odin is letting go: this one is the real one
            if (_holding) return false;                // one door, one holder
            // When the logout saga is off or the chronicle is not ready, nothing is closed and the
            // game leaves as usual.
            if (!Plugin.ShowOnLogout.Value || !Chronicle.Ready) return true;

            // CloseDay is called before the panel is checked, so it runs even when the page then
            // fails to show.
            var record = Chronicle.CloseDay("logout");
            if (record == null || SagaPanel.Instance == null)
            {
                // Nothing worth reading aloud on the way out: there is no page to hold on to, so
                // let it go rather than strand the player at the door with nothing behind it.
                return true;
            }

            // The page could not be shown, so there is nothing to hold the player for.
            if (!SagaPanel.Instance.ShowSaga(record, holdFull: true)) return true;

            // Close the menu dialogs so they do not cover the page.
            var m = Menu.instance;
            // When Menu.instance is null the dialogs are left alone, but the hold still starts.
            if (m != null)
            {
                m.m_logoutDialog.gameObject.SetActive(false);
                m.m_quitDialog.gameObject.SetActive(false);
                m.m_menuDialog.gameObject.SetActive(false);
            }
            // Returning false makes the Harmony prefix skip the original logout or quit; the
            // coroutine calls leave later.
            StartCoroutine(HoldTheDoor(leave));
            return false;
        }

        // Any click, confirm button, skip key or the Deeds key lets the player go at once.
        private static bool AnyKeyDown()
        {
            if (ZInput.GetMouseButtonDown(0) || ZInput.GetMouseButtonDown(1) ||
                ZInput.GetButtonDown("JoyButtonA") || ZInput.GetButtonDown("JoyButtonB")) return true;
            foreach (var key in SkipKeys) if (ZInput.GetKeyDown(key, false)) return true;
            // Only the main key of DeedsKey is checked and its modifiers are ignored. Any shortcut
            // sharing that key, such as the default Shift+J PastSagaKey, also lets the player go.
            // KeyCode.None is skipped.
            if (Plugin.DeedsKey.Value.MainKey != KeyCode.None && ZInput.GetKeyDown(Plugin.DeedsKey.Value.MainKey, false)) return true;
            return false;
        }

        private IEnumerator HoldTheDoor(Action leave)
        {
            // While _holding is set, Holding is true, so MenuUpdatePatch stops Menu.Update and
            // further Farewell calls return false.
            _holding = true;
            // With LogoutSeconds at 12, a logout chosen at unscaled time 100 is held until 112
            // unless a skip input comes first.
            float until = Time.unscaledTime + Plugin.LogoutSeconds.Value;
            yield return null;                          // the click that chose Logout takes no part
            while (Time.unscaledTime < until && !AnyKeyDown())
            {
                yield return null;
            }
            // The page is hidden before leave runs. _holding is cleared first so Menu.Update runs
            // again, and then _leaving is raised so the re-entered Farewell returns true at once.
            SagaPanel.Instance?.HideNow();
            _holding = false;
            _leaving = true;
            // The finally block resets _leaving even if leave throws, so a later logout shows the
            // saga again instead of passing straight through.
            try { leave.Invoke(); }
            finally { _leaving = false; }
        }

        /// <summary>
        /// Compares by reference with Player.m_localPlayer, so a null character or another player's
        /// character gives false.
        /// </summary>
        internal static bool IsLocal(Character c) => c != null && ReferenceEquals(c, Player.m_localPlayer);

        // What caused a hit: "~fall", "@Name", a creature's name, "~enemyhit".
        internal static string CauseOf(HitData hit)
        {
            if (hit == null) return "~undefined";
            var attacker = hit.GetAttacker();
            // Another player gives "@" plus their name, and the local player gives "~self". An
            // enemy hit with a known attacker gives that attacker's m_name, and one without an
            // attacker gives "~enemyhit". Any other hit type gives "~" plus the lowercased enum
            // name, so HitType.Fall becomes "~fall".
            if (attacker is Player p)
                return p == Player.m_localPlayer ? "~self" : "@" + p.GetPlayerName();
            if (attacker != null && hit.m_hitType == HitData.HitType.EnemyHit) return attacker.m_name;
            if (hit.m_hitType == HitData.HitType.EnemyHit) return "~enemyhit";
            return "~" + hit.m_hitType.ToString().ToLowerInvariant();
        }
    }

    // ---- Recording: patches on the game's own methods --------------------------------

    [HarmonyPatch(typeof(PlayerProfile), nameof(PlayerProfile.IncrementStat))]
    internal static class StatPatch
    {
        /// <summary>
        /// Several stats share one key: the four harvest stats, the three treasure stats and both
        /// leviathan stats. Their amounts all go under that key, and stats missing from the map are
        /// ignored.
        /// </summary>
        static readonly Dictionary<PlayerStatType, string> Map = new()
        {
            { PlayerStatType.Tree,            "trees" },
            { PlayerStatType.Logs,            "logs" },
            { PlayerStatType.Mines,           "rocks" },
            { PlayerStatType.FishCaught,      "fish" },
            { PlayerStatType.CreatureTamed,   "tamed" },
            { PlayerStatType.PetsPetted,      "pets" },
            { PlayerStatType.CropsHarvested,  "harvest" },
            { PlayerStatType.PlantsHarvested, "harvest" },
            { PlayerStatType.TurnipsHarvested,"harvest" },
            { PlayerStatType.BerriesHarvested,"harvest" },
            { PlayerStatType.Jumps,           "jumps" },
            { PlayerStatType.DoorsOpened,     "doors" },
            { PlayerStatType.DoorsClosed,     "doorsclosed" },
            { PlayerStatType.PortalsUsed,     "portals" },
            { PlayerStatType.ArrowsShot,      "arrows" },
            { PlayerStatType.TombstonesOpenedOwn, "graves" },
            { PlayerStatType.BeesHarvested,   "honey" },
            { PlayerStatType.ItemsUnbuilt,    "unbuild" },
            { PlayerStatType.TreasureHours,   "treasure" },
            { PlayerStatType.TreasureDays,    "treasure" },
            { PlayerStatType.TreasureWeeks,   "treasure" },
            { PlayerStatType.ViperBuilt,      "leviathan" },
            { PlayerStatType.KrakenBuilt,     "leviathan" },
            { PlayerStatType.FoulBurnt,       "burnt" },
            { PlayerStatType.RavenTalk,       "ravens" },
        };

        static void Postfix(PlayerProfile __instance, PlayerStatType stat, float amount)
        {
            // Only the profile of the running game is recorded; increments on any other
            // PlayerProfile instance are skipped, and the amount is passed on unchanged.
            if (Game.instance == null || __instance != Game.instance.GetPlayerProfile()) return;
            if (Map.TryGetValue(stat, out var key)) Chronicle.Add(key, "", amount);
        }
    }

    [HarmonyPatch(typeof(PlayerProfile), nameof(PlayerProfile.IncrementStatItemPickup))]
    internal static class PickupPatch
    {
        static void Postfix(PlayerProfile __instance, string name, float amount)
        {
            // Uses the same profile check as StatPatch, with the picked-up item's name recorded
            // under haul.
            if (Game.instance != null && __instance == Game.instance.GetPlayerProfile())
                Chronicle.Add("haul", name, amount);
        }
    }

    [HarmonyPatch(typeof(PlayerProfile), nameof(PlayerProfile.IncrementStatItemCraft))]
    internal static class CraftPatch
    {
        static void Postfix(PlayerProfile __instance, string name, float amount)
        {
            if (Game.instance != null && __instance == Game.instance.GetPlayerProfile())
                Chronicle.Add("craft", name, amount);
        }
    }

    [HarmonyPatch(typeof(PlayerProfile), nameof(PlayerProfile.IncrementStatFoodEaten))]
    internal static class FoodPatch
    {
        static void Postfix(PlayerProfile __instance, string name, float amount)
        {
            if (Game.instance != null && __instance == Game.instance.GetPlayerProfile())
                Chronicle.Add("food", name, amount);
        }
    }

    [HarmonyPatch(typeof(PlayerProfile), nameof(PlayerProfile.IncrementStatBuildPiecePlaced))]
    internal static class BuildPatch
    {
        static void Postfix(PlayerProfile __instance, string name, float amount)
        {
            // Placed pieces are recorded under build with the piece name and the amount given to
            // the stat.
            if (Game.instance != null && __instance == Game.instance.GetPlayerProfile())
                Chronicle.Add("build", name, amount);
        }
    }

    [HarmonyPatch(typeof(Game), nameof(Game.RPC_RegisterKill))]
    internal static class KillPatch
    {
        static void Postfix(string enemyName, int bossNumber)
        {
            if (string.IsNullOrEmpty(enemyName)) return;
            // A kill with an empty name is ignored. A positive bossNumber records the kill under
            // boss instead of kill, with a count of 1.
            Chronicle.Add(bossNumber > 0 ? "boss" : "kill", enemyName, 1);

            // Killing something while nearly dead is its own kind of title.
            var player = Player.m_localPlayer;
            // A kill counts as low when health is above 0 and at most a quarter of maximum. With a
            // maximum of 120 the limit is 30, so at health 24.4 Lowest gets "lowkill" with 25 (the
            // ceiling of 24.4) and the enemy name.
            if (player != null && !player.IsDead() && player.GetHealth() > 0f && player.GetHealth() <= player.GetMaxHealth() * 0.25f)
                Chronicle.Lowest("lowkill", Mathf.Ceil(player.GetHealth()), enemyName);
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.OnDeath))]
    internal static class DeathPatch
    {
        // The last hit is read from Player's private field.
        static void Prefix(Player __instance, HitData ___m_lastHit)
        {
            // As a Prefix, this reads m_lastHit before OnDeath runs. Only the local player's death
            // is recorded.
            if (!Recorder.IsLocal(__instance)) return;
            string cause = Recorder.CauseOf(___m_lastHit);
            Chronicle.Add("death", cause, 1);

            // Death to a weak creature.
            var killer = ___m_lastHit?.GetAttacker();
            // The death also counts as weak when the attacker is not a player, not a boss and has
            // at most 60 maximum health. Both entries use the same cause string.
            if (killer != null && !killer.IsPlayer() && !killer.IsBoss() && killer.GetMaxHealth() <= 60f)
                Chronicle.Add("deathweak", cause, 1);
        }
    }

    [HarmonyPatch(typeof(Character), nameof(Character.ApplyDamage))]
    internal static class DamagePatch
    {
        static void Postfix(Character __instance, HitData hit)
        {
            if (!Recorder.IsLocal(__instance)) return;
            float hp = __instance.GetHealth();
            // Only hits that leave the local player alive and below full health count. With hp 7.2
            // of 100 after a hit, Lowest gets "close" with 8 and the cause from CauseOf; a hit
            // down to exactly 0 is skipped.
            if (hp > 0f && hp < __instance.GetMaxHealth())
                Chronicle.Lowest("close", Mathf.Ceil(hp), Recorder.CauseOf(hit));
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.OnSkillLevelup))]
    internal static class SkillPatch
    {
        static void Postfix(Player __instance, Skills.SkillType skill, float level)
        {
            // SkillType.None and other characters' level-ups are ignored.
            if (skill == Skills.SkillType.None || !Recorder.IsLocal(__instance)) return;
            // The key is "$skill_" plus the lowercased enum name, so a type named Swords gives
            // "$skill_swords".
            string key = "$skill_" + skill.ToString().ToLowerInvariant();
            Chronicle.Add("skill", key, 1);
            // Which level the skill reached that day.
            if (Chronicle.Ready && level > Chronicle.Today.Get("skillat", key))
                Chronicle.Today.Set("skillat", key, Mathf.Floor(level));
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.AddKnownBiome))]
    internal static class BiomePatch
    {
        // m_knownBiome is a private field of Player, so it reaches the Prefix by name.
        static void Prefix(Player __instance, BiomeSector biome, HashSet<string> ___m_knownBiome)
        {
            if (biome == null || !Recorder.IsLocal(__instance)) return;
            string name = biome.GetName(false);
            // As a Prefix, the check sees the known set before AddKnownBiome runs, so only a name
            // not yet in the set is recorded. Empty names and other characters are skipped.
            if (!string.IsNullOrEmpty(name) && !___m_knownBiome.Contains(name))
                Chronicle.Add("biome", name, 1);
        }
    }

    // Waking in a bed: the player was asleep before the call and is no longer asleep after it.
    [HarmonyPatch(typeof(Player), nameof(Player.SetSleeping))]
    internal static class SleepPatch
    {
        // Remember whether the player was asleep before the call.
        static void Prefix(Player __instance, out bool __state) => __state = __instance.IsSleeping();

        static void Postfix(Player __instance, bool sleep, bool __state)
        {
            // __state carries the Prefix's IsSleeping result. Only a change from asleep to awake
            // for the local player schedules the saga, so SetSleeping(false) on a player who is
            // already awake does nothing.
            if (__state && !sleep && Recorder.IsLocal(__instance)) Recorder.Instance?.OnWoke();
        }
    }

    // The chronicle is written along with the player's save.
    [HarmonyPatch(typeof(Player), nameof(Player.Save))]
    internal static class SavePatch
    {
        /// <summary>
        /// As a Prefix, Chronicle.SaveTo runs with the player before Player.Save itself.
        /// </summary>
        static void Prefix(Player __instance) => Chronicle.SaveTo(__instance);
    }

    // Leaving the world through the game's own menu: Odin reads the saga first and holds the
    // door until it has been read, then calls the same method again to really leave.
    [HarmonyPatch(typeof(Menu), nameof(Menu.OnLogoutYes))]
    internal static class LogoutPatch
    {
        /// <summary>
        /// Returning false skips the original method. The method group passed as leave is the
        /// patched OnLogoutYes itself, so invoking it later runs this prefix again, and Farewell
        /// then sees Leaving and returns true. With no Recorder the game logs out as usual.
        /// </summary>
        static bool Prefix(Menu __instance)
            => Recorder.Instance == null || Recorder.Instance.Farewell(__instance.OnLogoutYes);
    }

    [HarmonyPatch(typeof(Menu), nameof(Menu.OnQuitYes))]
    internal static class QuitPatch
    {
        /// <summary>
        /// Follows the same pattern as LogoutPatch, for quitting.
        /// </summary>
        static bool Prefix(Menu __instance)
            => Recorder.Instance == null || Recorder.Instance.Farewell(__instance.OnQuitYes);
    }

    // Keeps Menu.Update from tearing the page out of the player's hands while Odin holds the door.
    [HarmonyPatch(typeof(Menu), nameof(Menu.Update))]
    internal static class MenuUpdatePatch
    {
        /// <summary>
        /// Returning false skips Menu.Update entirely for each frame the door is held.
        /// </summary>
        static bool Prefix() => !Recorder.Holding;
    }

    // ---- Console commands: sharing a saga in chat ------------------------------------
    [HarmonyPatch(typeof(Terminal), nameof(Terminal.InitTerminal))]
    internal static class SagaCommands
    {
        const float LineGap = 0.8f; // how long between lines, so none of them eat each other in the chat log

        static bool _sharing; // one recitation at a time, or two would be talking over each other

        /// <summary>
        /// Registers three commands each time InitTerminal runs: saga, sagas and deeds.
        /// </summary>
        static void Postfix()
        {
            new Terminal.ConsoleCommand("saga", "[n] Odin's Saga: read your latest saga (or the nth latest) aloud in chat.", args =>
            {
                int n = 1;                                                // which of the sagas to share, 1 = the latest
                // args[1] is the first word after the command, and a non-number or a value below 1
                // prints the usage. "saga 3" shares History[2], the third latest.
                if (args.Length > 1 && (!int.TryParse(args[1], out n) || n < 1))
                {
                    args.Context?.AddString("Usage: saga [n], where 1 is your latest saga. Type sagas to see the list.");
                    return;
                }
                if (Chronicle.History.Count == 0)
                {
                    args.Context?.AddString("Odin hasn't told any sagas yet. Sleep in a bed first.");
                    return;
                }
                // With five sagas stored, any n of 6 or more is refused here, before indexing.
                if (n > Chronicle.History.Count)
                {
                    args.Context?.AddString($"Odin only remembers {Chronicle.History.Count} sagas.");
                    return;
                }
                Share(SagaWriter.ChatLines(Chronicle.History[n - 1]), args.Context);
            });

            new Terminal.ConsoleCommand("sagas", "Odin's Saga: list your past sagas (only you see this).", args =>
            {
                if (Chronicle.History.Count == 0)
                {
                    args.Context?.AddString("Odin hasn't told any sagas yet. Sleep in a bed first.");
                    return;
                }
                for (int i = 0; i < Chronicle.History.Count; i++)
                {
                    var record = Chronicle.History[i];
                    // The day number is shown only when it is above 0.
                    args.Context?.AddString(record.Day > 0 ? $"{i + 1}. {record.Title} (day {record.Day})" : $"{i + 1}. {record.Title}");
                }
                args.Context?.AddString("Type /saga <number> to share one.");
            });

            new Terminal.ConsoleCommand("deeds", "Odin's Saga: brag about your lifetime deeds in chat.", args =>
            {
                var player = Player.m_localPlayer;
                // Both a player and a ready chronicle are needed before Chronicle.Life and the
                // player's name are passed on.
                if (player == null || !Chronicle.Ready)
                {
                    args.Context?.AddString("Odin can only read your deeds while you're in the world.");
                    return;
                }
                Share(SagaWriter.DeedsChatLines(Chronicle.Life, player.GetPlayerName()), args.Context);
            });
        }

        static void Share(List<string> lines, Terminal context)
        {
            // The world is checked again here because saga and sagas reach Share without their own
            // check, and the coroutine needs Recorder to run on.
            if (Chat.instance == null || Player.m_localPlayer == null || Recorder.Instance == null)
            {
                context?.AddString("Odin can only share sagas while you're in the world.");
                return;
            }
            // A second share while one is running is refused, not queued.
            if (_sharing) { context?.AddString("Odin is still reading the last one. Patience."); return; }
            // The command class is static, so the coroutine runs on the Recorder component.
            Recorder.Instance.StartCoroutine(SendLines(lines));
        }

        static IEnumerator SendLines(List<string> lines)
        {
            _sharing = true;
            // The channel is read once per recitation, so a config change partway through applies
            // to the next share.
            var type = Plugin.ShareTo.Value == Plugin.ShareChannel.Say ? Talker.Type.Normal : Talker.Type.Shout;
            try
            {
                foreach (string line in lines)
                {
                    // Leaving the world mid-recitation stops the recitation at the next line, and
                    // yield break still runs the finally block that clears _sharing.
                    if (Chat.instance == null || Player.m_localPlayer == null) yield break;
                    Chat.instance.SendText(type, line);
                    // A realtime wait keeps the 0.8 second gap independent of the game's time
                    // scale; four lines take about 3.2 seconds in total.
                    yield return new WaitForSecondsRealtime(LineGap);
                }
            }
            finally { _sharing = false; } // runs even if a line fails to send, so Odin never goes silent for good
        }
    }
}
