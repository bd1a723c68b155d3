/*
 * Drives the game without a human. Start points the save folder at a path, creates the App object
 * and runs frames of FrameSeconds until one of three things happens: App reports its load
 * complete, 60 seconds of frames pass, or a quit is requested. After that, Execute handles each
 * typed line. It waits, presses a key, quits, or sends a method call to a named scene object and
 * then runs one frame. Quit before Start does nothing, because only Start sets Running.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// Plays Unity's part: starts App, runs frames, and carries out typed actions.
    /// </summary>
    public class Driver
    {
        /// <summary>
        /// One frame is a thirtieth of a second, and every RunFrame call here passes this step, so
        /// "wait 1" runs about 30 frames.
        /// </summary>
        public const float FrameSeconds = 1f / 30f;
        private const float LoadTimeoutSeconds = 60f;

        public bool Running { get; private set; }

        /// <summary>
        /// Points the save folder at dataPath, creates App and runs frames until it has loaded.
        /// </summary>
        public void Start(string dataPath)
        {
            PlayerLoop.Reset();
            // This is set before the prefs reload and before App exists, so both already see the
            // folder. KeyValueStorage.FilePath is built from this path too.
            Application.persistentDataPath = Path.GetFullPath(dataPath);
            PlayerPrefs.Reload();
            new GameObject("App").AddComponent<App>();
            Running = true;
            float waited = 0f;
            // The loop stops at whichever limit comes first; at 1/30 s per frame the 60 s limit is
            // about 1800 frames. A timeout returns just like a finished load, so only
            // App.CurrentLoadStep tells them apart.
            while (App.CurrentLoadStep < App.LoadStep.Complete && waited < LoadTimeoutSeconds && !PlayerLoop.QuitRequested)
            {
                PlayerLoop.RunFrame(FrameSeconds);
                waited += FrameSeconds;
            }
        }

        public void RunFor(float seconds)
        {
            // Time is counted in whole frames of FrameSeconds, so zero or negative seconds run no
            // frame at all.
            for (float t = 0f; t < seconds && !PlayerLoop.QuitRequested; t += FrameSeconds)
            {
                PlayerLoop.RunFrame(FrameSeconds);
            }
        }

        /// <summary>
        /// Carries out one typed line: "wait N", "key KeyCode", "quit", or "Object Method [argument]".
        /// </summary>
        public void Execute(string line)
        {
            // Splitting into at most three words keeps the argument whole: "Shop Buy gold pack"
            // gives Shop, Buy and "gold pack".
            string[] words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }
            // Command words match case-sensitively, so "Quit" is not a command and is treated as
            // an object line.
            switch (words[0])
            {
                case "quit":
                    Quit();
                    return;
                case "wait":
                    float seconds;
                    if (words.Length < 2 || !float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
                    {
                        Debug.LogError("wait takes a number of seconds");
                        return;
                    }
                    RunFor(seconds);
                    return;
                case "key":
                    KeyCode key;
                    // Key names ignore case, so "space" and "Space" both parse; a failed parse
                    // logs an error and runs no frame.
                    if (words.Length < 2 || !Enum.TryParse(words[1], true, out key))
                    {
                        Debug.LogError("Unknown key " + (words.Length < 2 ? "" : words[1]));
                        return;
                    }
                    Input.PressKey(key);
                    PlayerLoop.RunFrame(FrameSeconds);
                    return;
            }
            if (words.Length < 2)
            {
                Debug.LogError("Type <Object> <Method> [argument], wait <seconds>, key <KeyCode> or quit");
                return;
            }
            var target = FindTarget(words[0]);
            if (target == null)
            {
                Debug.LogError("No object named " + words[0]);
                return;
            }
            try
            {
                // The argument is null when none was typed, and a method the object lacks is
                // reported rather than ignored.
                if (!target.SendMessage(words[1], words.Length > 2 ? words[2] : null, SendMessageOptions.DontRequireReceiver))
                {
                    Debug.LogError(words[0] + " has no method " + words[1]);
                }
            }
            catch (Exception e)
            {
                // When one exception wraps another, the wrapped one's message is reported.
                Debug.LogError(words[0] + "." + words[1] + " failed: " + (e.InnerException ?? e).Message);
            }
            // This frame runs after success and after either error here, but not when the object
            // was missing or the line was too short.
            PlayerLoop.RunFrame(FrameSeconds);
        }

        /// <summary>
        /// The active object of that name; "Name#n" is the n-th of its copies, counted from 1 in the
        /// order they were made.
        /// </summary>
        static GameObject FindTarget(string name)
        {
            // Only the last '#' counts, so "A#B#2" looks for the second object named "A#B". A
            // suffix that isn't a number falls back to an exact lookup of the whole string.
            int hash = name.LastIndexOf('#');
            int n;
            if (hash < 0 || !int.TryParse(name.Substring(hash + 1), out n))
            {
                return GameObject.Find(name);
            }
            string copyName = name.Substring(0, hash);
            // Every GameObject has a Transform, so this covers all active objects. An n of 0 or
            // less skips none and returns the first copy, and an n past the count returns null.
            return UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(g => g.name == copyName).Skip(n - 1).FirstOrDefault();
        }

        public void Quit()
        {
            // Keeps OnApplicationQuit from being broadcast twice.
            if (!Running)
            {
                return;
            }
            PlayerLoop.Broadcast("OnApplicationQuit");
            Running = false;
        }
    }
}
