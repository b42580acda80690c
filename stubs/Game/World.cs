// A stand-in for the game's world, not the game's own code: the game and its player profile with
// its stats, the day count, localization, the menu, the chat console and the game's input.
// Methods the plugin patches are never inlined, so a patch always takes hold.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.Json;
using UnityEngine;

public class Game : MonoBehaviour
{
    public static Game instance;
    private PlayerProfile m_playerProfile;
    internal bool m_quit;

    private void Awake() => instance = this;

    public PlayerProfile GetPlayerProfile() => m_playerProfile;

    // The character enters the world with what its file holds.
    internal Player SpawnPlayer(string name, long id)
    {
        if (Player.m_localPlayer != null) Destroy(Player.m_localPlayer.gameObject);
        m_playerProfile = PlayerProfile.Load(name, id);
        var player = new GameObject(name).AddComponent<Player>();
        player.Load(m_playerProfile);
        return Player.m_localPlayer = player;
    }

    internal void SavePlayerProfile()
    {
        if (Player.m_localPlayer == null) return;
        Player.m_localPlayer.Save(m_playerProfile);
        m_playerProfile.SavePlayerToDisk();
    }

    // The player is saved and taken out of the world; on quit the game ends too.
    internal void Leave(bool quit)
    {
        SavePlayerProfile();
        if (Player.m_localPlayer != null) Destroy(Player.m_localPlayer.gameObject);
        m_quit = quit;
        Console.WriteLine(quit ? "quit" : "logged out");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_RegisterKill(long sender, string enemyName, int bossNumber) =>
        m_playerProfile?.IncrementStat(bossNumber > 0 ? PlayerStatType.BossKills : PlayerStatType.EnemyKills);
}

public enum PlayerStatType
{
    EnemyKills, BossKills, Tree, Logs, Mines, FishCaught, CreatureTamed, PetsPetted, CropsHarvested, PlantsHarvested,
    TurnipsHarvested, BerriesHarvested, Jumps, DoorsOpened, DoorsClosed, PortalsUsed, ArrowsShot, TombstonesOpenedOwn,
    BeesHarvested, ItemsUnbuilt, TreasureHours, TreasureDays, TreasureWeeks, ViperBuilt, KrakenBuilt, FoulBurnt, RavenTalk,
}

// One character's file under characters/: its name, id, stats and the data it carries.
public class PlayerProfile
{
    public string m_name = "";
    public long m_playerID;
    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    public List<string> m_knownBiomes = new List<string>();
    public Dictionary<PlayerStatType, float> m_playerStats = new Dictionary<PlayerStatType, float>();
    public Dictionary<string, float> m_itemPickupStats = new Dictionary<string, float>();
    public Dictionary<string, float> m_itemCraftStats = new Dictionary<string, float>();
    public Dictionary<string, float> m_foodEatenStats = new Dictionary<string, float>();
    public Dictionary<string, float> m_buildPieceStats = new Dictionary<string, float>();

    private static readonly JsonSerializerOptions Json = new JsonSerializerOptions { IncludeFields = true };

    private static string PathOf(string name) => Path.Combine("characters", name + ".json");

    internal static PlayerProfile Load(string name, long id)
    {
        var profile = File.Exists(PathOf(name))
            ? JsonSerializer.Deserialize<PlayerProfile>(File.ReadAllText(PathOf(name)), Json)
            : new PlayerProfile();
        profile.m_name = name;
        profile.m_playerID = id;
        return profile;
    }

    internal void SavePlayerToDisk()
    {
        Directory.CreateDirectory("characters");
        // This stub writes the whole profile as JSON and reads it back in Load, while the game
        // keeps a character in its own binary file.
        File.WriteAllText(PathOf(m_name), JsonSerializer.Serialize(this, Json));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void IncrementStat(PlayerStatType stat, float amount = 1f) => Count(m_playerStats, stat, amount);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void IncrementStatItemPickup(string name, float amount) => Count(m_itemPickupStats, name, amount);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void IncrementStatItemCraft(string name, float amount) => Count(m_itemCraftStats, name, amount);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void IncrementStatFoodEaten(string name, float amount) => Count(m_foodEatenStats, name, amount);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void IncrementStatBuildPiecePlaced(string name, float amount) => Count(m_buildPieceStats, name, amount);

    private static void Count<TKey>(Dictionary<TKey, float> stats, TKey name, float amount)
    {
        stats.TryGetValue(name, out float n);
        stats[name] = n + amount;
    }
}

public class EnvMan : MonoBehaviour
{
    public static EnvMan instance;
    private int m_day = 1;

    private void Awake() => instance = this;

    /// <summary>
    /// The day here starts at 1 and moves on only through SkipToMorning; in the game, EnvMan works
    /// the day out from the world's clock.
    /// </summary>
    public int GetDay() => m_day;

    // A night in bed: the next morning.
    internal void SkipToMorning() => m_day++;
}

// No translations are loaded, so a token comes back as it is.
public class Localization
{
    public static Localization instance = new Localization();
    private string m_language = "English";

    public string Localize(string text) => text;
    public string GetSelectedLanguage() => m_language;
    public void SetLanguage(string language) => m_language = language;
}

public class Menu : MonoBehaviour
{
    public static Menu instance;
    public GameObject m_logoutDialog, m_quitDialog, m_menuDialog;

    private void Awake()
    {
        instance = this;
        m_logoutDialog = new GameObject("LogoutDialog");
        m_quitDialog = new GameObject("QuitDialog");
        m_menuDialog = new GameObject("MenuDialog");
        m_menuDialog.SetActive(false);
    }

    // Escape opens and closes the menu.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        if (ZInput.GetKeyDown(KeyCode.Escape)) m_menuDialog.SetActive(!m_menuDialog.activeSelf);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnLogoutYes() => Game.instance.Leave(quit: false);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnQuitYes() => Game.instance.Leave(quit: true);
}

public class Terminal : MonoBehaviour
{
    public delegate void ConsoleEvent(ConsoleEventArgs args);

    private static readonly Dictionary<string, ConsoleCommand> commands = new Dictionary<string, ConsoleCommand>();

    public class ConsoleEventArgs
    {
        public string[] Args;
        public Terminal Context;
        public int Length => Args.Length;
        public string this[int i] => Args[i];
    }

    // A command registers itself under its name.
    public class ConsoleCommand
    {
        private readonly ConsoleEvent m_action;

        public ConsoleCommand(string command, string description, ConsoleEvent action)
        {
            Command = command;
            Description = description;
            m_action = action;
            commands[command] = this;
        }

        public string Command { get; }
        public string Description { get; }

        internal void RunAction(ConsoleEventArgs args) => m_action(args);
    }

    // Builds the command list anew; the game has no commands of its own in this stand-in.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void InitTerminal() => commands.Clear();

    public void AddString(string text) => Console.WriteLine("console: " + text);

    // "name args", with args[0] the name.
    internal void TryRunCommand(string text)
    {
        var args = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (args.Length > 0 && commands.TryGetValue(args[0], out var command))
            command.RunAction(new ConsoleEventArgs { Args = args, Context = this });
        else AddString("Unknown command: " + text);
    }
}

public class Chat : Terminal
{
    public static Chat instance;

    private void Awake()
    {
        instance = this;
        InitTerminal();
    }

    /// <summary>
    /// This stub only writes the line to the console, while the game's Chat sends the text on to
    /// the other players in the world.
    /// </summary>
    public void SendText(Talker.Type type, string text) =>
        Console.WriteLine($"chat ({type}) {(Player.m_localPlayer != null ? Player.m_localPlayer.GetPlayerName() : "")}: {text}");
}

public class Talker
{
    public enum Type { Normal, Shout }
}

// The game's input reads the engine's; there is no gamepad in this stand-in.
public static class ZInput
{
    public static bool GetMouseButtonDown(int button) => Input.GetMouseButtonDown(button);
    public static bool GetButtonDown(string name) => false;
    public static bool GetKeyDown(KeyCode key, bool logWarning = true) => Input.GetKeyDown(key);
}
