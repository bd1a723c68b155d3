using System;
using System.Collections.Generic;
using System.IO;
using Player;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Starts the game as player/ does, in a save folder of its own, and keeps what it logs.
    /// </summary>
    public sealed class GameRun : IDisposable
    {
        public readonly Driver Driver = new Driver();
        public readonly string SaveFolder;
        public readonly List<string> Log = new List<string>();

        public GameRun(string saveFolder = null)
        {
            SaveFolder = saveFolder ?? Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            MelriLor.Core.Parameters.SecurityScore = 0; // as a new process starts
            Debug.OnLog += Record;
            Driver.Start(SaveFolder);
        }

        void Record(LogType type, string line) { Log.Add(line); }

        public void Type(params string[] lines)
        {
            foreach (var line in lines) Driver.Execute(line);
        }

        /// <summary>Quits, then starts again on the same save folder.</summary>
        public GameRun Restart()
        {
            Dispose();
            return new GameRun(SaveFolder);
        }

        /// <summary>The text shown by the Text at path under root.</summary>
        public static string Text(GameObject root, string path) { return root.transform.Find(path).GetComponent<UnityEngine.UI.Text>().text; }

        /// <summary>Opens the PvP hub, picks the first raider offered and starts the raid, whose match-up the 4 s waited take.</summary>
        public void RaidFromTheHub()
        {
            Type("SceneTransitionManager ShowPopup PvPHub", "wait 0.5", "PvPHubPopup StartRaidClicked", "RaiderPickerItem(Clone)#1 Select", "AttackerPicker AssignPressed",
                "PvPHubPopup RaiderPickerReadyClicked", "wait 4");
        }

        /// <summary>
        /// Runs player/ as a process of its own on the save folder, as a player starts the game, types
        /// the lines and returns what it logs.
        /// </summary>
        public static string Play(string saveFolder, params string[] lines)
        {
            var start = new System.Diagnostics.ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Player.dll"));
            start.ArgumentList.Add(saveFolder);
            using (var player = System.Diagnostics.Process.Start(start))
            {
                player.StandardInput.WriteLine(string.Join("\n", lines));
                player.StandardInput.Close();
                return player.StandardOutput.ReadToEnd();
            }
        }

        public void Dispose()
        {
            Driver.Quit();
            Debug.OnLog -= Record;
        }
    }
}
