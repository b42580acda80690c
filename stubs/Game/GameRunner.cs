// The game stand-in's console program: it loads the plugins as the mod loader does, creates the
// game, then runs one typed command a line, frame by frame, printing each change of what is drawn.
using System;
using System.Globalization;
using System.Linq;
using BepInEx.Bootstrap;
using UnityEngine;

public class GameRunner
{
    /// <summary>
    /// Each frame stands for a fixed tenth of a second, so "wait 3.5" runs 35 frames and walking at
    /// 5 m/s moves half a metre a frame. In a running Unity game, the time between frames varies.
    /// </summary>
    public const float FrameSeconds = 0.1f;
    private string _drawn = "", _fade = "";
    private float _opacity;

    public static void Main(string[] args)
    {
        foreach (string path in args) Chainloader.LoadPlugins(path);
        var game = new GameRunner();
        string line;
        while (!game.Quit && (line = Console.ReadLine()) != null)
        {
            Console.WriteLine("> " + line);
            try { game.Run(line); }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
            {
                Console.WriteLine("bad command: " + e.Message);
            }
        }
        FrameDriver.Quit();
    }

    // The game is created after the plugins load, so the chat's InitTerminal runs patched.
    public GameRunner()
    {
        Localization.instance = new Localization();
        var main = new GameObject("_GameMain");
        main.AddComponent<Game>();
        main.AddComponent<EnvMan>();
        main.AddComponent<Menu>();
        main.AddComponent<Chat>();
    }

    public bool Quit => Game.instance.m_quit;

    public void Run(string line)
    {
        string[] a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0) return;
        if (line.StartsWith("/")) { Chat.instance.TryRunCommand(line.Substring(1)); Frame(); return; }
        var player = Player.m_localPlayer;
        var profile = Game.instance.GetPlayerProfile();
        if (player == null && a[0] != "spawn" && a[0] != "wait" && a[0] != "key")
        {
            Console.WriteLine("nobody is in the world: spawn NAME ID first");
            return;
        }
        float Number(int i, float otherwise) => a.Length > i ? float.Parse(a[i], CultureInfo.InvariantCulture) : otherwise;
        switch (a[0])
        {
            case "spawn": Game.instance.SpawnPlayer(a[1], long.Parse(a[2])); break;
            case "stat": profile.IncrementStat(Enum.Parse<PlayerStatType>(a[1]), Number(2, 1f)); break;
            case "pickup": profile.IncrementStatItemPickup(a[1], Number(2, 1f)); break;
            case "craft": profile.IncrementStatItemCraft(a[1], Number(2, 1f)); break;
            case "eat": profile.IncrementStatFoodEaten(a[1], Number(2, 1f)); break;
            case "build": profile.IncrementStatBuildPiecePlaced(a[1], Number(2, 1f)); break;
            case "kill": Game.instance.RPC_RegisterKill(0, a[1], a.Length > 2 ? int.Parse(a[2]) : 0); break;
            case "hit": player.ApplyDamage(Hit(Number(1, 0f), a[2], Number(3, 100f))); break;
            case "skill": player.OnSkillLevelup(Enum.Parse<Skills.SkillType>(a[1]), Number(2, 0f)); break;
            case "biome": player.AddKnownBiome(new BiomeSector(a[1])); break;
            case "walk": case "sail": case "swim": case "ride": Move(player, a[0], Number(1, 0f)); return;
            case "teleport": Step(player, Number(1, 0f)); break;
            case "sleep":
                player.SetSleeping(true);
                Frame();
                EnvMan.instance.SkipToMorning();
                player.SetSleeping(false);
                break;
            case "key": Frame(a[1].Split('+').Select(k => Enum.Parse<KeyCode>(k)).ToArray()); return;
            case "wait":
                for (float t = Number(1, 0f); t > 0.001f; t -= FrameSeconds) Frame();
                return;
            case "save": Game.instance.SavePlayerProfile(); break;
            case "logout": Menu.instance.OnLogoutYes(); break;
            case "quit": Menu.instance.OnQuitYes(); break;
            default: Console.WriteLine("unknown command: " + a[0]); return;
        }
        Frame();
    }

    // A HitType name, "@NAME" for another player, or a creature NAME with MAXHP health.
    private static HitData Hit(float damage, string cause, float maxHealth)
    {
        var hit = new HitData { m_damage = damage, m_hitType = HitData.HitType.EnemyHit };
        if (!cause.StartsWith("@") && Enum.TryParse(cause, out HitData.HitType type) && !int.TryParse(cause, out _))
        {
            hit.m_hitType = type;
            return hit;
        }
        var attacker = cause.StartsWith("@") ? new GameObject(cause).AddComponent<Player>() : new GameObject(cause).AddComponent<Character>();
        attacker.m_name = cause.TrimStart('@');
        attacker.m_health = attacker.m_maxHealth = maxHealth;
        hit.m_attacker = attacker;
        return hit;
    }

    // The player moves that way at a few metres a second, then stands a moment so the last
    // stretch is measured too.
    private void Move(Player player, string way, float metres)
    {
        float speed = way == "sail" ? 10f : way == "ride" ? 8f : way == "swim" ? 2f : 5f;
        player.m_aboard = way == "sail" ? new GameObject("Ship").AddComponent<Ship>() : null;
        player.m_riding = way == "ride";
        player.m_swimming = way == "swim";
        player.m_onGround = way != "swim";
        for (float left = metres; left > 0f; left -= speed * FrameSeconds)
        {
            Step(player, Math.Min(left, speed * FrameSeconds));
            Frame();
        }
        for (int i = 0; i < 6; i++) Frame();
        if (player.m_aboard != null) UnityEngine.Object.Destroy(player.m_aboard.gameObject);
        player.m_aboard = null;
        player.m_riding = player.m_swimming = false;
        player.m_onGround = true;
    }

    private static void Step(Player player, float metres)
    {
        var p = player.transform.position;
        player.transform.position = new Vector3(p.x + metres, p.y, p.z);
    }

    // One frame; then what the panel draws is printed if its text changed, and a line when it
    // starts or stops fading.
    public void Frame(params KeyCode[] keys)
    {
        FrameDriver.Frame(FrameSeconds, keys);
        string drawn = string.Join("\n", FrameDriver.Drawn.Select(d => d.Text));
        float opacity = FrameDriver.Drawn.Count > 0 ? FrameDriver.Drawn[0].Opacity : 0f;
        string fade = opacity >= 1f ? "shown" : drawn != _drawn || opacity > _opacity ? "fading in" : opacity < _opacity ? "fading out" : _fade;
        string at = " (opacity " + opacity.ToString("0.00", CultureInfo.InvariantCulture) + ")";
        if (drawn != _drawn)
            Console.WriteLine(drawn.Length == 0 ? "panel: (nothing)" : "panel: " + fade + at + "\n  " + drawn.Replace("\n", "\n  "));
        else if (drawn.Length > 0 && fade != _fade) Console.WriteLine("panel: " + fade + at);
        _drawn = drawn;
        _opacity = opacity;
        _fade = fade;
    }
}
