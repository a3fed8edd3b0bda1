// Stand-in for the Unity engine: THE HOST'S PART. The tests and the example host play the engine
// with this class (frames, screen, input, network, folders, URL redirects); the project never calls it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class EngineHost
    {
        private static List<Action> later = new List<Action>();
        internal static readonly List<KeyValuePair<string, string>> redirects = new List<KeyValuePair<string, string>>();
        internal static string prefsFolder;

        /// <summary>Every line the engine's Debug wrote since the last Reset, with its level in front.</summary>
        public static readonly List<string> Log = new List<string>();

        /// <summary>When true, log lines are also written to the console.</summary>
        public static bool EchoLog = true;

        /// <summary>Folders searched, in order, by Resources.Load.</summary>
        public static readonly List<string> ResourcesFolders = new List<string>();

        /// <summary>Application.persistentDataPath; one temporary folder for this process unless set.</summary>
        public static string PersistentDataPath = TempPath("persistent");

        /// <summary>The folder PlayerPrefs keeps its file in; setting it drops the values read so far.</summary>
        public static string PrefsFolder
        {
            get { return prefsFolder; }
            set { prefsFolder = value; PlayerPrefs.Unload(); }
        }

        /// <summary>False makes Application.internetReachability NotReachable.</summary>
        public static bool Reachable = true;

        public static int ScreenWidth = 1080;
        public static int ScreenHeight = 1920;

        static EngineHost()
        {
            prefsFolder = TempPath("prefs");
        }

        private static string TempPath(string purpose)
        {
            return Path.Combine(Path.GetTempPath(), "unity-standin-" + purpose + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        }

        public static string NewTempFolder(string purpose)
        {
            string path = TempPath(purpose);
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// A fresh start of the player: every object, coroutine and pending call is dropped, time and
        /// input start again, prefs are read again from their file, redirects and the log are cleared.
        /// Folders stay as set.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject go in World.objects.ToList()) go.DestroyNow();
            World.objects.Clear();
            World.coroutines.Clear();
            World.destroyAt.Clear();
            later.Clear();
            redirects.Clear();
            Log.Clear();
            Reachable = true;
            ScreenWidth = 1080;
            ScreenHeight = 1920;
            Time.Restart();
            Input.Clear();
            PlayerPrefs.Unload();
            WWW.cache.Clear();
            Resources.Clear();
            EventSystems.EventSystem.current = null;
        }

        /// <summary>Loads an empty scene: objects not kept by DontDestroyOnLoad are destroyed.</summary>
        public static void LoadScene()
        {
            foreach (GameObject go in World.objects.ToList())
                if (!go.destroyed && go.inScene && go.transform.parent == null && !go.keepOnLoad) go.DestroyNow();
        }

        /// <summary>URLs that start with prefix are read from target instead (a folder or another URL).</summary>
        public static void Redirect(string prefix, string target)
        {
            redirects.Add(new KeyValuePair<string, string>(prefix, target));
        }

        /// <summary>For plug-in stand-ins: runs the action at the start of the next frame.</summary>
        public static void Later(Action action)
        {
            later.Add(action);
        }

        public static void SetPointer(Vector2 screenPosition, bool pressed) { Input.pendingPointer = screenPosition; Input.pendingPressed = pressed; }

        public static void SetKey(KeyCode key, bool held) { if (held) Input.pendingKeys.Add(key); else Input.pendingKeys.Remove(key); }

        public static void SetAxis(string axis, float value) { Input.pendingAxes[axis] = value; }

        public static void SetButton(string button, bool held) { if (held) Input.pendingButtons.Add(button); else Input.pendingButtons.Remove(button); }

        /// <summary>One frame: time, input, pending calls, Start and Update, coroutines, timed destroys.</summary>
        public static void Step(float deltaTime = 1f / 60f)
        {
            Time.Advance(deltaTime);
            Input.BeginFrame();
            List<CoroutineRun> waiting = World.coroutines.ToList();

            List<Action> calls = later;
            later = new List<Action>();
            foreach (Action a in calls) a();

            List<MonoBehaviour> scripts = World.Live().Where(o => o.activeInHierarchy)
                .SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour mb in scripts)
            {
                if (mb.destroyed || !mb.isActiveAndEnabled || mb.started) continue;
                mb.started = true;
                mb.CallMessage("Start");
            }
            foreach (MonoBehaviour mb in scripts)
                if (!mb.destroyed && mb.started && mb.isActiveAndEnabled) mb.CallMessage("Update");

            foreach (CoroutineRun run in waiting)
            {
                if (!World.coroutines.Contains(run)) continue;
                if (Object.IsDead(run.owner)) { World.coroutines.Remove(run); continue; }
                if (run.owner.gameObject.activeInHierarchy && run.Ready()) run.Advance();
            }

            foreach (KeyValuePair<float, Object> due in World.destroyAt.Where(d => d.Key <= Time.time).ToList())
            {
                World.destroyAt.Remove(due);
                if (!Object.IsDead(due.Value)) due.Value.DestroyNow();
            }
        }

        public static void RunFrames(int frames, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < frames; i++) Step(deltaTime);
        }

        /// <summary>Runs frames until done() holds or realSeconds of real time pass; says whether it held.</summary>
        public static bool RunUntil(Func<bool> done, float deltaTime = 1f / 60f, double realSeconds = 10)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!done())
            {
                if (clock.Elapsed.TotalSeconds > realSeconds) return false;
                Step(deltaTime);
                System.Threading.Thread.Sleep(1);
            }
            return true;
        }
    }
}
