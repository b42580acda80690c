using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OdinsSaga.Tests
{
    // Starts the game stand-in as its console program does: the loader loads the plugin, the game
    // is created, and typed commands run frame by frame, in a folder of the test's own.
    public abstract class GameTest : IDisposable
    {
        private static long s_lastId = 1000;
        private readonly string _home = Directory.GetCurrentDirectory();
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "odinssaga-" + Guid.NewGuid());
        private readonly TextWriter _console = Console.Out;
        private readonly StringWriter _out = new StringWriter();
        protected BaseUnityPlugin Loaded;
        protected GameRunner Game;

        protected GameTest()
        {
            Directory.CreateDirectory(_folder);
            Directory.SetCurrentDirectory(_folder);
            Console.SetOut(_out);
            Start();
        }

        protected void Start()
        {
            Loaded = Chainloader.LoadPlugins(typeof(Plugin).Assembly.Location).Single();
            Game = new GameRunner();
        }

        // A character new to this run of the tests.
        protected long Spawn(string name)
        {
            long id = ++s_lastId;
            Run($"spawn {name} {id}");
            return id;
        }

        protected void Run(params string[] lines)
        {
            foreach (string line in lines) Game.Run(line);
        }

        // A day of felling trees, closed by a night in bed, with the saga shown.
        protected void Day(int trees = 12) => Run($"stat Tree {trees}", "sleep", "wait 3.5");

        protected string Output => _out.ToString();
        protected string Drawn => string.Join("\n", FrameDriver.Drawn.Select(d => d.Text));
        protected float Opacity => FrameDriver.Drawn.Count > 0 ? FrameDriver.Drawn[0].Opacity : 0f;

        public void Dispose()
        {
            FrameDriver.Quit();
            Console.SetOut(_console);
            Directory.SetCurrentDirectory(_home);
            Directory.Delete(_folder, true);
        }
    }
}
