/*
 * Drives the scenario. Start runs each registered stage type's init hook, then wraps the
 * serialized root entry in a nested stage with fresh substitution tables and makes it the first
 * thread. Update ticks each thread's root stage and drops the finished ones, and OnGUI forwards
 * the same way. The static tables hold variables shared by all players: string ones keyed "[name]"
 * and object ones "{name}" when brackets are added. The typed getters parse the stored string and
 * fall back to the default.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

// Runs the scenario tree it holds: the root as the first thread, then every thread the stages start.
public class ScenarioPlayer : MonoBehaviour
{
    /// <summary>
    /// Static, so shared by every ScenarioPlayer and kept across scene loads; nothing in this class
    /// clears them.
    /// </summary>
    public static Dictionary<string, string> global_vars = new Dictionary<string, string>();
    public static Dictionary<string, Object> global_obj_vars = new Dictionary<string, Object>();

    public static bool SyncTimeRealtime = false;
    public static AudioSource SyncTimeSound = null;
    /// <summary>
    /// Clock for synchronized stages: the playing position of the sound when one is set, otherwise
    /// real time or scaled game time.
    /// </summary>
    public static float SyncTime
    {
        get
        {
            if (SyncTimeSound != null)
            {
                return SyncTimeSound.time;
            }
            return SyncTimeRealtime ? Time.realtimeSinceStartup : Time.time;
        }
    }

    public ScenarioEntry root = new ScenarioEntry();
    public bool UseBracketComments = true;
    public bool PrintTrace = false;

    [NonSerialized]
    public List<ScenarioThread> threads = new List<ScenarioThread>();

    void Start()
    {
        foreach (ScenarioStages.StageInfo info in ScenarioStages.StageInfos.Values)
        {
            if (info.OnScenarioInit != null)
            {
                info.OnScenarioInit();
            }
        }
        ScenarioStages.Stage stage = ScenarioStages.Stage_Nested.Create(null, root);
        stage.scenario_player = this;
        stage.substitutes = new Dictionary<string, string>();
        stage.obj_substitutes = new Dictionary<string, Object>();
        stage.scenario_thread = new ScenarioThread(gameObject.name, stage);
        threads.Add(stage.scenario_thread);
    }
    void Update()
    {
        // stages may add threads while they run
        for (int i = 0; i < threads.Count; i++)
        {
            threads[i].root_stage.Update();
        }
        // Finished threads are removed after the loop so indices stay valid. Because the loop
        // rereads Count, a thread added by a stage is updated in the same frame.
        threads.RemoveAll(thread => thread.root_stage.is_finished);
    }
    void OnGUI()
    {
        for (int i = 0; i < threads.Count; i++)
        {
            threads[i].root_stage.OnGUI();
        }
    }
    void OnLevelWasLoaded(int level)
    {
        foreach (ScenarioStages.StageInfo info in ScenarioStages.StageInfos.Values)
        {
            if (info.OnLevelWasLoaded != null)
            {
                info.OnLevelWasLoaded();
            }
        }
    }

    public static string GetVar(string name, string dflt = "", bool add_brackets = false)
    {
        if (add_brackets)
        {
            name = "[" + name + "]";
        }
        string value;
        if (!global_vars.TryGetValue(name, out value))
        {
            return dflt;
        }
        return value;
    }
    public static int GetIntVar(string name, int dflt = 0, bool add_brackets = false)
    {
        int value;
        // GetVar is given null as its default, so a missing name fails to parse and yields dflt.
        // "12" gives 12, and "abc" gives dflt.
        if (!int.TryParse(GetVar(name, null, add_brackets), out value))
        {
            return dflt;
        }
        return value;
    }
    public static float GetFloatVar(string name, float dflt = 0, bool add_brackets = false)
    {
        float value;
        if (!float.TryParse(GetVar(name, null, add_brackets), out value))
        {
            return dflt;
        }
        return value;
    }
    public static bool GetBoolVar(string name, bool dflt = false, bool add_brackets = false)
    {
        // Booleans are stored as integers: any nonzero number is true, "0" is false, and text that
        // is not an integer gives dflt.
        int value;
        if (!int.TryParse(GetVar(name, null, add_brackets), out value))
        {
            return dflt;
        }
        return value != 0;
    }
    public static Object GetObjVar(string name, Object dflt = null, bool add_brackets = false)
    {
        // Object variables use braces instead of square brackets, so the two tables' bracketed
        // keys never collide.
        if (add_brackets)
        {
            name = "{" + name + "}";
        }
        Object value;
        if (!global_obj_vars.TryGetValue(name, out value))
        {
            return dflt;
        }
        return value;
    }
    public static void SetVar(string name, string v, bool add_brackets = false)
    {
        if (add_brackets)
        {
            name = "[" + name + "]";
        }
        global_vars[name] = v;
    }
    public static void SetIntVar(string name, int v, bool add_brackets = false)
    {
        SetVar(name, v.ToString(), add_brackets);
    }
    public static void SetFloatVar(string name, float v, bool add_brackets = false)
    {
        SetVar(name, v.ToString(), add_brackets);
    }
    public static void SetBoolVar(string name, bool v, bool add_brackets = false)
    {
        SetVar(name, v ? "1" : "0", add_brackets);
    }
    public static void SetObjVar(string name, Object v, bool add_brackets = false)
    {
        if (add_brackets)
        {
            name = "{" + name + "}";
        }
        global_obj_vars[name] = v;
    }
}
