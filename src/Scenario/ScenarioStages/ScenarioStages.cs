/*
 * Implements the command stages of a text-driven scenario interpreter, plus the lookup table that
 * maps each command word to its stage class. GatherStages runs lazily the first time StageInfos or
 * IsStageFoldout is used. It reflects over the public nested Stage subclasses and records each
 * one's Stage attributes and its static Create, OnScenarioInit and OnLevelWasLoaded methods.
 * Stage_Nested runs a block: for each subentry it substitutes variables into the text, strips
 * comments, and either runs a := assignment, creates the stage registered for the first word, or
 * expands a recorded macro. It then calls Update on each child until the child reports
 * is_finished. Parent and child stages share the same variable dictionaries through Setup,
 * alongside global dictionaries on ScenarioPlayer, while Stage_Draw keeps static state for a
 * sequence of drawing steps and moves the main camera between them.
 */
using System.Collections.Generic;
using System.Reflection;
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using Beldero.Utils;
using Object = UnityEngine.Object;

public static class ScenarioStages
{
    /// <summary>
    /// Command names whose StageAttribute has Foldout set. The field stays null until GatherStages
    /// fills it, together with stage_infos.
    /// </summary>
    static List<string> foldout_stages;
    /// <summary>
    /// Matches either the bare command or the command followed by a space and arguments. For
    /// example, with "if" registered as foldout, "if [a] == 1" matches and "iffy" does not.
    /// </summary>
    public static bool IsStageFoldout(string val_data)
    {
        // Both tables are built together, so checking this one field is enough to trigger the lazy
        // scan.
        if (foldout_stages == null)
        {
            GatherStages();
        }
        foreach (string stage in foldout_stages)
        {
            if (val_data == stage || val_data.StartsWith(stage + " "))
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Maps each command word to its StageInfo. The default string comparer is case-sensitive,
    /// which is why Stage_End registers both "End" and "end" as separate keys.
    /// </summary>
    static Dictionary<string, StageInfo> stage_infos = null;
    /// <summary>
    /// This is the entry point Stage_Nested.ParseStage uses to resolve a command word. The first
    /// access pays the reflection cost of GatherStages.
    /// </summary>
    public static Dictionary<string, StageInfo> StageInfos
    {
        get
        {
            if (stage_infos == null)
            {
                GatherStages();
            }
            return stage_infos;
        }
    }
    /// <summary>
    /// Binds a public static method called name on t to the delegate type dlgT. It returns null
    /// when no such method exists, and also when the signature does not fit, because CreateDelegate
    /// is called with throwOnBindFailure false.
    /// </summary>
    static dlgT _GetStaticDelegate<dlgT>(Type t, string name)
        where dlgT : class
    {
        BindingFlags flags = BindingFlags.Static | BindingFlags.Public;
        MethodInfo method = t.GetMethod(name, flags);
        if (method == null)
        {
            return null;
        }
        return Delegate.CreateDelegate(typeof(dlgT), method, false) as dlgT;
    }
    /// <summary>
    /// The null check on stage_infos makes the scan run once. Later calls return immediately even
    /// if new nested types would qualify.
    /// </summary>
    static void GatherStages()
    {
        if (stage_infos != null)
        {
            return;
        }
        stage_infos = new Dictionary<string, StageInfo>();
        foldout_stages = new List<string>();
        Type p_type = typeof(ScenarioStages);
        // GetNestedTypes without binding flags returns only public nested types, so a stage class
        // must be public and nested in ScenarioStages to be registered.
        Type[] types = p_type.GetNestedTypes();
        foreach (Type type in types)
        {
            // IsSubclassOf is false for Stage itself, so the base class never gets a command name.
            if (!type.IsSubclassOf(typeof(Stage)))
            {
                continue;
            }
            // A class without a public static Create(Stage, ScenarioEntry) returning Stage is
            // skipped entirely, even when it carries Stage attributes.
            StageInfo.StageCreator create_stage = _GetStaticDelegate<StageInfo.StageCreator>(type, "Create");
            if (create_stage == null)
            {
                continue;
            }            
            // These hooks are optional. They stay null when the stage class declares no matching
            // public static method.
            System.Action scenario_init = _GetStaticDelegate<System.Action>(type, "OnScenarioInit");
            System.Action level_was_loaded = _GetStaticDelegate<System.Action>(type, "OnLevelWasLoaded");
            // Each StageAttribute on the class yields its own StageInfo, all sharing the same
            // delegates. That is how one class serves several words, such as Stage_ShowHide for
            // "show" and "hide".
            object[] attribs = type.GetCustomAttributes(true);
            foreach (object attrib in attribs)
            {
                StageAttribute sa = attrib as StageAttribute;
                if (sa == null)
                {
                    continue;
                }
                StageInfo info = new StageInfo();
                info.Creator = create_stage;
                info.OnScenarioInit = scenario_init;
                info.OnLevelWasLoaded = level_was_loaded;
                info.CmdName = sa.CmdName;
                info.Foldout = sa.Foldout;
                // Dictionary.Add throws ArgumentException when two attributes anywhere use the
                // same command word, so command words must be unique across all stage classes.
                stage_infos.Add(info.CmdName, info);
                if (info.Foldout)
                {
                    foldout_stages.Add(info.CmdName);
                }
            }
        }
    }

    /// <summary>
    /// Finishes as soon as Init runs and raises the "Scenario_End" event through Messenger on its
    /// first Update.
    /// </summary>
    [ScenarioStages.Stage("End")]
    [ScenarioStages.Stage("end")]
    public class Stage_End : Stage
    {
        /// <summary>
        /// Guards the broadcast so it fires at most once per instance, however many more times
        /// Update is called.
        /// </summary>
        bool _isBroadcast;
        public static readonly string EventName = "Scenario_End";
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_End().Setup(stage, source);
        }
        public override void Init(string cmd_name, string[] args)
        {
            _isBroadcast = false;
            // Stage_Nested calls Update on a new child before checking is_finished, so the
            // broadcast in Update still runs once, in the same tick as Init.
            is_finished = true;
        }
        public override void Update()
        {
            if (is_finished && !_isBroadcast)
            {
                _isBroadcast = true;
                // Broadcasting happens only when Messenger.eventTable already holds an entry for
                // the event name.
                if (Messenger.eventTable.ContainsKey(EventName))
                {
                    Messenger.Broadcast(EventName);
                }
            }
        }
    }

    /// <summary>
    /// Registration record that GatherStages builds for each command word. Stage_Nested.ParseStage
    /// reads it to create and initialise stages.
    /// </summary>
    public class StageInfo
    {
        /// <summary>
        /// Signature every registered Create method must match. The first argument becomes the new
        /// stage's parent, and the second is the scenario entry it runs.
        /// </summary>
        public delegate Stage StageCreator(Stage stage, ScenarioEntry source);
        public StageCreator Creator;
        /// <summary>
        /// These hook fields are null when the stage class declares no OnScenarioInit or
        /// OnLevelWasLoaded method.
        /// </summary>
        public System.Action OnScenarioInit;
        public System.Action OnLevelWasLoaded;
        public string CmdName = string.Empty;
        /// <summary>
        /// Copied from StageAttribute.Foldout. When true, the word is also listed in foldout_stages
        /// for IsStageFoldout.
        /// </summary>
        public bool Foldout;
    }

    /// <summary>
    /// AllowMultiple lets one stage class answer to several command words. Inherit defaults to
    /// true, and GetCustomAttributes(true) reads inherited attributes too.
    /// </summary>
    [System.AttributeUsageAttribute(System.AttributeTargets.Class, AllowMultiple = true)]
    public class StageAttribute : System.Attribute
    {
        /// <summary>
        /// Foldout defaults to false, so only stages declared like "nested", "if", "macro" or
        /// "parent" are listed as foldout.
        /// </summary>
        public StageAttribute(string name, bool foldout = false)
        {
            CmdName = name;
            Foldout = foldout;
        }
        public string CmdName
        {
            get;
            private set;
        }
        public bool Foldout
        {
            get;
            private set;
        }
    }
    /// <summary>
    /// Base class of every stage. Its Init, Update and OnGUI do nothing, so a bare new Stage()
    /// serves as the no-op placeholder ParseStage returns for skipped, blank, assignment or unknown
    /// entries.
    /// </summary>
    public class Stage
    {
        /// <summary>
        /// Defaults to true, so a bare Stage counts as finished at once. Setup later overwrites the
        /// flag based on whether a source entry is given.
        /// </summary>
        public bool is_finished = true;

        /// <summary>
        /// Filled from the parent in Setup. Stage_Nested overwrites scenario_thread when it starts
        /// a new thread.
        /// </summary>
        public ScenarioPlayer scenario_player;
        public ScenarioThread scenario_thread;

        public Stage parent_stage;
        public ScenarioEntry source;        
        /// <summary>
        /// String variables, keyed with square brackets such as "[n]". obj_substitutes holds
        /// objects keyed with braces such as "{door}". Setup shares both dictionaries by reference
        /// with the parent.
        /// </summary>
        public Dictionary<string, string> substitutes;
        public Dictionary<string, Object> obj_substitutes;

        /// <summary>
        /// With add_brackets, "n" is looked up as "[n]". The dflt value comes back when there is no
        /// dictionary or no such key.
        /// </summary>
        public string GetVar(string name, string dflt = "", bool add_brackets = false)
        {
            if (substitutes == null)
            {
                return dflt;
            }
            if (add_brackets)
            {
                name = "[" + name + "]";
            }
            string value;
            if (!substitutes.TryGetValue(name, out value))
            {
                return dflt;
            }
            return value;
        }
        /// <summary>
        /// Falls back to dflt when the stored text is not an integer. For example, "3.5" gives
        /// dflt. int.TryParse is used directly, so a "2:5" range is not drawn here.
        /// </summary>
        public int GetIntVar(string name, int dflt = 0, bool add_brackets = false)
        {
            if (substitutes == null)
            {
                return dflt;
            }
            if (add_brackets)
            {
                name = "[" + name + "]";
            }
            string str_value;
            if (!substitutes.TryGetValue(name, out str_value))
            {
                return dflt;
            }
            int value;
            if (!int.TryParse(str_value, out value))
            {
                return dflt;
            }
            return value;
        }
        /// <summary>
        /// Parses with float.TryParse under the current culture and returns dflt when the stored
        /// text does not parse.
        /// </summary>
        public float GetFloatVar(string name, float dflt = 0, bool add_brackets = false)
        {
            if (substitutes == null)
            {
                return dflt;
            }
            if (add_brackets)
            {
                name = "[" + name + "]";
            }
            string str_value;
            if (!substitutes.TryGetValue(name, out str_value))
            {
                return dflt;
            }
            float value;
            if (!float.TryParse(str_value, out value))
            {
                return dflt;
            }
            return value;
        }
        /// <summary>
        /// Reads the value as an integer, so "1" or "7" gives true and "0" gives false. Text such
        /// as "true" gives dflt. This matches the "1"/"0" that SetBoolVar writes.
        /// </summary>
        public bool GetBoolVar(string name, bool dflt = false, bool add_brackets = false)
        {
            if (substitutes == null)
            {
                return dflt;
            }
            if (add_brackets)
            {
                name = "[" + name + "]";
            }
            string str_value;
            if (!substitutes.TryGetValue(name, out str_value))
            {
                return dflt;
            }
            int value;
            if (!int.TryParse(str_value, out value))
            {
                return dflt;
            }
            return (value == 0)?false:true;
        }
        /// <summary>
        /// Uses braces instead of square brackets for the key, because object variables are named
        /// like "{door}".
        /// </summary>
        public Object GetObjVar(string name, Object dflt = null, bool add_brackets = false)
        {
            if (obj_substitutes == null)
            {
                return dflt;
            }
            if (add_brackets)
            {
                name = "{" + name + "}";
            }
            Object value;
            if (!obj_substitutes.TryGetValue(name, out value))
            {
                return dflt;
            }
            return value;
        }
        /// <summary>
        /// Brackets are added before the store. When this stage had no dictionary, a new private
        /// one is created, and it is not shared with the parent.
        /// </summary>
        public void SetVar(string name, string v, bool add_brackets = false)
        {
            if (add_brackets)
            {
                name = "[" + name + "]";
            }
            if (substitutes == null)
            {
                substitutes = new Dictionary<string, string>();
            }
            substitutes[name] = v;
        }
        /// <summary>
        /// Stored as text in the same dictionary as string variables, so GetVar and PremodifyData
        /// see the decimal form.
        /// </summary>
        public void SetIntVar(string name, int v, bool add_brackets = false)
        {
            if (add_brackets)
            {
                name = "[" + name + "]";
            }
            if (substitutes == null)
            {
                substitutes = new Dictionary<string, string>();
            }
            substitutes[name] = v.ToString();
        }
        /// <summary>
        /// float.ToString uses the current culture. GetFloatVar parses with the same culture, so
        /// the two stay consistent within one run.
        /// </summary>
        public void SetFloatVar(string name, float v, bool add_brackets = false)
        {
            if (add_brackets)
            {
                name = "[" + name + "]";
            }
            if (substitutes == null)
            {
                substitutes = new Dictionary<string, string>();
            }
            substitutes[name] = v.ToString();
        }
        /// <summary>
        /// Written as "1" or "0" so both GetBoolVar and GetIntVar can read it back.
        /// </summary>
        public void SetBoolVar(string name, bool v, bool add_brackets = false)
        {
            if (add_brackets)
            {
                name = "[" + name + "]";
            }
            if (substitutes == null)
            {
                substitutes = new Dictionary<string, string>();
            }
            substitutes[name] = v ? "1" : "0";
        }
        /// <summary>
        /// Object variables live in their own dictionary, keyed with braces when add_brackets is
        /// set.
        /// </summary>
        public void SetObjVar(string name, Object v, bool add_brackets = false)
        {
            if (add_brackets)
            {
                name = "{" + name + "}";
            }
            if (obj_substitutes == null)
            {
                obj_substitutes = new Dictionary<string,Object>();
            }
            obj_substitutes[name] = v;
        }
        /// <summary>
        /// Links the stage to its parent and takes over the parent's variable dictionaries, player
        /// and thread by reference. Variables a child writes into a non-null inherited dictionary
        /// are therefore visible to the whole block. It returns this so each Create can be a
        /// one-liner.
        /// </summary>
        public Stage Setup(Stage stage, ScenarioEntry source)
        {
            parent_stage = stage;
            if (stage != null)
            {
                substitutes = stage.substitutes;
                obj_substitutes = stage.obj_substitutes;
                scenario_player = stage.scenario_player;
                scenario_thread = stage.scenario_thread;
            }
            this.source = source;

            // A stage without a source entry counts as finished. One with an entry starts
            // unfinished until its Init decides otherwise.
            is_finished = source == null;
            return this;
        }
        /// <summary>
        /// Called by ParseStage right after Create. It receives the command word and the remaining
        /// arguments, with any trailing exit marker already removed.
        /// </summary>
        public virtual void Init(string cmd_name, string[] args)
        {
        }
        /// <summary>
        /// Called once per tick by the owning Stage_Nested while this stage is current. Setting
        /// is_finished lets the block move to the next entry.
        /// </summary>
        public virtual void Update()
        {
        }
        public virtual void OnGUI()
        {

        }
        /// <summary>
        /// Resolves the object an entry refers to. A variable is picked when its key text appears
        /// anywhere in val_data: local object variables are checked first, then global ones, and
        /// otherwise the entry's own obj_data is used. For example, "show {door}" picks whatever
        /// "{door}" holds. When several keys occur, dictionary enumeration order decides which
        /// wins.
        /// </summary>
        public Object SubstituteObj(ScenarioEntry entry)
        {
            foreach (KeyValuePair<string, Object> var_value in obj_substitutes)
            {
                if (entry.val_data.Contains(var_value.Key))
                {
                    return var_value.Value;
                }
            }
            foreach (KeyValuePair<string, Object> var_value in ScenarioPlayer.global_obj_vars)
            {
                if (entry.val_data.Contains(var_value.Key))
                {
                    return var_value.Value;
                }
            }

            return entry.obj_data;
        }
        /// <summary>
        /// The object of this stage's own entry, after variable substitution. The as-cast yields
        /// null when it is not a T.
        /// </summary>
        public T MainObject<T>()
            where T : class
        {
            return SubstituteObj(source) as T;
        }
        /// <summary>
        /// Iterator, so nothing runs until enumerated. It yields the objects of this stage's entry
        /// and then of each direct subentry, each expanded through IterateGroup. With no source it
        /// yields nothing.
        /// </summary>
        public IEnumerable<T> GatherObjects<T>(bool include_this = true, bool include_nested = true, bool use_group = true)
            where T : class
        {
            if (source == null)
            {
            }
            else
            {
                if (include_this)
                {
                    foreach (T obj in IterateGroup<T>(SubstituteObj(source), use_group))
                    {
                        yield return obj;
                    }
                }
                if (include_nested)
                {
                    List<ScenarioEntry> subentries = source.subentries;
                    for (int i = 0; i < subentries.Count; i++)
                    {
                        foreach (T obj in IterateGroup<T>(SubstituteObj(subentries[i]), use_group))
                        {
                            yield return obj;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Finds a Transform for obj whether it is a Transform, a GameObject or a Component. When
        /// that transform has a GameObjectGroup and use_group is set, it yields the group's
        /// filtered children in place of obj. Otherwise it yields obj itself, converted to T.
        /// </summary>
        public IEnumerable<T> IterateGroup<T>(Object obj, bool use_group = true)
            where T : class
        {
            if (obj == null)
            {
                yield break;
            }

            Transform tfm = obj as Transform;
            if (tfm == null)
            {
                GameObject gameobj = obj as GameObject;
                if (gameobj != null)
                {
                    tfm = gameobj.transform;
                }
            }
            if (tfm == null)
            {
                Component component = obj as Component;
                if (component != null)
                {
                    tfm = component.transform;
                }
            }


            if (tfm != null && use_group)
            {
                GameObjectGroup obj_group = tfm.GetComponent<GameObjectGroup>();
                if (obj_group != null)
                {
                    foreach (Transform child in obj_group.FilteredChildren())
                    {
                        // Passes null as the object so the conversion starts from the child
                        // transform. The result can be null when the child has nothing of type T.
                        yield return ObjOrTfmTo<T>(null, child);
                    }
                    yield break;
                }
            }

            // Objects without a transform, such as an AudioClip, are yielded only when they are
            // already a T. ObjOrTfmTo then returns them at its first check.
            if (tfm == null && !(obj is T))
            {
                yield break;
            }
            yield return ObjOrTfmTo<T>(obj, tfm);
        }
        /// <summary>
        /// Tries, in order: obj itself, the transform, its GameObject, and a component of type T on
        /// it. For example, T = GameObjectGroup given only a transform is found by the GetComponent
        /// step. It returns null when none match.
        /// </summary>
        T ObjOrTfmTo<T>(Object obj, Transform tfm)
            where T : class
        {
            T t = obj as T;
            if (t != null)
            {
                return t;
            }

            t = tfm as T;
            if (t != null)
            {
                return t;
            }

            t = tfm.gameObject as T;
            if (t != null)
            {
                return t;
            }

            t = tfm.GetComponent(typeof(T)) as T;
            if (t != null)
            {
                return t;
            }

            return null;
        }
        /// <summary>
        /// Returns def_val when there are no arguments or index i lies past the end. For example,
        /// ArgAt(["a"], 1) gives def_val.
        /// </summary>
        protected string ArgAt(string[] args, int i, string def_val = "")
        {
            if (args == null)
            {
                return def_val;
            }
            if (args == null || i >= args.Length)
            {
                return def_val;
            }
            return args[i];
        }
        /// <summary>
        /// Goes through ParseInt, so "2:5" yields a random integer. A missing argument becomes "",
        /// which does not parse and gives def_val.
        /// </summary>
        protected int IntArgAt(string[] args, int i, int def_val = 0)
        {
            string ws = ArgAt(args, i);
            return ParseIntDefault(ws, def_val);
        }
        protected float FloatArgAt(string[] args, int i, float def_val = 0)
        {
            string ws = ArgAt(args, i);
            return ParseFloatDefault(ws, def_val);
        }
        /// <summary>
        /// Returns what follows "name=" in the first argument with that prefix. The pattern
        /// includes "=", so FindArg(args, "T") matches "T=2" but not "T0=1" or "T1_scale=2".
        /// </summary>
        protected string FindArg(string[] args, string name, string def_val = "")
        {
            if (args == null)
            {
                return def_val;
            }
            string pattern = name + "=";
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                if (arg.StartsWith(pattern))
                {
                    return arg.Substring(pattern.Length);
                }
            }
            return def_val;
        }
        /// <summary>
        /// A missing key yields the empty string, which ParseInt rejects, so def_val is returned.
        /// </summary>
        protected int FindIntArg(string[] args, string name, int def_val = 0)
        {
            string ws = FindArg(args, name, string.Empty);
            return ParseIntDefault(ws, def_val);
        }
        protected float FindFloatArg(string[] args, string name, float def_val = 0)
        {
            string ws = FindArg(args, name, string.Empty);
            return ParseFloatDefault(ws, def_val);
        }
        protected int ParseIntDefault(string ws, int def_val = 0)
        {
            int b;
            if (ParseInt(ws, out b))
            {
                return b;
            }
            return def_val;
        }
        /// <summary>
        /// Accepts a plain integer or a "min:max" range drawn at random. For example, "2:5" gives 2
        /// to 5 inclusive, "5:2" is reordered to the same range, and "3:" or "3:x" gives 3. A range
        /// whose left side does not parse, such as "x:5", fails.
        /// </summary>
        protected bool ParseInt(string ws, out int result)
        {
            int index = ws.IndexOf(":");
            if (index == -1)
            {
                return int.TryParse(ws, out result);
            }
            string str_min = ws.Substring(0, index);
            string str_max = ws.Substring(index + 1);

            result = 0;
            int int_min = 0;
            if (!int.TryParse(str_min, out int_min))
            {
                return false;
            }
            result = int_min;
            int int_max = 0;
            if (!int.TryParse(str_max, out int_max))
            {
                return true;
            }
            int_min = Mathf.Min(int_min, int_max);
            // Uses result, which still holds the original left value, because int_min was already
            // overwritten with the minimum on the line before.
            int_max = Mathf.Max(result, int_max);
            // The integer overload of Random.Range excludes its upper bound, hence the +1 to make
            // max reachable.
            result = UnityEngine.Random.Range(int_min, int_max + 1);
            return true;
        }
        protected float ParseFloatDefault(string ws, float def_val = 0)
        {
            float b;
            if (ParseFloat(ws, out b))
            {
                return b;
            }
            return def_val;
        }
        /// <summary>
        /// Same range syntax as ParseInt but for floats. For example, "0.5:2" draws from the float
        /// Random.Range, whose upper bound is inclusive. Unlike ParseInt, the two ends are not
        /// reordered.
        /// </summary>
        protected bool ParseFloat(string ws, out float result)
        {
            int index = ws.IndexOf(":");
            if (index == -1)
            {
                return float.TryParse(ws, out result);
            }
            string str_min = ws.Substring(0, index);
            string str_max = ws.Substring(index + 1);

            result = 0;
            float float_min = 0;
            if (!float.TryParse(str_min, out float_min))
            {
                return false;
            }
            result = float_min;
            float float_max = 0;
            if (!float.TryParse(str_max, out float_max))
            {
                return true;
            }
            result = UnityEngine.Random.Range(float_min, float_max);
            return true;
        }
        /// <summary>
        /// Checks for an exact argument equal to key at or after position i0. Callers pass 1 to
        /// skip the first positional argument, so an animation named "loop" is not taken as the
        /// loop flag.
        /// </summary>
        protected bool ArgsContain(string[] args, string key, int i0 = 0)
        {
            if (args == null)
            {
                return false;
            }
            if (i0 < 0 || i0 >= args.Length)
            {
                return false;
            }
            int found_index = Array.IndexOf(args, key, i0);
            return found_index != -1;
        }
        /// <summary>
        /// Uses the entry's own obj_data as the object an object-variable assignment stores.
        /// </summary>
        public void AssignVariable(string source_data, ScenarioEntry source)
        {
            AssignVariable(source_data, source.obj_data);
        }
        /// <summary>
        /// Runs "name := value". Callers only pass text containing ":=". A name ending in "$"
        /// targets this stage's local dictionaries, for example "[x]$ := 5" sets the local "[x]".
        /// Any other name writes to the global ScenarioPlayer dictionaries.
        /// </summary>
        public void AssignVariable(string source_data, Object obj)
        {
            int assign_index = source_data.IndexOf(":=");
            string var = source_data.Substring(0, assign_index).Trim();
            string value = source_data.Substring(assign_index + 2);

            Dictionary<string, string> vars = ScenarioPlayer.global_vars;
            Dictionary<string, Object> obj_vars = ScenarioPlayer.global_obj_vars;
            if (var.EndsWith("$"))
            {
                var = var.Substring(0, var.Length - 1).Trim();
                vars = substitutes;
                obj_vars = obj_substitutes;
            }

            // A brace name such as "{part}" assigns an object. When the object is a GameObject and
            // a value is given, the value is wrapped in slashes, so "Hinge" becomes "/Hinge/", and
            // looked up with FindPartial. The found GameObject is stored, or null if nothing was
            // found.
            if (var.StartsWith("{") && var.EndsWith("}"))
            {
                GameObject gameobj = obj as GameObject;
                if (gameobj != null)
                {
                    value = value.Trim();
                    if (!string.IsNullOrEmpty(value))
                    {
                        if (!value.StartsWith("/"))
                        {
                            value = "/" + value;
                        }
                        if (!value.EndsWith("/"))
                        {
                            value = value + "/";
                        }
                        Transform tfm = gameobj.transform.FindPartial(value);
                        obj = (tfm != null) ? tfm.gameObject : null;
                    }
                }
                obj_vars[var] = obj;
            }
            else
            {
                // Only when "=" directly follows ":=", as in "[s] :==a + b", is the rest "a + b"
                // stored verbatim, with no trimming and no arithmetic.
                if (value.StartsWith("="))
                {
                    value = value.Substring(1);
                }
                else
                {
                    // Otherwise the value is split on single spaces and evaluated strictly left to
                    // right, without precedence. For "2 + 3 * 4", 2 then +3 gives 5, then *4 gives
                    // 20, so "20" is stored.
                    value = value.Trim();
                    bool something_changed = false;
                    string op = string.Empty;
                    double num = 0;
                    double var_value = 0;
                    string[] args = value.Split(' ');
                    for (int i = 0; i < args.Length; i++)
                    {
                        string var_value_str = args[i];
                        if (var_value_str.Length == 1 && "+-*/".Contains(var_value_str))
                        {
                            op = var_value_str;
                        }
                        else if (TryParseNumber(ref var_value_str, ref var_value))
                        {
                            if (op == "+")
                            {
                                var_value = num + var_value;
                                something_changed = true;
                            }
                            else if (op == "-")
                            {
                                var_value = num - var_value;
                                something_changed = true;
                            }
                            else if (op == "*")
                            {
                                var_value = num * var_value;
                                something_changed = true;
                            }
                            else if (op == "/")
                            {
                                // Arithmetic is done in double, so dividing by 0 produces Infinity
                                // or NaN text rather than an exception.
                                var_value = num / var_value;
                                something_changed = true;
                            }
                            // num carries the running total, which becomes the left operand for
                            // the next operator.
                            num = var_value;
                        }
                        args[i] = var_value_str;
                    }
                    // When no operator was applied, the tokens are joined back with single spaces.
                    // Plain text such as "hello  world" is stored with its extra spaces collapsed,
                    // and numbers are normalised, such as "05" becoming "5".
                    if (something_changed)
                    {
                        value = var_value.ToString();
                    }
                    else
                    {
                        value = string.Join(" ", args);
                    }
                }
                vars[var] = value;
            }
        }
        /// <summary>
        /// Tokens containing "." are parsed as floats and others as integers, so "1.50" becomes
        /// "1.5" and "2:4" becomes a random integer. On success both the text and the numeric
        /// result are replaced.
        /// </summary>
        bool TryParseNumber(ref string var_value, ref double result)
        {
            if (var_value.Contains("."))
            {
                float float_value;
                if (ParseFloat(var_value, out float_value))
                {
                    var_value = float_value.ToString();
                    result = float_value;
                    return true;
                }
            }
            else
            {
                int int_value;
                if (ParseInt(var_value, out int_value))
                {
                    var_value = int_value.ToString();
                    result = int_value;
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Runs the subentries of its entry in order, one at a time. Under "nested" the pass can repeat
    /// or run on its own thread; under "if" it runs only when the condition holds.
    /// </summary>
    [ScenarioStages.Stage("nested", true)]
    [ScenarioStages.Stage("if", true)]
    public class Stage_Nested : Stage
    {
        /// <summary>
        /// Whitespace characters used to split entry text into command and arguments. Stage_Touch
        /// reuses them.
        /// </summary>
        internal static char[] delimiters = new char[] { ' ', '\r', '\n', '\t' };

        /// <summary>
        /// An entry containing a double quote anywhere is skipped. A final token of "&lt;", "&gt;"
        /// or "^" is an exit marker, as handled in DetectExitMode.
        /// </summary>
        const string ignore_entry_symbol = "\"";
        const string continue_symbol = "<";
        const string break_symbol = ">";
        const string return_symbol = "^";

        /// <summary>
        /// Matches one brace group with no braces inside, such as "{door}". PremodifyData uses it
        /// to blank out object references that no variable resolved.
        /// </summary>
        static Regex obj_subs_regex = new Regex(@"\{[^{}]*\}");
        /// <summary>
        /// Matches one innermost parenthesised group. For example, "a (b (c)) d" loses only "(c)"
        /// and leaves "a (b  ) d".
        /// </summary>
        static Regex comments_regex = new Regex(@"\([^()]*\)");

        /// <summary>
        /// Number of passes over the subentries. "nested 0" runs once, the same as 1, because zero
        /// is never decremented and ends the block. A negative count never reaches zero, so the
        /// block repeats until a break or a stop.
        /// </summary>
        int loop_count = 1;
        /// <summary>
        /// Index of the current subentry. It is set past the end to abandon a pass, and reset to 0
        /// to start another.
        /// </summary>
        public int stage_id;
        /// <summary>
        /// The child stage currently running, or null between passes.
        /// </summary>
        Stage stage;
        /// <summary>
        /// Set to 1 by a trailing "&lt;" and 2 by a trailing "&gt;", or copied up from an inner
        /// "if". Update acts on it after the marked child finishes, then clears it.
        /// </summary>
        int exit_mode;
        bool is_if;

        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_Nested().Setup(stage, source);
        }
        /// <summary>
        /// Called once by ParseStage. "if" evaluates its condition here, while "nested" sets up
        /// loop count and an optional thread.
        /// </summary>
        public override void Init(string cmd_name, string[] args)
        {
            if (cmd_name == "if")
            {
                is_if = true;
                bool valid_expression = false;
                // A single argument counts as true when it parses to a nonzero number. "abc"
                // parses to 0 and so counts as false.
                if (args.Length == 1)
                {
                    valid_expression = ParseFloatDefault(args[0]) != 0;
                }
                else if (args.Length == 3)
                {
                    string v0 = args[0];
                    string op = args[1];
                    string v1 = args[2];
                    switch (op)
                    {
                        case "==":
                            valid_expression = v0 == v1;
                            break;
                        case "!=":
                            valid_expression = v0 != v1;
                            break;
                        case "=":
                            valid_expression = ParseFloatDefault(v0) == ParseFloatDefault(v1);
                            break;
                        case "<>":
                            valid_expression = ParseFloatDefault(v0) != ParseFloatDefault(v1);
                            break;
                        case "<":
                            valid_expression = ParseFloatDefault(v0) < ParseFloatDefault(v1);
                            break;
                        case "<=":
                            valid_expression = ParseFloatDefault(v0) <= ParseFloatDefault(v1);
                            break;
                        case ">":
                            valid_expression = ParseFloatDefault(v0) > ParseFloatDefault(v1);
                            break;
                        case ">=":
                            valid_expression = ParseFloatDefault(v0) >= ParseFloatDefault(v1);
                            break;
                        default:
                            valid_expression = false;
                            break;
                    }
                }
                // A false condition marks the block finished before any subentry is parsed, so its
                // body is skipped.
                is_finished = !valid_expression;
            }
            else
            {
                // The repeat count goes through IntArgAt, so "nested 2:4" runs a random 2 to 4
                // passes.
                loop_count = IntArgAt(args, 0, 1);

                string thread_name = FindArg(args, "thread");
                if (!string.IsNullOrEmpty(thread_name))
                {
                    // Clearing the parent makes this block the root of the new thread, which
                    // matters for the stop and goto handling in Update. The parent gets a no-op
                    // stage from ParseStage and continues without waiting.
                    parent_stage = null;
                    scenario_thread = new ScenarioThread(thread_name, this);
                    scenario_player.threads.Add(scenario_thread);
                }
            }
        }
        /// <summary>
        /// Each tick runs the current child. Children that finish immediately are replaced within
        /// the same tick, so a run of instant commands completes in one frame; the loop stops at
        /// the first child still working.
        /// </summary>
        public override void Update()
        {
            if (is_finished)
            {
                return;
            }
            // With no subentries this returns without running anything and leaves is_finished as
            // Init set it.
            if (source.subentries_count == 0)
            {
                return;
            }

            // "^" sets stop_scenario. Every block on the thread ends its pass here, and only the
            // thread's root, the block without a parent, clears the flag, so the stop spreads to
            // the top and then ends.
            if (scenario_thread.stop_scenario)
            {
                if (parent_stage == null)
                {
                    scenario_thread.stop_scenario = false;
                }
                stage_id = source.subentries_count;
                is_finished = true;
                return;
            }

            if (stage == null)
            {
                // Created lazily at the start of a pass, or on the first Update after Init.
                stage = ParseStage(source, stage_id);
            }

            while (stage != null)
            {
                stage.Update();
                if (stage.is_finished)
                {
                    // The exit marker takes effect only after the marked command has finished.
                    // stage_id jumps past the end; continue (1) keeps loop_count so the block
                    // repeats, while break (2) or a stop sets it to 0 so the block ends.
                    if (exit_mode != 0 || scenario_thread.stop_scenario)
                    {
                        stage_id = source.subentries_count;
                        if (exit_mode != 1)
                        {
                            loop_count = 0;
                        }
                        exit_mode = 0;
                    }
                    // After a jump, stage_id becomes subentries_count + 1, for which ParseStage
                    // returns null and the pass ends.
                    stage_id++;
                    stage = ParseStage(source, stage_id);
                }
                else
                {
                    break;
                }
            }
            if (stage == null)
            {
                bool is_labeled = !string.IsNullOrEmpty(scenario_thread.goto_label);
                bool is_looped = scenario_thread.goto_loop;
                bool is_child = parent_stage != null;
                // While a looped goto label is pending, the thread's root restarts from entry 0
                // without spending a pass, so the label search wraps around.
                if (is_labeled && !is_child && is_looped)
                {
                    stage_id = 0;
                }
                else
                {                    
                    // For example, with loop_count 3 the passes leave 2, then 1, then 0, which
                    // finishes the block after three runs.
                    if (loop_count > 0)
                    {
                        loop_count--;
                    }
                    if (loop_count == 0)
                    {
                        is_finished = true;
                    }
                    if (!is_finished)
                    {
                        stage_id = 0;
                    }
                }
            }
        }
        /// <summary>
        /// Forwards OnGUI only to the child currently running. Finished or empty blocks draw
        /// nothing.
        /// </summary>
        public override void OnGUI()
        {
            if (is_finished)
            {
                return;
            }
            if (source.subentries_count == 0)
            {
                return;
            }
            if (stage != null)
            {
                stage.OnGUI();
            }
        }
        /// <summary>
        /// Replaces every local and then every global string-variable key with its value, so "[n]"
        /// becomes "5". Object-variable keys found in the text are blanked, and their object is
        /// written into entry.obj_data, where the last match wins. Leftover "{...}" groups are
        /// removed. Because local keys are replaced first, a local variable shadows a global one
        /// with the same key.
        /// </summary>
        string PremodifyData(string source_data, ScenarioEntry source)
        {
            foreach (KeyValuePair<string, string> var_value in substitutes)
            {
                source_data = source_data.Replace(var_value.Key, var_value.Value);
            }
            foreach (KeyValuePair<string, string> var_value in ScenarioPlayer.global_vars)
            {
                source_data = source_data.Replace(var_value.Key, var_value.Value);
            }
            foreach (KeyValuePair<string, Object> var_value in obj_substitutes)
            {
                if (source_data.Contains(var_value.Key))
                {
                    source_data = source_data.Replace(var_value.Key, " ");
                    source.obj_data = var_value.Value;
                }
            }
            foreach (KeyValuePair<string, Object> var_value in ScenarioPlayer.global_obj_vars)
            {
                if (source_data.Contains(var_value.Key))
                {
                    source_data = source_data.Replace(var_value.Key, " ");
                    source.obj_data = var_value.Value;
                }
            }

            source_data = obj_subs_regex.Replace(source_data, " ");

            return source_data;
        }
        /// <summary>
        /// Comment removal is optional per player. Removal also trims, and it happens after
        /// substitution, so variables inside comments are substituted first.
        /// </summary>
        string RemoveComments(string source_data)
        {
            if (scenario_player.UseBracketComments)
            {
                source_data = comments_regex.Replace(source_data, " ").Trim();
            }
            return source_data;
        }
        /// <summary>
        /// Inside an "if", the continue or break mode is copied up through every enclosing "if"
        /// until it reaches the first non-if block, which is the loop it affects. The "if" blocks
        /// on the way also end their own pass.
        /// </summary>
        void PropagateExitMode()
        {
            if (!is_if)
            {
                return;
            }
            Stage_Nested parent = parent_stage as Stage_Nested;
            if (parent == null)
            {
                return;
            }
            parent.exit_mode = exit_mode;
            parent.PropagateExitMode();
        }
        /// <summary>
        /// The exit symbol is the last argument, or the command word itself when there are no
        /// arguments. For example, "print done &gt;" becomes command "print" with arguments
        /// ["done"] and break mode. A lone "&lt;" leaves an empty command, which ParseStage turns
        /// into a no-op.
        /// </summary>
        void DetectExitMode(ref string stage_type, ref string[] stage_args)
        {
            if (stage_args == null)
            {
                return;
            }
            string exit_symbol = stage_type;
            if (stage_args.Length > 0)
            {
                exit_symbol = stage_args[stage_args.Length - 1];
            }
            switch (exit_symbol)
            {
                case continue_symbol:
                    exit_mode = 1;
                    PropagateExitMode();
                    break;
                case break_symbol:
                    exit_mode = 2;
                    PropagateExitMode();
                    break;
                case return_symbol:
                    // The return marker stops the whole thread rather than one loop, so it is not
                    // propagated through exit_mode.
                    scenario_thread.stop_scenario = true;
                    break;
            }
            if (exit_mode != 0 || scenario_thread.stop_scenario)
            {
                if (stage_args.Length > 0)
                {
                    Array.Resize(ref stage_args, stage_args.Length - 1);
                }
                else
                {
                    stage_type = string.Empty;
                }
            }
        }
        /// <summary>
        /// Builds the stage for subentry id, or returns null past the end, which ends the pass. The
        /// steps run in this order: quote skip, substitution, comment removal, goto label search,
        /// trace, assignment, split, exit markers, then lookup by command word and then by macro
        /// name.
        /// </summary>
        Stage ParseStage(ScenarioEntry parent, int id)
        {
            if (id < 0 || id >= parent.subentries_count)
            {
                return null;
            }

            ScenarioEntry entry = parent.subentries[id];

            string full_stage = entry.val_data.Trim();

            // Quoted entries are skipped before substitution, so their text is never changed.
            if (full_stage.Contains(ignore_entry_symbol))
            {
                return new Stage();
            }

            // For assignments only the right side is substituted, so the target name survives. For
            // example, with [x] = 4, "[x] := [x] + 1" becomes "[x] := 4 + 1", and AssignVariable
            // stores 5.
            int assign_index = full_stage.IndexOf(":=");
            if (assign_index != -1)
            {
                assign_index += 2;
                string var_part = full_stage.Substring(0, assign_index);
                string asgnm_part = full_stage.Substring(assign_index);
                full_stage = var_part + PremodifyData(asgnm_part, entry);
            }
            else
            {
                full_stage = PremodifyData(full_stage, entry);
            }

            // Kept before comment removal so the trace log shows the substituted line with its
            // comments.
            string full_stage_unchanged = full_stage;

            full_stage = RemoveComments(full_stage);

            // While a goto label is pending, entries are skipped until one equals the label, which
            // is consumed and runs nothing, or starts with the label and a space, which runs the
            // rest. For example, label "L1" turns "L1 print hi" into "print hi". Lines that start
            // with the word "nested" are still parsed so the search can descend into them.
            if (!string.IsNullOrEmpty(scenario_thread.goto_label))
            {
                if (full_stage.StartsWith(scenario_thread.goto_label + " "))
                {
                    full_stage = full_stage.Substring(scenario_thread.goto_label.Length + 1);
                    scenario_thread.goto_label = string.Empty;
                }
                else
                {
                    if (full_stage == scenario_thread.goto_label)
                    {
                        scenario_thread.goto_label = string.Empty;
                        return new Stage();
                    }
                    if (!full_stage.StartsWith("nested ") && full_stage != "nested")
                    {
                        return new Stage();
                    }
                }
            }

            if (scenario_player.PrintTrace)
            {
                DebugGUI.LogTag = scenario_thread.tag;
                if (Debug.isDebugBuild)
                {
                    Debug.Log(full_stage_unchanged.AddTime());
                }
            }

            // assign_index was found before comment removal, so ":=" inside a bracket comment
            // still makes the line an assignment.
            if (assign_index != -1)
            {
                AssignVariable(full_stage, entry);
                return new Stage();
            }

            string[] args = full_stage.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

            if (args == null)
            {
                return new Stage();
            }
            // A line that became empty, such as one holding only a comment or a blanked object
            // reference, does nothing.
            if (args.Length == 0)
            {
                return new Stage();
            }

            string stage_type = args[0];
            string[] stage_args = new string[args.Length - 1];
            Array.Copy(args, 1, stage_args, 0, args.Length - 1);

            DetectExitMode(ref stage_type, ref stage_args);

            StageInfo info = null;
            // The new stage gets this block as its parent and receives the arguments without the
            // exit marker. If its Init moved it onto another thread, as "nested thread=..." does,
            // this block gets a no-op instead and carries on, while the stage itself lives in
            // scenario_player.threads.
            if (ScenarioStages.StageInfos.TryGetValue(stage_type, out info))
            {
                Stage result = info.Creator(this, entry);
                result.Init(stage_type, stage_args);
                if (result.scenario_thread != scenario_thread)
                {
                    return new Stage();
                }
                return result;
            }
            else
            {
                ScenarioEntry macro;
                // An unknown command word that names a recorded macro runs the macro's body as a
                // new nested block. The block gets fresh variable dictionaries built from the
                // macro header and this call, so the macro's locals do not leak into the caller.
                if (Stage_Macro.macros.TryGetValue(stage_type, out macro))
                {
                    Stage result = Stage_Nested.Create(this, macro);
                    result.substitutes = BuildSubstitutes(macro, stage_args);
                    result.obj_substitutes = BuildObjSubstitutes(entry);
                    return result;
                }
            }

            // Unknown words are silently ignored.
            return new Stage();
        }
        /// <summary>
        /// The macro header "macro name p1 p2=default" lists parameters after the first two words.
        /// Call arguments fill them by position, and missing ones take the default after "=" or the
        /// empty string. For example, header "macro greet [who]=world [n]" called as "greet Bob"
        /// gives [who]="Bob" and [n]="". Listing the same parameter twice makes Add throw.
        /// </summary>
        static Dictionary<string, string> BuildSubstitutes(ScenarioEntry source, string[] stage_args)
        {
            string[] args = source.val_data.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
            string[] args0 = new string[args.Length - 2];
            Array.Copy(args, 2, args0, 0, args.Length - 2);

            Dictionary<string, string> substitutes = new Dictionary<string, string>();
            for (int i = 0; i < args0.Length; i++)
            {
                string[] args1 = args0[i].Split('=');
                string var = args1[0].Trim();
                string value = string.Empty;
                if (i < stage_args.Length)
                {
                    value = stage_args[i];
                }
                else if (args1.Length > 1)
                {
                    value = args1[1];
                }
                substitutes.Add(var, value);
            }
            return substitutes;
        }        
        /// <summary>
        /// "{}" is bound to the calling entry's object, and each non-empty subentry under the call
        /// is bound by its trimmed text. For example, a child line "{target}" passes its object in
        /// as {target}. A later duplicate name overwrites an earlier one.
        /// </summary>
        static Dictionary<string, Object> BuildObjSubstitutes(ScenarioEntry source)
        {
            Dictionary<string, Object> substitutes = new Dictionary<string, Object>();
            substitutes.Add("{}", source.obj_data);

            List<ScenarioEntry> subentries = source.subentries;
            for (int i = 0; i < subentries.Count; i++)
            {
                ScenarioEntry entry = subentries[i];
                string name = entry.val_data.Trim();
                if (name.Length > 0)
                {
                    substitutes[name] = entry.obj_data;
                }
            }

            return substitutes;
        }        
    }

    /// <summary>
    /// Records its entry under the name in the first argument and finishes at once. Its Update does
    /// nothing, so the body lines run only when Stage_Nested later meets the name as a command.
    /// </summary>
    [ScenarioStages.Stage("macro", true)]
    public class Stage_Macro : Stage
    {
        /// <summary>
        /// Static, so definitions outlive the stage and are visible to every block and thread.
        /// Redefining a name replaces the earlier entry.
        /// </summary>
        public static Dictionary<string, ScenarioEntry> macros = new Dictionary<string, ScenarioEntry>();
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_Macro().Setup(stage, source);
        }
        public override void Init(string cmd_name, string[] args)
        {
            if (args != null && args.Length > 0)
            {
                string macro_name = args[0];
                if (!string.IsNullOrEmpty(macro_name))
                {
                    if (macros.ContainsKey(macro_name))
                    {
                        macros.Remove(macro_name);
                    }
                    macros.Add(macro_name, source);
                }
            }
            is_finished = true;
        }
    }

    /// <summary>
    /// Logs the arguments joined with spaces, followed by the main object's hierarchy path, or its
    /// ToString when it is not a GameObject. The log only happens in debug builds, after the
    /// thread's tag is set on DebugGUI.
    /// </summary>
    [ScenarioStages.Stage("print")]
    public class Stage_Print : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_Print().Setup(stage, source);
        }
        public override void Init(string cmd_name, string[] args)
        {
            string s = string.Join(" ", args);
            Object obj = MainObject<Object>();
            if (obj != null)
            {
                if (s.Length != 0)
                {
                    s += " ";
                }
                GameObject gameobj = obj as GameObject;
                if (gameobj != null)
                {
                    s += gameobj.transform.HierarchyPath();
                }
                else
                {
                    s += obj.ToString();
                }
            }
            DebugGUI.LogTag = scenario_thread.tag;
            if (Debug.isDebugBuild)
            {
                Debug.Log(s);
            }
            is_finished = true;
        }       
    }
    /// <summary>
    /// Passes a label and an optional "loop" flag to the thread's SetGoto. Stage_Nested reads the
    /// thread's goto_label and goto_loop during ParseStage and Update to search for the label.
    /// </summary>
    [ScenarioStages.Stage("goto")]
    public class Stage_Goto : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_Goto().Setup(stage, source);
        }
        public override void Init(string cmd_name, string[] args)
        {
            if (args.Length > 0)
            {
                string goto_str = args[0];
                bool is_looped = ArgsContain(args, "loop", 1);

                // A label containing one "a:b" digit range, with no other digits, gets a random
                // number in its place. For example, "step1:3" becomes "step1", "step2" or "step3".
                // A label such as "a2b1:3" does not match and is used literally.
                Match match = Regex.Match(goto_str, @"^([^0-9]*)([0-9]+:[0-9]+)([^0-9]*)$");
                if (match.Success)
                {
                    goto_str = match.Groups[1].Value + ParseIntDefault(match.Groups[2].Value) + match.Groups[3].Value;
                }

                scenario_thread.SetGoto(goto_str, is_looped);
            }
            is_finished = true;
        }
    }

    /// <summary>
    /// Waits the number of seconds in the first argument, which may be a "min:max" range, measured
    /// in Time.time and therefore scaled by Time.timeScale.
    /// </summary>
    [ScenarioStages.Stage("wait")]
    public class Stage_Wait : Stage
    {
        float start_time;
        float delay;
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_Wait().Setup(stage, source);
        }
        public override void Init(string cmd_name, string[] args)
        {
            delay = FloatArgAt(args, 0);
            start_time = Time.time;
        }
        public override void Update()
        {
            // The comparison is strict and Time.time does not change within a frame. Even "wait 0"
            // therefore lasts until the next frame, although Stage_Nested calls Update in the same
            // tick as Init.
            if (Time.time > start_time + delay)
            {
                is_finished = true;
            }
        }
    }

    /// <summary>
    /// Calls SendMessage with the name in the first argument on every gathered GameObject. The
    /// second argument, or "", is passed as the message parameter.
    /// </summary>
    [ScenarioStages.Stage("send")]
    public class Stage_Send : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_Send().Setup(stage, source);
        }
        public override void Init(string cmd_name, string[] args)
        {
            string message = ArgAt(args, 0);
            if (!string.IsNullOrEmpty(message))
            {
                string value = ArgAt(args, 1);
                foreach (GameObject obj in GatherObjects<GameObject>())
                {
                    obj.SendMessage(message, value);
                }
            }
            is_finished = true;
        }
    }

    /// <summary>
    /// Chooses the Messenger.Broadcast overload from the argument count, with every parameter
    /// passed as a string. With six or more arguments only the five after the event name are sent
    /// and the rest are dropped.
    /// </summary>
    [ScenarioStages.Stage("broadcast")]
    public class Stage_Broadcast : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_Broadcast().Setup(stage, source);
        }
        public override void Init(string cmd_name, string[] args)
        {
            string event_name = ArgAt(args, 0, string.Empty);
            if (!string.IsNullOrEmpty(event_name))
            {
                switch (args.Length)
                {
                    case 1:
                        Messenger.Broadcast(event_name);
                        break;
                    case 2:
                        Messenger.Broadcast<string>(event_name, ArgAt(args, 1));
                        break;
                    case 3:
                        Messenger.Broadcast<string, string>(event_name, ArgAt(args, 1), ArgAt(args, 2));
                        break;
                    case 4:
                        Messenger.Broadcast<string, string, string>(event_name, ArgAt(args, 1), ArgAt(args, 2), ArgAt(args, 3));
                        break;
                    case 5:
                        Messenger.Broadcast<string, string, string, string>(event_name, ArgAt(args, 1), ArgAt(args, 2), ArgAt(args, 3), ArgAt(args, 4));
                        break;
                    default:
                        Messenger.Broadcast<string, string, string, string, string>(event_name, ArgAt(args, 1), ArgAt(args, 2), ArgAt(args, 3), ArgAt(args, 4), ArgAt(args, 5));
                        break;
                }
            }
            is_finished = true;
        }
    }

    /// <summary>
    /// Runs RuntimeAssets.GCCollect, then a .NET collection, then Resources.UnloadUnusedAssets, in
    /// that order.
    /// </summary>
    [ScenarioStages.Stage("gccollect")]
    public class Stage_GCCollect : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_GCCollect().Setup(stage, source);
        }
        public override void Init(string cmd_name, string[] args)
        {
            RuntimeAssets.GCCollect();
            System.GC.Collect();
            Resources.UnloadUnusedAssets();

            is_finished = true;
        }
    }

    /// <summary>
    /// Emulates a press of emulated mouse button 0 on the main object's SpriteGUIWidget. It
    /// finishes at once when there is no object or widget. Otherwise it turns off
    /// MouseEmulator.UserInput and restores the previous value on the second Update.
    /// </summary>
    [ScenarioStages.Stage("pressbtn")]
    public class Stage_PressBtn : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_PressBtn().Setup(stage, source);
        }
        bool prev_UserInput;
        int update_counter;
        public override void Init(string cmd_name, string[] args)
        {
            is_finished = true;

            GameObject gameobj = MainObject<GameObject>();
            if (gameobj == null)
            {
                return;
            }

            SpriteGUIWidget widget = gameobj.GetComponent<SpriteGUIWidget>();
            if (widget == null)
            {
                return;
            }

            SpriteGUIController.Instance.EmulateMouseCollision(widget, 1);

            MouseEmulator me = MouseEmulator.Instance;
            me.SetButton(0, true);
            me.SetButtonDelta(0, 1);
            // The earlier UserInput value is saved so it can be put back exactly, rather than
            // forced to true.
            prev_UserInput = me.UserInput;
            me.UserInput = false;

            is_finished = false;
        }

        public override void Update()
        {
            if (is_finished)
            {
                return;
            }

            update_counter++;
            // Stage_Nested calls Update once in the same tick as Init, which makes the counter 1.
            // The second call, on the next frame, restores input and finishes.
            if (update_counter > 1)
            {
                MouseEmulator me = MouseEmulator.Instance;
                me.UserInput = prev_UserInput;
                is_finished = true;
            }
        }
    }

    /// <summary>
    /// Passes the show or hide choice to ObjectUtils.EnableAllComponents for every gathered object.
    /// "all" is an exact flag, and "NB=" and "B=" are integer flags that default to 1.
    /// </summary>
    [ScenarioStages.Stage("show")]
    [ScenarioStages.Stage("hide")]
    public class Stage_ShowHide : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_ShowHide().Setup(stage, source);
        }
        public override void Init(string cmd_name, string[] args)
        {
            bool enable_all = ArgsContain(args, "all", 0);
            bool solid = FindIntArg(args, "NB", 1) != 0;
            bool children = FindIntArg(args, "B", 1) != 0;
            bool show = cmd_name == "show";

            foreach (GameObject obj in GatherObjects<GameObject>())
            {
                ObjectUtils.EnableAllComponents(obj, show, enable_all, solid, children);
            }

            is_finished = true;
        }
    }
    /// <summary>
    /// Sets every gathered object active or inactive. The first argument defaults to 1, and a value
    /// that does not parse also gives 1, so only a parsable 0 deactivates.
    /// </summary>
    [ScenarioStages.Stage("setactive")]
    public class Stage_SetActive : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_SetActive().Setup(stage, source);
        }
        public override void Init(string cmd_name, string[] args)
        {
            bool value = IntArgAt(args, 0, 1) != 0;
            foreach (GameObject obj in GatherObjects<GameObject>())
            {
                obj.SetActive(value);
            }
            is_finished = true;
        }
    }

    /// <summary>
    /// Picks the time base of ScenarioPlayer.SyncTime: "gametime" wins over "realtime".
    /// "sound=name" selects an AudioSource under the main camera named name or "Audio:" + name. The
    /// resulting SyncTime is then stored in the global "[Time.time]".
    /// </summary>
    [ScenarioStages.Stage("syncto")]
    public class Stage_SyncTo : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_SyncTo().Setup(stage, source);
        }
        /// <summary>
        /// Empty, but its presence still registers a non-null OnScenarioInit delegate for "syncto".
        /// </summary>
        public static void OnScenarioInit()
        {
        }
        public override void Init(string cmd_name, string[] args)
        {
            
            bool use_gametime = ArgsContain(args, "gametime");
            bool use_realtime = ArgsContain(args, "realtime");
            string sound_name = FindArg(args, "sound");
            bool use_sound = !string.IsNullOrEmpty(sound_name);

            if (use_gametime)
            {
                ScenarioPlayer.SyncTimeRealtime = false;
            }
            else if (use_realtime)
            {
                ScenarioPlayer.SyncTimeRealtime = true;
            }
            if (use_sound)
            {
                Camera main_cam = Camera.main;
                if (main_cam != null)
                {
                    Transform sound_tfm = main_cam.transform.Find(sound_name);
                    if (sound_tfm == null)
                    {
                        sound_tfm = main_cam.transform.Find("Audio:" + sound_name);
                    }
                    if (sound_tfm != null)
                    {
                        ScenarioPlayer.SyncTimeSound = sound_tfm.GetComponent<AudioSource>();
                    }
                }
            }
            ScenarioPlayer.SetFloatVar("[Time.time]", ScenarioPlayer.SyncTime);
            is_finished = true;
        }
    }

    /// <summary>
    /// Sets Time.timeScale from the first argument. A missing or unparsable argument gives 0. The
    /// hooks put the scale back to 1 when a scenario starts or a level loads.
    /// </summary>
    [ScenarioStages.Stage("timescale")]
    public class Stage_TimeScale : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_TimeScale().Setup(stage, source);
        }
        public static void OnScenarioInit()
        {
            Time.timeScale = 1;
        }
        public static void OnLevelWasLoaded()
        {
            Time.timeScale = 1;
        }
        public override void Init(string cmd_name, string[] args)
        {
            Time.timeScale = FloatArgAt(args, 0);
            is_finished = true;
        }
    }
    /// <summary>
    /// Sets ScenarioUtils.AnimSpeed, which Stage_Anim and Stage_Sound multiply into their S speed.
    /// A missing argument gives 0, and the hooks reset it to 1.
    /// </summary>
    [ScenarioStages.Stage("animspeed")]
    public class Stage_Animspeed : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_Animspeed().Setup(stage, source);
        }
        public static void OnScenarioInit()
        {
            ScenarioUtils.AnimSpeed = 1;
        }
        public static void OnLevelWasLoaded()
        {
            ScenarioUtils.AnimSpeed = 1;
        }
        public override void Init(string cmd_name, string[] args)
        {
            ScenarioUtils.AnimSpeed = FloatArgAt(args, 0);
            is_finished = true;
        }
    }
    /// <summary>
    /// Sets ScenarioUtils.SoundVolume from the first argument, which defaults to 0. The hooks reset
    /// it to 1 when a scenario starts or a level loads.
    /// </summary>
    [ScenarioStages.Stage("soundvolume")]
    public class Stage_Soundvolume : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_Soundvolume().Setup(stage, source);
        }
        public static void OnScenarioInit()
        {
            ScenarioUtils.SoundVolume = 1;
        }
        public static void OnLevelWasLoaded()
        {
            ScenarioUtils.SoundVolume = 1;
        }
        public override void Init(string cmd_name, string[] args)
        {
            ScenarioUtils.SoundVolume = FloatArgAt(args, 0);
            is_finished = true;
        }
    }

    /// <summary>
    /// Plays the named animation on every gathered object. "anim0" also moves each object's pose
    /// into its parent before and after each play, and "anim0" followed by letters chooses parts: p
    /// for position, r for rotation, s for scale. For example, "anim0ps" resets position and scale
    /// only.
    /// </summary>
    [ScenarioStages.Stage("anim0")]
    [ScenarioStages.Stage("anim0pr")]
    [ScenarioStages.Stage("anim0ps")]
    [ScenarioStages.Stage("anim0s")]
    [ScenarioStages.Stage("anim0rs")]
    [ScenarioStages.Stage("anim0p")]
    [ScenarioStages.Stage("anim0r")]
    [ScenarioStages.Stage("anim")]
    public class Stage_Anim : Stage
    {
        /// <summary>
        /// One AnimBasic per gathered object whose AnimBasic.Create succeeded and which was not
        /// simply stopped.
        /// </summary>
        List<AnimBasic> anims = new List<AnimBasic>();
        string anim_name = string.Empty;
        /// <summary>
        /// Plays left to run, never negative. Update counts it down after each completed play.
        /// </summary>
        int loops = 1;
        string speed_arg = string.Empty;
        string time_arg = string.Empty;
        string pause_arg = string.Empty;
        string time_start_arg = string.Empty;
        /// <summary>
        /// Absolute ScenarioPlayer.SyncTime at which the plays should end. -1 means no end time, so
        /// speed comes from T or S instead.
        /// </summary>
        float endtime = -1;
        string sound_volume_arg = string.Empty;
        /// <summary>
        /// Set once every animation has stopped. interloop_time then holds the Time.time at which
        /// the next play, or finishing, may happen.
        /// </summary>
        bool all_anims_finished;
        float interloop_time;
        bool align_sound = true;

        bool reset_position;
        bool reset_rotation;
        bool reset_scale;

        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_Anim().Setup(stage, source);
        }
        public override void Init(string cmd_name, string[] args)
        {
            if (cmd_name == "anim0")
            {
                reset_position = true;
                reset_rotation = true;
                reset_scale = true;
            }
            else if (cmd_name.StartsWith("anim0"))
            {
                string pattern = cmd_name.Substring("anim0".Length);
                reset_position = pattern.Contains("p");
                reset_rotation = pattern.Contains("r");
                reset_scale = pattern.Contains("s");
            }
            anim_name = ArgAt(args, 0);
            // "L=0" and negative counts behave like 1, because Update never decrements 0 and
            // finishes on it.
            loops = Mathf.Max(FindIntArg(args, "L", 1), 0);
            speed_arg = FindArg(args, "S");
            time_arg = FindArg(args, "T");
            pause_arg = FindArg(args, "P");
            time_start_arg = FindArg(args, "From");
            string t0_arg = FindArg(args, "T0");            
            float t0_scale = FindFloatArg(args, "T0_scale", 1);
            string t1_arg = FindArg(args, "T1");
            float t1_scale = FindFloatArg(args, "T1_scale", 1);
            // With T1 given, endtime = T0*T0_scale + T1*T1_scale. A missing T0 counts as the
            // current sync time. For example, T0=10 T1=2 gives 12, and "T1=2" alone at SyncTime 5
            // gives 7.
            if (!string.IsNullOrEmpty(t1_arg))
            {
                float currtime = ScenarioPlayer.SyncTime;
                float endtime0 = ParseFloatDefault(t0_arg, currtime / t0_scale) * t0_scale;
                float endtime1 = ParseFloatDefault(t1_arg, (currtime - endtime0) / t1_scale) * t1_scale;
                endtime = endtime0 + endtime1;
            }

            sound_volume_arg = FindArg(args, "V");
            align_sound = FindIntArg(args, "align_sound", 1) != 0;
            // Flags are searched from index 1 so the animation name in position 0 cannot be
            // mistaken for one.
            bool make_silent = ArgsContain(args, "silent", 1);
            bool multi_stage = ArgsContain(args, "async", 1);
            bool stop_anim = ArgsContain(args, "stop", 1);

            // wrapmode
            bool is_wrapmode = true;
            // Loop, pingpong and clampforever never end by themselves, so they also make the stage
            // finish at once. Clamp or once waits for the play to end. Without any mode flag the
            // mode is Default and is_wrapmode is false.
            WrapMode wrapmode = WrapMode.Default;
            if (ArgsContain(args, "loop", 1))
            {
                wrapmode = WrapMode.Loop;
                multi_stage = true;
            }
            else if (ArgsContain(args, "pingpong", 1))
            {
                wrapmode = WrapMode.PingPong;
                multi_stage = true;
            }
            else if (ArgsContain(args, "clamp", 1) || ArgsContain(args, "once", 1))
            {
                wrapmode = WrapMode.Once;
            }
            else if (ArgsContain(args, "clampforever", 1))
            {
                wrapmode = WrapMode.ClampForever;
                multi_stage = true;
            }
            else if (ArgsContain(args, "default", 1))
            {
                wrapmode = WrapMode.Default;
            }
            else
            {
                is_wrapmode = false;
                wrapmode = WrapMode.Default;
            }
            foreach (GameObject obj in GatherObjects<GameObject>())
            {
                AnimBasic anim = AnimBasic.Create(obj, anim_name);
                if (anim == null)
                {
                    continue;
                }
                // "silent" only enables the animation component. Otherwise every component of the
                // object is enabled through ObjectUtils.
                if (make_silent)
                {
                    anim.enabled = true;
                }
                else
                {
                    ObjectUtils.EnableAllComponents(obj, true, false, true, true);
                }
                // "stop" without a mode flag stops the animation. With a mode flag it only changes
                // the wrap mode, and the animation stays listed without being restarted.
                if (stop_anim)
                {
                    if (!is_wrapmode)
                    {
                        anim.Stop();
                    }
                    else
                    {
                        anim.wrapMode = wrapmode;
                        anims.Add(anim);
                    }
                }
                else
                {
                    anim.wrapMode = wrapmode;
                    anims.Add(anim);
                }
            }
            // Resets before the first play so each play starts from a zeroed local pose under a
            // parent that carries the previous pose.
            ResetController();
            if (!stop_anim)
            {
                PlayWithSpeed();
            }
            // Otherwise the stage stays unfinished, and Update waits for all plays and pauses.
            if (multi_stage || stop_anim)
            {
                is_finished = true;
            }
        }
        /// <summary>
        /// Speed sources in order of precedence are the end time, then "T=", then "S=" times
        /// AnimSpeed. For example, L=2 with 2 seconds left gives 1. T=4 gives 0.25. S=2 with
        /// AnimSpeed 0.5 gives 1. Results beyond ±1000 are clamped.
        /// </summary>
        void PlayWithSpeed()
        {
            bool useTime = false;
            float speed = 1;
            if (endtime >= 0)
            {
                float currtime = ScenarioPlayer.SyncTime;
                // The tiny positive floor keeps the division finite and positive when endtime has
                // already passed.
                speed = (float)Mathf.Max(loops, 1) / Mathf.Max(endtime - currtime, 1.4e-43f);
                useTime = true;
            }
            else if (!string.IsNullOrEmpty(time_arg))
            {
                speed = 1 / ParseFloatDefault(time_arg, 1);
                useTime = true;
            }
            else
            {
                speed = ParseFloatDefault(speed_arg, 1) * ScenarioUtils.AnimSpeed;
            }
            if (Mathf.Abs(speed) > 1000)
            {
                speed = 1000 * Mathf.Sign(speed);
            }
            float? start_time = null;
            if (!string.IsNullOrEmpty(time_start_arg))
            {
                // A "From=" value that does not parse starts the animations at time 1.
                start_time = ParseFloatDefault(time_start_arg, 1);
            }
            float max_animation_time = 0;
            for (int i = 0; i < anims.Count; i++)
            {
                AnimBasic anim = anims[i];
                anim.Play(speed, useTime);
                if (start_time.HasValue)
                {
                    anim.time = start_time.Value;
                }
                if (useTime)
                {
                    max_animation_time = Mathf.Max(max_animation_time, Mathf.Abs(1 / speed));
                }
                else
                {
                    max_animation_time = Mathf.Max(max_animation_time, anim.length / Mathf.Abs(speed));
                }
            }
            max_animation_time *= Mathf.Sign(speed);
            float sound_volume = ParseFloatDefault(sound_volume_arg, 1);
        }
        /// <summary>
        /// For each selected part, the parent takes the child's world position or rotation, or its
        /// local scale, and the child is reset to identity. Poses therefore accumulate: a clip that
        /// moves the child +1 in x leaves the parent at +1, and the next loop goes to +2. Objects
        /// without a parent are skipped.
        /// </summary>
        void ResetController()
        {
            if (!reset_position && !reset_rotation && !reset_scale)
            {
                return;
            }

            for (int i = 0; i < anims.Count; i++)
            {
                AnimBasic anim = anims[i];
                Transform anim_tfm = anim.transform;
                Transform container_tfm = anim_tfm.parent;
                if (container_tfm == null)
                {
                    continue;
                }
                if (reset_position)
                {
                    container_tfm.position = anim_tfm.position;
                    anim_tfm.localPosition = Vector3.zero;
                }
                if (reset_rotation)
                {
                    container_tfm.rotation = anim_tfm.rotation;
                    anim_tfm.localRotation = Quaternion.identity;
                }
                if (reset_scale)
                {
                    container_tfm.localScale = anim_tfm.localScale;
                    anim_tfm.localScale = Vector3.one;
                }
            }
        }
        /// <summary>
        /// Polls until no listed animation is playing, then waits "P=" seconds. After that it
        /// applies ResetController and either finishes or starts the next play. For example, L=3
        /// P=0.5 gives three plays with half-second gaps. With no animations, L=1 finishes on the
        /// first Update.
        /// </summary>
        public override void Update()
        {
            if (is_finished)
            {
                return;
            }
            if (!all_anims_finished)
            {
                bool isPlaying = false;

                for (int i = 0; i < anims.Count; i++)
                {
                    AnimBasic anim = anims[i];
                    isPlaying |= anim.isPlaying;
                }
                if (!isPlaying)
                {
                    all_anims_finished = true;
                    interloop_time = Time.time + ParseFloatDefault(pause_arg);
                }
            }
            if (all_anims_finished && Time.time >= interloop_time)
            {
                ResetController();
                if (loops > 0)
                {
                    loops--;
                }
                if (loops == 0)
                {
                    is_finished = true;
                }
                else
                {
                    PlayWithSpeed();
                    all_anims_finished = false;
                }
            }

        }
    }
    /// <summary>
    /// Plays the main object's AudioClip through ScenarioUtils.PlaySound. It takes "V=" volume,
    /// "S=" speed times AnimSpeed or "T=" duration, "From=" start time and a "loop" flag. Without
    /// "sync=" it finishes at once.
    /// </summary>
    [ScenarioStages.Stage("sound")]
    public class Stage_Sound : Stage
    {
        int loop_counter;
        float prev_time;
        float loop_time;
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_Sound().Setup(stage, source);
        }
        AudioSource audio_source;
        float sync_time = -1;
        public override void Init(string cmd_name, string[] args)
        {
            AudioClip clip = MainObject<AudioClip>();
            string filename = ArgAt(args, 0);
            float volume = FindFloatArg(args, "V", 1);
            string speed_arg = FindArg(args, "S");
            string time_arg = FindArg(args, "T");
            string start_arg = FindArg(args, "From");
            string sync_arg = FindArg(args, "sync");
            // Number of clip plays, fractions allowed, to wait for before finishing. For example,
            // sync=2.5 with loop waits through two and a half plays. -1 means no waiting.
            sync_time = ParseFloatDefault(sync_arg, -1);
            bool is_loop = ArgsContain(args, "loop", 1);

            bool useTime = false;
            float speed = 1;
            if (!string.IsNullOrEmpty(time_arg))
            {
                speed = 1 / ParseFloatDefault(time_arg, 1);
                useTime = true;
            }
            else
            {
                speed = ParseFloatDefault(speed_arg, 1);
                speed *= ScenarioUtils.AnimSpeed;
            }
            float? start_time = null;
            if (!string.IsNullOrEmpty(start_arg))
            {
                start_time = ParseFloatDefault(start_arg, 1);
            }
            audio_source = ScenarioUtils.PlaySound(clip, volume);
            if (audio_source != null)
            {
                audio_source.loop = is_loop;
                // With T the pitch becomes clip.length / T. For example, a 3-second clip with T=6
                // plays at pitch 0.5 and lasts 6 seconds.
                audio_source.pitch = useTime ? speed * clip.length : speed;
                if (start_time.HasValue)
                {
                    audio_source.time = start_time.Value;
                }
            }
            // Finishes immediately without a sync target or when nothing is playing, so only
            // "sync=" makes the block wait.
            is_finished = sync_time < 0 || audio_source == null;
        }
        public override void Update()
        {
            if (is_finished)
            {
                return;
            }
            if (audio_source == null)
            {
                is_finished = true;
                return;
            }
            if (!audio_source.isPlaying)
            {
                is_finished = true;
            }
            // Playback position as a fraction of the clip, 0 at the start and 1 at the end.
            float time = audio_source.time / audio_source.clip.length;

            if (!audio_source.loop && time == 1)
            {
                is_finished = true;
            }

            // The fraction falling back means a looping source wrapped around, so one more
            // completed play is counted.
            if(time < prev_time)
            {
                loop_counter++;
            }
            prev_time = time;
            loop_time = loop_counter + time;
            // Publishes the elapsed time in seconds across loops as "[SoundSyncTime]" on the
            // thread's root stage, so other stages can read it.
            scenario_thread.root_stage.SetFloatVar("[SoundSyncTime]", loop_time * audio_source.clip.length);
            if (loop_time > sync_time)
            {
                is_finished = true;
            }
        }
    }
    /// <summary>
    /// Finds a sound under the main camera by name, or by "Audio:" + name. It then hands the found
    /// transform, which may be null, to SoundFader.SetFade with the second argument. The stage
    /// finishes immediately either way.
    /// </summary>
    [ScenarioStages.Stage("soundfade")]
    public class Stage_SoundFade : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_SoundFade().Setup(stage, source);
        }
        public override void Init(string cmd_name, string[] args)
        {
            Camera main_cam = Camera.main;
            if (main_cam == null)
            {
                is_finished = true;
                return;
            }

            string sound_name = ArgAt(args, 0);
            Transform sound_tfm = main_cam.transform.Find(sound_name);
            if (sound_tfm == null)
            {
                sound_tfm = main_cam.transform.Find("Audio:" + sound_name);
            }
            SoundFader.SetFade(sound_tfm, FloatArgAt(args, 1));
            is_finished = true;
        }
    }
    /// <summary>
    /// Without a path, destroys every gathered object of any type. With a path, destroys the child
    /// found at that path under each gathered GameObject. Object.Destroy takes effect at the end of
    /// the frame.
    /// </summary>
    [ScenarioStages.Stage("destroy")]
    public class Stage_Destroy : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_Destroy().Setup(stage, source);
        }
        public override void Init(string cmd_name, string[] args)
        {
            string path = ArgAt(args, 0);
            if (string.IsNullOrEmpty(path))
            {
                foreach (Object obj in GatherObjects<Object>())
                {
                    if (obj != null)
                    {
                        Object.Destroy(obj);
                    }
                }
            }
            else
            {
                foreach (GameObject obj in GatherObjects<GameObject>())
                {
                    Transform tfm = obj.transform.Find(path);
                    if (tfm != null)
                    {
                        Object.Destroy(tfm.gameObject);
                    }
                }
            }
            is_finished = true;
        }
    }
    /// <summary>
    /// Moves every object named by the subentries under the main object, whose include_this is
    /// false so it is not moved itself. A null main object unparents them. SetParent keeps world
    /// positions by default.
    /// </summary>
    [ScenarioStages.Stage("parent", true)]
    public class Stage_Parent : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_Parent().Setup(stage, source);
        }
        public override void Init(string cmd_name, string[] args)
        {
            GameObject container_obj = MainObject<GameObject>();
            Transform container_tfm = null;
            if (container_obj != null)
            {
                container_tfm = container_obj.transform;
            }
            foreach (GameObject gameobj in GatherObjects<GameObject>(false))
            {
                gameobj.transform.SetParent(container_tfm);
            }
            is_finished = true;
        }
    }
    /// <summary>
    /// Stores the main object's parent GameObject, or null, as object variable "{name}". It is
    /// global unless the second argument is 0, in which case it goes into the enclosing block's
    /// object variables.
    /// </summary>
    [ScenarioStages.Stage("getparent", true)]
    public class Stage_GetParent : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_GetParent().Setup(stage, source);
        }
        public override void Init(string cmd_name, string[] args)
        {
            GameObject container_obj = MainObject<GameObject>();
            string var_name = ArgAt(args, 0);
            bool global = IntArgAt(args, 1, 1) != 0;
            Transform container_tfm = container_obj != null ? container_obj.transform : null;
            Transform parent_tfm = container_tfm != null ? container_tfm.parent : null;
            GameObject parent_obj = parent_tfm != null ? parent_tfm.gameObject : null;
            if (global)
            {
                ScenarioPlayer.SetObjVar(var_name, parent_obj, true);
            }
            else
            {
                parent_stage.SetObjVar(var_name, parent_obj, true);
            }
            is_finished = true;
        }
    }
    /// <summary>
    /// Stores the ScenarioPlayer's GameObject as "{name}", globally by default or in the enclosing
    /// block when the second argument is 0.
    /// </summary>
    [ScenarioStages.Stage("getscenario", true)]
    public class Stage_GetScenario : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_GetScenario().Setup(stage, source);
        }
        public override void Init(string cmd_name, string[] args)
        {
            string var_name = ArgAt(args, 0);
            bool global = IntArgAt(args, 1, 1) != 0;
            GameObject scenario_obj = scenario_player.gameObject;

            if (global)
            {
                ScenarioPlayer.SetObjVar(var_name, scenario_obj, true);
            }
            else
            {
                parent_stage.SetObjVar(var_name, scenario_obj, true);
            }
            is_finished = true;
        }
    }

    /// <summary>
    /// Copies the main object once for each object named by the subentries. By default each copy
    /// takes the target's parent and the target is destroyed, so the copy replaces it. With
    /// "children" the copy is placed under the target instead. Mode letters in the first argument:
    /// P, R, S keep pose; N, T, L copy name, tag, layer; A copies animations.
    /// </summary>
    [ScenarioStages.Stage("clone", true)]
    public class Stage_Clone : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_Clone().Setup(stage, source);
        }
        public override void Init(string cmd_name, string[] args)
        {
            string mode_str = ArgAt(args, 0);
            bool keep_position = mode_str.Contains("P");
            bool keep_rotation = mode_str.Contains("R");
            bool keep_scale = mode_str.Contains("S");
            bool keep_name = mode_str.Contains("N");
            bool keep_tag = mode_str.Contains("T");
            bool keep_layer = mode_str.Contains("L");
            bool clone_anim = mode_str.Contains("A");
            bool clone_children = ArgsContain(args, "children");

            List<GameObject> cloned_objs = new List<GameObject>();
            List<string> subentries_data = new List<string>();
            for (int i = 0; i < source.subentries.Count; i++)
            {
                ScenarioEntry entry = source.subentries[i];
                Object obj = entry.obj_data;
                string pure_data = entry.val_data.Trim();

                // Assignment lines keep their raw obj_data and skip variable lookup. After
                // cloning, the assignment runs with the copy as the object. For example, a
                // subentry "{copy} :=" stores the new clone in the global {copy}.
                if (!pure_data.Contains(":="))
                {
                    obj = SubstituteObj(entry);
                }
                int prev_count = cloned_objs.Count;
                foreach (GameObject gameobj in IterateGroup<GameObject>(obj, true))
                {
                    cloned_objs.Add(gameobj);
                }
                // A group target can yield several objects. The entry text is repeated once for
                // each, so subentries_data stays aligned index by index with cloned_objs.
                prev_count = cloned_objs.Count - prev_count;
                for (int j = 0; j < prev_count; j++)
                {
                    subentries_data.Add(pure_data);
                }
            }
            GameObject container_obj = MainObject<GameObject>();
            for (int i = 0; i < cloned_objs.Count; i++)
            {
                GameObject gameobj = cloned_objs[i];
                string pure_data = subentries_data[i];
                // Instantiate names the copy with a "(Clone)" suffix. The name is overwritten next
                // with the target's name under N, or the template's name otherwise.
                GameObject new_obj = (GameObject)Object.Instantiate(container_obj);
                if (keep_name)
                {
                    new_obj.name = gameobj.name;
                }
                else
                {
                    new_obj.name = container_obj.name;
                }
                if (keep_tag)
                {
                    new_obj.tag = gameobj.tag;
                }
                if (keep_layer)
                {
                    new_obj.layer = gameobj.layer;
                }
                // Adds every clip of the target's Animation to the copy, first creating the
                // component with matching settings when the copy has none. An Animator is copied
                // only when the copy lacks one.
                if (clone_anim)
                {
                    Animation new_obj_anim = new_obj.GetComponent<Animation>();
                    Animation obj_anim = gameobj.GetComponent<Animation>();
                    if (obj_anim != null)
                    {
                        if (new_obj_anim == null)
                        {
                            new_obj_anim = new_obj.AddComponent<Animation>();
                            new_obj_anim.animatePhysics = obj_anim.animatePhysics;
                            new_obj_anim.cullingType = obj_anim.cullingType;
                            new_obj_anim.playAutomatically = obj_anim.playAutomatically;
                            new_obj_anim.wrapMode = obj_anim.wrapMode;
                        }
                        foreach (AnimationState state in obj_anim)
                        {
                            new_obj_anim.AddClip(obj_anim[state.name].clip, state.name);
                        }
                    }
                    Animator new_obj_animator = new_obj.GetComponent<Animator>();
                    Animator obj_animator = gameobj.GetComponent<Animator>();
                    if (obj_animator != null && new_obj_animator == null)
                    {
                        new_obj_animator = new_obj.AddComponent<Animator>();
                        new_obj_animator.updateMode = obj_animator.updateMode;
                        new_obj_animator.applyRootMotion = obj_animator.applyRootMotion;
                        new_obj_animator.avatar = obj_animator.avatar;
                        new_obj_animator.bodyPosition = obj_animator.bodyPosition;
                        new_obj_animator.bodyRotation = obj_animator.bodyRotation;
                        new_obj_animator.cullingMode = obj_animator.cullingMode;
                        new_obj_animator.fireEvents = obj_animator.fireEvents;
                        new_obj_animator.rootPosition = obj_animator.rootPosition;
                        new_obj_animator.rootRotation = obj_animator.rootRotation;
                        new_obj_animator.speed = obj_animator.speed;
                    }
                }
                Transform new_obj_tfm = new_obj.transform;
                Transform gameobj_tfm = gameobj.transform;

                if (clone_children)
                {
                    // Setting Transform.parent keeps the world pose. P, R and S then zero the
                    // corresponding local values so the copy sits exactly on the target.
                    new_obj_tfm.parent = gameobj_tfm;

                    if (keep_position)
                    {
                        new_obj_tfm.localPosition = Vector3.zero;
                    }
                    if (keep_rotation)
                    {
                        new_obj_tfm.localRotation = Quaternion.identity;
                    }
                    if (keep_scale)
                    {
                        new_obj_tfm.localScale = Vector3.one;
                    }

                }
                else
                {
                    // The copy becomes a sibling of the target, and P, R and S copy the target's
                    // local pose. Without these letters the copy keeps the template's world pose.
                    new_obj_tfm.parent = gameobj_tfm.parent;
                    if (keep_position)
                    {
                        new_obj_tfm.localPosition = gameobj_tfm.localPosition;
                    }
                    if (keep_rotation)
                    {
                        new_obj_tfm.localRotation = gameobj_tfm.localRotation;
                    }
                    if (keep_scale)
                    {
                        new_obj_tfm.localScale = gameobj_tfm.localScale;
                    }
                    Object.Destroy(gameobj);
                }

                if (!string.IsNullOrEmpty(pure_data))
                {
                    if (pure_data.Contains(":="))
                    {
                        AssignVariable(pure_data, new_obj);
                    }
                }
            }
            is_finished = true;
        }
    }

    /// <summary>
    /// Sets filter options on every GameObjectGroup named by the entry and its subentries.
    /// use_group is false, so the group component itself is returned rather than its children. Only
    /// the options given as name=, tag=, layers=, children=, inverse=, regex= or path= change.
    /// </summary>
    [ScenarioStages.Stage("filter")]
    public class Stage_Filter : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_Filter().Setup(stage, source);
        }
        public override void Init(string cmd_name, string[] args)
        {
            string name = null;
            string tag = null;
            int? layers = null;
            bool? children = null;
            bool? inverse = null;
            bool? regex = null;
            bool? path = null;
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                if (arg.StartsWith("name="))
                {
                    name = arg.Substring("name=".Length);
                }
                else if (arg.StartsWith("tag="))
                {
                    tag = arg.Substring("tag=".Length);
                }
                else if (arg.StartsWith("layers="))
                {
                    string str = arg.Substring("layers=".Length);
                    string[] layer_names = str.Split('+');
                    for (int layer_i = 0; layer_i < layer_names.Length; layer_i++)
                    {
                        // Layers separated by "+" are OR-ed into a bit mask. For example, layer
                        // names at indices 3 and 8 give 8 | 256 = 264.
                        layers = (layers ?? 0) | (1 << (LayerMask.NameToLayer(layer_names[layer_i])));
                    }
                }
                else if (arg.StartsWith("children="))
                {
                    string str = arg.Substring("children=".Length);
                    children = ParseIntDefault(str) != 0;
                }
                else if (arg.StartsWith("inverse="))
                {
                    string str = arg.Substring("inverse=".Length);
                    inverse = ParseIntDefault(str) != 0;
                }
                else if (arg.StartsWith("regex="))
                {
                    string str = arg.Substring("regex=".Length);
                    regex = ParseIntDefault(str) != 0;
                }
                else if (arg.StartsWith("path="))
                {
                    string str = arg.Substring("path=".Length);
                    path = ParseIntDefault(str) != 0;
                }
            }
            foreach (GameObjectGroup group in GatherObjects<GameObjectGroup>(true, true, false))
            {
                if (name != null)
                {
                    group.FilterName = name;
                }
                if (tag != null)
                {
                    group.FilterTag = tag;
                }
                if (layers != null)
                {
                    group.FilterLayers = (int)layers;
                }
                if (children != null)
                {
                    group.FilterChildren = (bool)children;
                }
                if (inverse != null)
                {
                    group.FilterInverse = (bool)inverse;
                }
                if (regex != null)
                {
                    group.FilterRegex = (bool)regex;
                }
                if (path != null)
                {
                    group.FilterPath = (bool)path;
                }
            }
            is_finished = true;
        }
    }
    /// <summary>
    /// Raises an exception with the first argument as its message, or "throw_error" when none is
    /// given. Init never returns normally, so the surrounding Update receives the exception.
    /// </summary>
    [ScenarioStages.Stage("throw_error")]
    public class Stage_Throw_Error : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_Throw_Error().Setup(stage, source);
        }
        public override void Init(string cmd_name, string[] args)
        {
            throw new Exception(ArgAt(args, 0, "throw_error"));
        }
    }

    [ScenarioStages.Stage("animdev")]
    public class Stage_AnimDev : Stage
    {
        /// <summary>
        /// Caches a 0 or 1 from the screen aspect on first read. Portrait screens give 1 when
        /// width/height &gt; 0.74, and landscape screens give 1 when it is &lt; 1.48. For example,
        /// 1024x768 gives 1.33, so 1, and 1920x1080 gives 1.78, so 0. Later screen changes are
        /// ignored.
        /// </summary>
        static int _devIs4_3 = -1;
        public static int devIs4_3
        {
            get
            {
                if (_devIs4_3 >= 0)
                {
                    return _devIs4_3;
                }
                float aspect = (float)Screen.width / Screen.height;
                if (Screen.height > Screen.width)
                {
                    _devIs4_3 = (aspect > 0.74f) ? 1 : 0;
                }
                else
                {
                    _devIs4_3 = (aspect < 1.48f) ? 1 : 0;
                }
                return _devIs4_3;
            }
        }

        Stage_Anim anim;
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_AnimDev().Setup(stage, source);
        }
        /// <summary>
        /// When devIs4_3 is 1, appends a fixed suffix to the animation name. It then delegates
        /// everything to a Stage_Anim that shares this stage's parent and source. Update mirrors
        /// that stage's finished flag.
        /// </summary>
        public override void Init(string cmd_name, string[] args)
        {
            if (args == null)
            {
                return;
            }
            if (devIs4_3 == 1 && args.Length > 0)
            {
                args[0] += "_ipad";
            }
            anim = (Stage_Anim)Stage_Anim.Create(parent_stage, source);
            anim.Init("anim", args);
        }
        public override void OnGUI()
        {
        }
        public override void Update()
        {
            anim.Update();
            is_finished = anim.is_finished;
        }
    }
    /// <summary>
    /// Adds each named component type that the object lacks. Names are resolved with Type.GetType,
    /// case-sensitive and without throwing, so they must be resolvable from this assembly, which
    /// may require namespace or assembly qualification. Unresolved names are skipped.
    /// </summary>
    [ScenarioStages.Stage("components_add")]
    public class Stage_Components_Add : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_Components_Add().Setup(stage, source);
        }
        public override void Init(string cmd_name, string[] args)
        {
            foreach (GameObject gameobj in GatherObjects<GameObject>())
            {
                for (int i = 0; i < args.Length; i++)
                {
                    string component_name = args[i];
                    Component component = gameobj.GetComponent(component_name);
                    if (component != null)
                    {
                        continue;
                    }
                    Type component_type = Type.GetType(component_name, false, false);
                    if (component_type != null)
                    {
                        gameobj.AddComponent(component_type);
                    }
                }
            }
            is_finished = true;
        }
    }
    /// <summary>
    /// GetComponent returns only the first match, so each argument removes at most one component of
    /// that name per object.
    /// </summary>
    [ScenarioStages.Stage("components_remove")]
    public class Stage_Components_Remove : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_Components_Remove().Setup(stage, source);
        }
        public override void Init(string cmd_name, string[] args)
        {
            foreach (GameObject gameobj in GatherObjects<GameObject>())
            {
                for (int i = 0; i < args.Length; i++)
                {
                    string component_name = args[i];
                    Component component = gameobj.GetComponent(component_name);
                    if (component == null)
                    {
                        continue;
                    }
                    Object.Destroy(component);
                }
            }
            is_finished = true;
        }
    }
    /// <summary>
    /// "components_enable" ends with "enable" and turns the components on. "components_disable"
    /// does not end with "enable", so it turns them off.
    /// </summary>
    [ScenarioStages.Stage("components_enable")]
    [ScenarioStages.Stage("components_disable")]
    public class Stage_Components_Enable : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_Components_Enable().Setup(stage, source);
        }
        public override void Init(string cmd_name, string[] args)
        {
            bool enable = cmd_name.EndsWith("enable");
            foreach (GameObject gameobj in GatherObjects<GameObject>())
            {
                for (int i = 0; i < args.Length; i++)
                {
                    string component_name = args[i];
                    Component component = gameobj.GetComponent(component_name);
                    if (component == null)
                    {
                        continue;
                    }
                    component.SetComponentEnabled(enable);
                }
            }
            is_finished = true;
        }
    }

    /// <summary>
    /// On a frame where button 0 went down, casts a ray from the pointer through the main camera,
    /// or through the camera object in "cam=". Each matching entry sets a bracketed global bool,
    /// "[touch]" by default or "[name]" from "var=". Every such variable is first set false once
    /// per run.
    /// </summary>
    [ScenarioStages.Stage("touch", true)]
    public class Stage_Touch : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_Touch().Setup(stage, source);
        }
        public override void Init(string cmd_name, string[] args)
        {
            Camera cam = Camera.main;
            string cam_obj_name = FindArg(args, "cam", null);
            if (!string.IsNullOrEmpty(cam_obj_name))
            {
                GameObject obj = ScenarioPlayer.GetObjVar(cam_obj_name, null, true) as GameObject;
                // A local object variable of the same name overrides the global one.
                obj = GetObjVar(cam_obj_name, obj, true) as GameObject;
                if (obj != null)
                {
                    Camera obj_cam = obj.GetComponent<Camera>();
                    if (obj_cam != null)
                    {
                        cam = obj_cam;
                    }
                }
            }
            Ray ray = cam.ScreenPointToRay(InputMT.mousePosition);
            float ray_distance = cam.farClipPlane - cam.nearClipPlane;
            HashSet<string> var_set = new HashSet<string>();
            string var_name_global = FindArg(args, "var", "touch");

            bool collision_all = ArgsContain(args, "all");
            float alpha = FindFloatArg(args, "alpha", -1);
            ScenarioPlayer.SetBoolVar(var_name_global, false, true);
            var_set.Add(var_name_global);
            DetectTouch_Entry(source, alpha, ray, ray_distance, var_name_global, collision_all);
            for (int i = 0; i < source.subentries.Count; i++)
            {
                ScenarioEntry entry = source.subentries[i];
                string val_data = entry.val_data;
                // Each subentry reads its own var=, all and alpha= from its raw, unsubstituted
                // text. Its result variable defaults to the stage's own.
                args = val_data.Split(Stage_Nested.delimiters, StringSplitOptions.RemoveEmptyEntries);
                string var_name = FindArg(args, "var", var_name_global);
                collision_all = ArgsContain(args, "all");
                alpha = FindFloatArg(args, "alpha", -1);
                if (!var_set.Contains(var_name))
                {
                    ScenarioPlayer.SetBoolVar(var_name, false, true);
                    var_set.Add(var_name);
                }
                DetectTouch_Entry(entry, alpha, ray, ray_distance, var_name, collision_all);
            }
            is_finished = true;
        }
        /// <summary>
        /// Does nothing unless button 0 went down this frame. An entry without a GameObject counts
        /// any press as a hit, and a group is tested member by member.
        /// </summary>
        void DetectTouch_Entry(ScenarioEntry entry, float alpha, Ray ray, float distance, string var_name, bool recursive)
        {
            if (!InputMT.GetMouseButtonDown(0))
            {
                return;
            }
            GameObject gameobj = SubstituteObj(entry) as GameObject;
            if (gameobj == null)
            {
                ScenarioPlayer.SetBoolVar(var_name, true, true);
                return;
            }
            foreach (GameObject subgroup_gameObj in IterateGroup<GameObject>(gameobj))
            {
                DetectTouch(subgroup_gameObj, alpha, ray, distance, var_name, recursive);
            }
        }
        /// <summary>
        /// Default bounds passed to ObjectUtils.DetectSpriteCollision by the ray overload.
        /// </summary>
        static Bounds dummy_bounds = default(Bounds);
        /// <summary>
        /// Marks var_name true when the sprite collision test, without a ray, hits the object or,
        /// when recursive, any descendant.
        /// </summary>
        public static void DetectTouch(GameObject obj, float alpha, string var_name, bool recursive)
        {
            if (obj == null)
            {
                return;
            }
            if (DetectTouch(obj.transform, alpha, recursive))
            {
                ScenarioPlayer.SetBoolVar(var_name, true, true);
            }
        }
        /// <summary>
        /// Depth-first test of the transform and then, if recursive, its children. It stops at the
        /// first hit.
        /// </summary>
        public static bool DetectTouch(Transform tfm, float alpha, bool recursive)
        {
            if (ObjectUtils.DetectSpriteCollision(tfm, alpha))
            {
                return true;
            }
            if (recursive)
            {
                for (int i = 0; i < tfm.childCount; i++)
                {
                    if (DetectTouch(tfm.GetChild(i), alpha, recursive))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Ray-based version used by DetectTouch_Entry. It sets the variable only on a hit and
        /// never clears it.
        /// </summary>
        public static void DetectTouch(GameObject obj, float alpha, Ray ray, float distance, string var_name, bool recursive)
        {
            if (obj == null)
            {
                return;
            }
            if (DetectTouch(obj.transform, alpha, ray, distance, recursive))
            {
                ScenarioPlayer.SetBoolVar(var_name, true, true);
            }
        }
        /// <summary>
        /// Same depth-first search as the ray-less overload, with ray, distance and dummy_bounds
        /// passed to each test.
        /// </summary>
        public static bool DetectTouch(Transform tfm, float alpha, Ray ray, float distance, bool recursive)
        {
            if (ObjectUtils.DetectSpriteCollision(tfm, alpha, ray, distance, dummy_bounds))
            {
                return true;
            }
            if (recursive)
            {
                for (int i = 0; i < tfm.childCount; i++)
                {
                    if (DetectTouch(tfm.GetChild(i), alpha, ray, distance, recursive))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Runs a drawing step on the ContourDrawable components of gathered objects while overriding
    /// global ContourAnalyzisSettings values, restoring them afterwards. Steps added by successive
    /// "draw" commands form a static sequence with a current index. When the index changes, Update
    /// blends the main camera toward the current step.
    /// </summary>
    [ScenarioStages.Stage("draw")]
    public class Stage_Draw : Stage
    {
        /// <summary>
        /// Settings values saved by Init before overriding them, and written back by
        /// RevertGlobalChanges.
        /// </summary>
        static float ZoneFadeDuration;
        static float DelayBeforeAccept;
        static float MarkerScale;
        static float EraserScale;
        static bool NonstopCompletenessCalculations;
        static float SufficientCompleteness;
        static int MarkerBrushPresetID;
        static int EraserBrushPresetID;
        /// <summary>
        /// One step of the sequence: the drawables collected from one "draw" command. Its aggregate
        /// properties skip destroyed and inactive drawables.
        /// </summary>
        class DrawEntry
        {
            /// <summary>
            /// Makes AutoWin act only once per entry.
            /// </summary>
            bool autowin_requested;
            public List<ContourDrawable> drawables = new List<ContourDrawable>();
            public float MarkerScale = 1;
            public float EraserScale = 1;
            public Vector2 cam_offset = Vector2.zero;
            /// <summary>
            /// Skips objects without a ContourDrawable and drawables whose LoadedUserData is set.
            /// cam_offset stores the starting screen-rect centre relative to screen centre, in
            /// fractions. For example, a centre of (1440, 540) on 1920x1080 gives (0.25, 0).
            /// </summary>
            public DrawEntry(IEnumerable<GameObject> objs, bool abs_size = false)
            {
                foreach (GameObject obj in objs)
                {
                    ContourDrawable drawable = obj.GetComponent<ContourDrawable>();
                    if (drawable == null)
                    {
                        continue;
                    }
                    if (drawable.LoadedUserData)
                    {
                        continue;
                    }
                    drawable.IgnoreContourRadius = abs_size;
                    drawables.Add(drawable);
                }
                Vector2 screen_size = new Vector2(Screen.width, Screen.height);

                cam_offset = screen_rect.center.Div(screen_size) - Vector2.one * 0.5f;
            }
            public bool is_empty
            {
                get
                {
                    return drawables.Count == 0;
                }
            }
            /// <summary>
            /// True after Begin activated at least one drawable, false after End.
            /// </summary>
            public bool is_active
            {
                get;
                private set;
            }
            /// <summary>
            /// True only when every active drawable is complete. With no active drawables it is
            /// also true.
            /// </summary>
            public bool all_complete
            {
                get
                {
                    bool value = true;
                    foreach (ContourDrawable drawable in drawables)
                    {
                        if (drawable == null)
                        {
                            continue;
                        }
                        if (!drawable.gameObject.activeInHierarchy)
                        {
                            continue;
                        }
                        value &= drawable.IsComplete;
                    }
                    return value;
                }
            }
            public bool completeness_is_calculated
            {
                get
                {
                    bool value = true;
                    foreach (ContourDrawable drawable in drawables)
                    {
                        if (drawable == null)
                        {
                            continue;
                        }
                        if (!drawable.gameObject.activeInHierarchy)
                        {
                            continue;
                        }
                        value &= drawable.CompletenessIsCalculated;
                    }
                    return value;
                }
            }
            public bool next_on_complete
            {
                get
                {
                    bool value = true;
                    foreach (ContourDrawable drawable in drawables)
                    {
                        if (drawable == null)
                        {
                            continue;
                        }
                        if (!drawable.gameObject.activeInHierarchy)
                        {
                            continue;
                        }
                        value &= drawable.NextOnComplete;
                    }
                    return value;
                }
            }

            /// <summary>
            /// Minimum completeness over active drawables. One without a template counts as 1, and
            /// one whose completeness is not yet calculated counts as 0. For example, 0.8 and 0.6
            /// give 0.6.
            /// </summary>
            public float total_completeness
            {
                get
                {
                    float value = 1.0f;
                    foreach (ContourDrawable drawable in drawables)
                    {
                        if (drawable == null)
                        {
                            continue;
                        }
                        if (!drawable.gameObject.activeInHierarchy)
                        {
                            continue;
                        }
                        float drawable_completeness = drawable.Completeness;
                        if (!drawable.HasTemplate)
                        {
                            drawable_completeness = 1;
                        }
                        else if (!drawable.CompletenessIsCalculated)
                        {
                            drawable_completeness = 0;
                        }
                        value = Mathf.Min(value, drawable_completeness);
                    }
                    return value;
                }
            }
            /// <summary>
            /// Like total_completeness but takes the current value even before calculation is done.
            /// NextIsPossible uses it for a live check.
            /// </summary>
            public float volatile_completeness
            {
                get
                {
                    float value = 1.0f;
                    foreach (ContourDrawable drawable in drawables)
                    {
                        if (drawable == null)
                        {
                            continue;
                        }
                        if (!drawable.gameObject.activeInHierarchy)
                        {
                            continue;
                        }
                        float drawable_completeness = drawable.Completeness;
                        if (!drawable.HasTemplate)
                        {
                            drawable_completeness = 1;
                        }
                        value = Mathf.Min(value, drawable_completeness);
                    }
                    return value;
                }
            }
            /// <summary>
            /// True when any active drawable is still live or has drawing enabled. Update waits for
            /// this to turn false before allowing the stage to finish.
            /// </summary>
            public bool is_drawing
            {
                get
                {
                    bool value = false;
                    foreach (ContourDrawable drawable in drawables)
                    {
                        if (drawable == null)
                        {
                            continue;
                        }
                        if (!drawable.gameObject.activeInHierarchy)
                        {
                            continue;
                        }
                        value |= drawable.IsLiving || drawable.DrawingEnabled;
                    }
                    return value;
                }
            }
            public bool drawing_enabled
            {
                get
                {
                    bool value = false;
                    foreach (ContourDrawable drawable in drawables)
                    {
                        if (drawable == null)
                        {
                            continue;
                        }
                        if (!drawable.gameObject.activeInHierarchy)
                        {
                            continue;
                        }
                        value |= drawable.DrawingEnabled;
                    }
                    return value;
                }
            }
            /// <summary>
            /// True while any active drawable's FadeAlpha lies strictly between 0 and 1.
            /// </summary>
            public bool is_transitionary_state
            {
                get
                {
                    bool value = false;
                    foreach (ContourDrawable drawable in drawables)
                    {
                        if (drawable == null)
                        {
                            continue;
                        }
                        if (!drawable.gameObject.activeInHierarchy)
                        {
                            continue;
                        }
                        value |= drawable.FadeAlpha > 0 && drawable.FadeAlpha < 1;
                    }
                    return value;
                }
            }
            /// <summary>
            /// True only when every active drawable has fully faded in, with FadeAlpha at least 1.
            /// </summary>
            public bool is_painting_state
            {
                get
                {
                    bool value = true;
                    foreach (ContourDrawable drawable in drawables)
                    {
                        if (drawable == null)
                        {
                            continue;
                        }
                        if (!drawable.gameObject.activeInHierarchy)
                        {
                            continue;
                        }
                        value &= drawable.FadeAlpha >= 1;
                    }
                    return value;
                }
            }
            /// <summary>
            /// Screen-space box around the drawing-zone corners of active drawables that have a
            /// mesh, projected through the main camera. The first qualifying drawable starts the
            /// box at its first corner. With none, a zero-size rectangle at the screen centre is
            /// returned.
            /// </summary>
            public Rect screen_rect
            {
                get
                {
                    Rect rect = new Rect(Screen.width * 0.5f, Screen.height * 0.5f, 0, 0);
                    bool first = false;
                    Camera cam = Camera.main;
                    foreach (ContourDrawable drawable in drawables)
                    {
                        if (drawable == null)
                        {
                            continue;
                        }
                        if (!drawable.gameObject.activeInHierarchy)
                        {
                            continue;
                        }
                        if (!drawable.HasMesh)
                        {
                            continue;
                        }

                        Matrix4x4 fieldMat = drawable.transform.localToWorldMatrix;

                        Rect fieldRect = drawable.DrawingZoneBounds.ToRect();
                        Vector3 v0 = fieldMat.MultiplyPoint3x4(fieldRect.vertex(0, 0).To3D());
                        Vector3 v1 = fieldMat.MultiplyPoint3x4(fieldRect.vertex(1, 0).To3D());
                        Vector3 v2 = fieldMat.MultiplyPoint3x4(fieldRect.vertex(0, 1).To3D());
                        Vector3 v3 = fieldMat.MultiplyPoint3x4(fieldRect.vertex(1, 1).To3D());
                        v0 = cam.WorldToScreenPoint(v0);
                        v1 = cam.WorldToScreenPoint(v1);
                        v2 = cam.WorldToScreenPoint(v2);
                        v3 = cam.WorldToScreenPoint(v3);

                        if (first)
                        {
                            rect = rect.Encapsulate(v0.To2D());
                        }
                        else
                        {
                            first = true;
                            rect = new Rect(v0.x, v0.y, 0, 0);
                        }
                        rect = rect.Encapsulate(v1.To2D());
                        rect = rect.Encapsulate(v2.To2D());
                        rect = rect.Encapsulate(v3.To2D());
                    }
                    return rect;
                }
            }
            /// <summary>
            /// Target orthographic size taken from the first active drawable. It is 1 when none is
            /// active.
            /// </summary>
            public float camera_size
            {
                get
                {
                    foreach (ContourDrawable drawable in drawables)
                    {
                        if (drawable == null)
                        {
                            continue;
                        }
                        if (!drawable.gameObject.activeInHierarchy)
                        {
                            continue;
                        }
                        return drawable.CameraSize * drawable.PixelSize;
                    }
                    return 1;
                }
            }
            /// <summary>
            /// Camera target from the first active drawable, as its position plus CameraDiff. It
            /// falls back to the main camera's position.
            /// </summary>
            public Vector3 camera_pos
            {
                get
                {
                    foreach (ContourDrawable drawable in drawables)
                    {
                        if (drawable == null)
                        {
                            continue;
                        }
                        if (!drawable.gameObject.activeInHierarchy)
                        {
                            continue;
                        }
                        return drawable.transform.position + drawable.CameraDiff;
                    }
                    return Camera.main.transform.position;
                }
            }
            /// <summary>
            /// Enables components and drawing on the active drawables and disables their Looker,
            /// saving its enabled state for End. It returns without becoming active when nothing
            /// was activated. Then it applies this entry's marker and eraser scales, whose
            /// MarkerScale and EraserScale fields shadow the outer statics. Finally it places the
            /// emulated mouse at the first drawable's zone centre.
            /// </summary>
            public void Begin(bool force = false)
            {
                if (is_empty)
                {
                    return;
                }
                if (!force && is_active)
                {
                    return;
                }
                int drawables_activated = 0;
                for (int i = 0; i < drawables.Count; i++)
                {
                    ContourDrawable drawable = drawables[i];
                    if (drawable == null)
                    {
                        continue;
                    }
                    if (!drawable.gameObject.activeInHierarchy)
                    {
                        continue;
                    }
                    drawables_activated++;
                    ObjectUtils.EnableAllComponents(drawable.gameObject, true);
                    drawable.DrawingEnabled = true;
                    Looker looker = drawable.GetComponent<Looker>();
                    if (looker != null)
                    {
                        drawable.LookerStateSave = looker.enabled;
                        looker.enabled = false;
                    }
                    else
                    {
                        drawable.LookerStateSave = false;
                    }
                }
                if (drawables_activated == 0)
                {
                    return;
                }
                ContourAnalyzisSettings.Instance.MarkerScale = MarkerScale;
                ContourAnalyzisSettings.Instance.EraserScale = EraserScale;
                MouseEmulator mouse = MouseEmulator.Instance;
                ContourDrawable first = drawables.Find(d => d != null);
                Vector3 start_pos = first.DrawingZoneBounds.center;
                start_pos = first.transform.TransformPoint(start_pos);
                mouse.SetPos(start_pos);
                is_active = true;
            }
            /// <summary>
            /// Disables drawing on every non-null drawable, including inactive ones, sets their
            /// fade direction and restores their Looker state. SequenceIndex passes 1 when moving
            /// forward and -1 when moving back.
            /// </summary>
            public void End(bool force = false, int fade_direction = 0)
            {
                if (is_empty)
                {
                    return;
                }
                if (!force && !is_active)
                {
                    return;
                }

                for (int i = 0; i < drawables.Count; i++)
                {
                    ContourDrawable drawable = drawables[i];
                    if (drawable == null)
                    {
                        continue;
                    }
                    drawable.DrawingEnabled = false;
                    drawable.FadeDirection = fade_direction;
                    Looker looker = drawable.GetComponent<Looker>();
                    if (looker != null)
                    {
                        looker.enabled = drawable.LookerStateSave;
                    }
                }
                is_active = false;
            }
            public void AutoWin()
            {
                if (autowin_requested)
                {
                    return;
                }
                autowin_requested = true;
                for (int i = 0; i < drawables.Count; i++)
                {
                    ContourDrawable drawable = drawables[i];
                    if (drawable == null)
                    {
                        continue;
                    }
                    if (!drawable.gameObject.activeInHierarchy)
                    {
                        continue;
                    }
                    drawable.AutoWin();
                }
            }
            public void Reset()
            {
                for (int i = 0; i < drawables.Count; i++)
                {
                    ContourDrawable drawable = drawables[i];
                    if (drawable == null)
                    {
                        continue;
                    }
                    if (!drawable.gameObject.activeInHierarchy)
                    {
                        continue;
                    }
                    drawable.Reset();
                }
            }
        }

        /// <summary>
        /// Static, so every "draw" stage appends to and reads from one shared sequence until it is
        /// cleared or a level loads.
        /// </summary>
        static List<DrawEntry> draw_sequence = new List<DrawEntry>();

        /// <summary>
        /// The index this instance last reacted to. A difference in Update starts a new camera
        /// blend.
        /// </summary>
        int cached_index = -1;
        /// <summary>
        /// True while a sequence-mode or auto draw stage is running. NextSequence, PrevSequence and
        /// the two possibility checks are inert otherwise.
        /// </summary>
        static bool currently_drawing = false;
        /// <summary>
        /// Set when something asked to move past the last step. Update consumes it when deciding
        /// whether the last step may end.
        /// </summary>
        static bool go_further = false;
        static DrawEntry CurrentEntry
        {
            get
            {
                if (SequenceIndex < 0 || SequenceIndex >= SequenceCount)
                {
                    return null;
                }
                return draw_sequence[SequenceIndex];
            }
        }
        /// <summary>
        /// Makes every drawable undrawable before forgetting the entries, then sets the index to
        /// -1.
        /// </summary>
        public static void ClearSequence()
        {
            MakeUndrawable();

            draw_sequence.Clear();
            sequence_index = -1;
        }
        public static int SequenceCount
        {
            get
            {
                return draw_sequence.Count;
            }
        }
        static int sequence_index = -1;
        public static int SequenceIndex
        {
            get
            {
                return sequence_index;
            }
            // Clamps the requested index into range and records an overrun in go_further. An
            // unchanged index does nothing. Otherwise the old entry ends, fading in the direction
            // of travel, and the new one begins. For example, with 3 steps at index 2, asking for
            // 3 sets go_further and changes nothing else.
            private set
            {
                go_further = value >= SequenceCount;
                value = Mathf.Clamp(value, 0, SequenceCount - 1);
                if (value == sequence_index)
                {
                    return;
                }
                if (sequence_index >= 0 && sequence_index < SequenceCount)
                {
                    int fade_direction = 1;
                    if (value < sequence_index)
                    {
                        fade_direction = -1;
                    }
                    draw_sequence[sequence_index].End(false, fade_direction);
                }
                sequence_index = value;
                draw_sequence[sequence_index].Begin();
            }
        }
        /// <summary>
        /// Advances while the current step's total completeness reaches RequiredCompleteness. It
        /// stops at a step that became active, or at the last one. A step without active drawables
        /// reports completeness 1, so it is skipped.
        /// </summary>
        public static void NextSequence()
        {
            if (!currently_drawing)
            {
                return;
            }
            ContourAnalyzisSettings analyzis_settings = ContourAnalyzisSettings.Instance;
            if (analyzis_settings == null)
            {
                return;
            }
            while (true)
            {
                if (draw_sequence[SequenceIndex].total_completeness < analyzis_settings.RequiredCompleteness)
                {
                    break;
                }
                SequenceIndex++;
                if (draw_sequence[SequenceIndex].is_active)
                {
                    break;
                }
                if (SequenceIndex == SequenceCount - 1)
                {
                    break;
                }
            }
        }
        /// <summary>
        /// Steps back until a step is active. When it reaches step 0, NextSequence moves forward
        /// again to the nearest active step.
        /// </summary>
        public static void PrevSequence()
        {
            if (!currently_drawing)
            {
                return;
            }
            while (true)
            {
                SequenceIndex--;
                if (draw_sequence[SequenceIndex].is_active)
                {
                    break;
                }
                if (SequenceIndex == 0)
                {
                    NextSequence();
                    break;
                }
            }
        }
        public static void MakeUndrawable()
        {
            foreach (DrawEntry entry in draw_sequence)
            {
                foreach (ContourDrawable drawable in entry.drawables)
                {
                    if (drawable == null)
                    {
                        continue;
                    }
                    drawable.MakeUndrawable();
                }
            }
        }
        /// <summary>
        /// Forbids advancing when not drawing, when "final" is set on the last step, or while live
        /// completeness is at or below the requirement. Note that NextSequence itself only requires
        /// strictly reaching it.
        /// </summary>
        public static bool NextIsPossible
        {
            get
            {
                if (!currently_drawing)
                {
                    return false;
                }
                ContourAnalyzisSettings analyzis_settings = ContourAnalyzisSettings.Instance;
                if (analyzis_settings == null)
                {
                    return false;
                }

                if (flag_final && SequenceIndex >= SequenceCount - 1)
                {
                    return false;
                }

                if (CurrentEntry != null && CurrentEntry.volatile_completeness <= analyzis_settings.RequiredCompleteness)
                {
                    return false;
                }
                return true;
            }
        }
        public static bool PrevIsPossible
        {
            get
            {
                if (!currently_drawing)
                {
                    return false;
                }
                ContourAnalyzisSettings analyzis_settings = ContourAnalyzisSettings.Instance;
                if (analyzis_settings == null)
                {
                    return false;
                }

                if (SequenceIndex == 0)
                {
                    return false;
                }
                return true;
            }
        }
        /// <summary>
        /// True while any step is fading, or while the current step is not fully faded in.
        /// </summary>
        public static bool IsTransitionaryState
        {
            get
            {
                foreach (DrawEntry entry in draw_sequence)
                {
                    if (entry.is_transitionary_state)
                    {
                        return true;
                    }
                }
                if (CurrentEntry != null && !CurrentEntry.is_painting_state)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Set true whenever Init begins or adds an entry. Nothing in these stages sets it back to
        /// false.
        /// </summary>
        public static bool trigger_random_color = false;

        /// <summary>
        /// Records that the settings were overridden and must be restored with the saved values.
        /// </summary>
        static bool were_global_changes = false;
        static void RevertGlobalChanges()
        {
            ContourAnalyzisSettings analyzis_settings = ContourAnalyzisSettings.Instance;
            analyzis_settings.ZoneFadeDuration = ZoneFadeDuration;
            analyzis_settings.DelayBeforeAccept = DelayBeforeAccept;
            analyzis_settings.MarkerScale = MarkerScale;
            analyzis_settings.EraserScale = EraserScale;
            analyzis_settings.NonstopCompletenessCalculations = NonstopCompletenessCalculations;
            analyzis_settings.SufficientCompleteness = SufficientCompleteness;
            analyzis_settings.MarkerBrushPresetID = MarkerBrushPresetID;
            analyzis_settings.EraserBrushPresetID = EraserBrushPresetID;
        }
        /// <summary>
        /// Forgets all sequence state without ending entries. It also runs as this stage's
        /// level-load hook and at the end of ForceEndDraw.
        /// </summary>
        public static void OnLevelWasLoaded()
        {
            currently_drawing = false;
            draw_sequence = new List<Stage_Draw.DrawEntry>();
            go_further = false;
            sequence_index = -1;
            were_global_changes = false;
            flag_final = false;
        }

        /// <summary>
        /// With reset, erases the current step's drawing. Without it, clears the whole sequence. In
        /// both cases it restores overridden settings and then clears all static state.
        /// </summary>
        public static void ForceEndDraw(bool reset)
        {
            if (reset)
            {
                if (CurrentEntry != null)
                {
                    CurrentEntry.Reset();
                }
            }
            else
            {
                ClearSequence();
            }
            if (were_global_changes)
            {
                RevertGlobalChanges();
            }
            OnLevelWasLoaded();
        }

        /// <summary>
        /// Static, so the "final" flag of the latest "draw" command applies to the shared sequence.
        /// </summary>
        static bool flag_final = false;

        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_Draw().Setup(stage, source);
        }
        /// <summary>
        /// In auto mode the entry begins in Init and ends on the first Update, finishing the stage.
        /// </summary>
        bool flag_auto;
        DrawEntry auto_draw_entry;
        /// <summary>
        /// Positional scale and scale2 multiply the marker and eraser scales, and accuracy
        /// multiplies SufficientCompleteness. Optional brush presets and nonstop flag are also
        /// read. The flags abs, reset, begin, end, final and auto pick the mode. R, G, B, A and H,
        /// S, V set a marker colour channel, and the "+" forms add to it.
        /// </summary>
        public override void Init(string cmd_name, string[] args)
        {
            ContourAnalyzisSettings analyzis_settings = ContourAnalyzisSettings.Instance;

            float scale = FloatArgAt(args, 0, 1);
            float scale2 = FloatArgAt(args, 1, 1);

            float accuracy = FindFloatArg(args, "accuracy", 1);
            int marker_brush = FindIntArg(args, "marker_brush", analyzis_settings.MarkerBrushPresetID);
            int eraser_brush = FindIntArg(args, "eraser_brush", analyzis_settings.EraserBrushPresetID);
            bool nonstop = analyzis_settings.NonstopCompletenessCalculations ? true : false;
            nonstop = FindIntArg(args, "nonstop", nonstop ? 1 : 0) != 0;
            bool abs_size = ArgsContain(args, "abs");
            bool reset = FindIntArg(args, "reset") != 0;
            bool begin = ArgsContain(args, "begin");
            bool end = ArgsContain(args, "end");
            flag_final = ArgsContain(args, "final");
            flag_auto = ArgsContain(args, "auto");
            string red = FindArg(args, "R", null);
            string red_mod = FindArg(args, "R+", null);
            string green = FindArg(args, "G", null);
            string green_mod = FindArg(args, "G+", null);
            string blue = FindArg(args, "B", null);
            string blue_mod = FindArg(args, "B+", null);
            string alpha = FindArg(args, "A", null);
            string alpha_mod = FindArg(args, "A+", null);
            string hue = FindArg(args, "H", null);
            string hue_mod = FindArg(args, "H+", null);
            string sat = FindArg(args, "S", null);
            string sat_mod = FindArg(args, "S+", null);
            string val = FindArg(args, "V", null);
            string val_mod = FindArg(args, "V+", null);
            DrawEntry entry = new DrawEntry(GatherObjects<GameObject>(true, true, true), abs_size);

            // The saved values are read from whatever the settings hold at this moment, and then
            // overridden. For example, saved MarkerScale 2 with scale 1.5 sets 3.
            if (!end && !entry.is_empty)
            {
                ZoneFadeDuration = analyzis_settings.ZoneFadeDuration;
                DelayBeforeAccept = analyzis_settings.DelayBeforeAccept;
                MarkerScale = analyzis_settings.MarkerScale;
                EraserScale = analyzis_settings.EraserScale;
                NonstopCompletenessCalculations = analyzis_settings.NonstopCompletenessCalculations;
                SufficientCompleteness = analyzis_settings.SufficientCompleteness;
                MarkerBrushPresetID = analyzis_settings.MarkerBrushPresetID;
                EraserBrushPresetID = analyzis_settings.EraserBrushPresetID;
                analyzis_settings.MarkerScale = MarkerScale * scale;
                analyzis_settings.EraserScale = EraserScale * scale2;
                analyzis_settings.NonstopCompletenessCalculations = nonstop;
                analyzis_settings.SufficientCompleteness = SufficientCompleteness * accuracy;
                analyzis_settings.MarkerBrushPresetID = marker_brush;
                analyzis_settings.EraserBrushPresetID = eraser_brush;
                were_global_changes = true;
            }
            else if (were_global_changes)
            {
                RevertGlobalChanges();
            }

            // The entry remembers the effective scales so Begin can apply them again later.
            entry.MarkerScale = analyzis_settings.MarkerScale;
            entry.EraserScale = analyzis_settings.EraserScale;

            if (!entry.is_empty)
            {
                // "[enddraw]" is set by Stage_EndDraw. The first non-empty draw after it starts a
                // fresh sequence and clears the flag.
                if (ScenarioPlayer.GetBoolVar("[enddraw]", false))
                {
                    ClearSequence();
                    sequence_index = -1;
                    ScenarioPlayer.SetBoolVar("[enddraw]", false);
                }

                if (reset)
                {
                    entry.Reset();
                }
                if (flag_auto)
                {
                    auto_draw_entry = entry;
                    entry.Begin();
                    trigger_random_color = true;
                }
                else if (begin && !end)
                {
                    entry.Begin();
                    trigger_random_color = true;
                }
                else if (!begin && end)
                {
                    entry.End(true);
                }
                else
                {
                    draw_sequence.Add(entry);
                    SequenceIndex = SequenceCount - 1;
                    cached_index = SequenceIndex;

                    trigger_random_color = true;

                    cached_camera_pos = Camera.main.transform.position;
                    cached_camera_size = Camera.main.orthographicSize;
                    time_since_index_change = Time.time;
                    starting_pos = cached_camera_pos;
                    starting_size = cached_camera_size;
                    target_pos = cached_camera_pos;
                    target_size = cached_camera_size;

                    splin = new SplineInterpolator(SplineType.Hermite);
                }
            }

            // Absolute channel values apply before offsets. For example, red 0.2 with "R+=0.3"
            // gives 0.5. HSV edits follow on the result, which is sanitised and stored as a
            // Color32.
            Color marker_color = analyzis_settings.MarkerColor;
            if (red != null)
            {
                marker_color.r = ParseFloatDefault(red, marker_color.r);
            }
            if (red_mod != null)
            {
                marker_color.r += ParseFloatDefault(red_mod);
            }
            if (green != null)
            {
                marker_color.g = ParseFloatDefault(green, marker_color.g);
            }
            if (green_mod != null)
            {
                marker_color.g += ParseFloatDefault(green_mod);
            }
            if (blue != null)
            {
                marker_color.b = ParseFloatDefault(blue, marker_color.b);
            }
            if (blue_mod != null)
            {
                marker_color.b += ParseFloatDefault(blue_mod);
            }
            if (alpha != null)
            {
                marker_color.a = ParseFloatDefault(alpha, marker_color.a);
            }
            if (alpha_mod != null)
            {
                marker_color.a += ParseFloatDefault(alpha_mod);
            }
            ColorHSV marker_hsv = (ColorHSV)marker_color;
            if (hue != null)
            {
                marker_hsv.h = ParseFloatDefault(hue, marker_hsv.h);
            }
            if (hue_mod != null)
            {
                marker_hsv.h += ParseFloatDefault(hue_mod);
            }
            if (sat != null)
            {
                marker_hsv.s = ParseFloatDefault(sat, marker_hsv.s);
            }
            if (sat_mod != null)
            {
                marker_hsv.s += ParseFloatDefault(sat_mod);
            }
            if (val != null)
            {
                marker_hsv.v = ParseFloatDefault(val, marker_hsv.v);
            }
            if (val_mod != null)
            {
                marker_hsv.v += ParseFloatDefault(val_mod);
            }
            marker_hsv.Sanitize();
            analyzis_settings.MarkerColor = (Color32)marker_hsv;

            // Empty selections and begin or end commands finish at once. Only sequence and auto
            // stages stay running and mark drawing as active.
            is_finished = entry.is_empty;
            is_finished |= begin || end;
            currently_drawing = !is_finished;
        }
        public override void Update()
        {
            if (flag_auto)
            {
                auto_draw_entry.End(true);
                is_finished = true;
                return;
            }
            if (CurrentEntry == null)
            {
                is_finished = true;
            }
            if (is_finished)
            {
                return;
            }

            ContourAnalyzisSettings analyzis_settings = ContourAnalyzisSettings.Instance;
            // When timeScale is above 1 and the marker's Color32 alpha exceeds 127, the current
            // step is auto-won and fade and accept delays drop to 0.
            if (Time.timeScale - 1 > float.Epsilon)
            {
                if (analyzis_settings.MarkerColor.a > 127)
                {
                    CurrentEntry.AutoWin();
                    analyzis_settings.ZoneFadeDuration = 0;
                    analyzis_settings.DelayBeforeAccept = 0;
                }
            }

            Camera cam = Camera.main;
            Vector3 cam_pos = cam.transform.position;
            float cam_size = cam.orthographicSize;

            // When every active drawable is complete and all request it, the next button is
            // triggered and the sequence advances.
            if (CurrentEntry.next_on_complete && CurrentEntry.all_complete)
            {
                GUI_Reactions_New.TriggerButton_Next();
                NextSequence();
            }
            // On an index change the blend restarts from the current camera view. The last step
            // returns to the snapshot view. Other steps aim at their own view.
            if (SequenceIndex != cached_index)
            {
                cached_index = SequenceIndex;
                time_since_index_change = Time.time;
                starting_pos = cam_pos;
                starting_size = cam_size;
                if (SequenceIndex == SequenceCount - 1)
                {
                    target_pos = cached_camera_pos;
                    target_size = cached_camera_size;
                }
                else
                {
                    target_size = CurrentEntry.camera_size;
                    // The target size is applied temporarily so screen_rect and ScreenToWorldPoint
                    // are computed at the target zoom. The original size is restored afterwards.
                    cam.orthographicSize = target_size;
                    Vector3 cam_offset = RequiredCameraOffset();
                    if (cam_offset.magnitude <= float.Epsilon)
                    {
                        cam.transform.position = cam_pos;
                        target_pos = CurrentEntry.camera_pos;
                    }
                    else
                    {
                        cam.transform.position = cam_pos;
                        Vector3 screen_pos = new Vector2(Screen.width, Screen.height) * 0.5f;
                        target_pos = cam.ScreenToWorldPoint(screen_pos + cam_offset);
                    }
                    cam.orthographicSize = cam_size;
                }

            }
            // Keeps the camera's own depth so the blend moves only in x and y.
            target_pos.z = cam_pos.z;
            float t = Time.time - time_since_index_change;
            // Normalised blend time, reaching 1 after CameraRelaxationTime seconds.
            t = Mathf.Clamp01(t / analyzis_settings.CameraRelaxationTime);

            Vector4 weights = splin[t];
            // The spline's four weights are folded into a start factor and a target factor,
            // applied alike to position and orthographic size.
            float hermite_inverted = weights.x + weights.y - weights.w;
            float hermite = weights.z + 2 * weights.w;
            cam_pos = starting_pos * hermite_inverted + target_pos * hermite;
            cam_size = starting_size * hermite_inverted + target_size * hermite;

            cam.transform.position = cam_pos;
            cam.orthographicSize = cam_size;
            // Once the blend on the last step completes, the step may end. That requires all
            // drawables complete, or a pending go_further with completeness above the requirement.
            // It never happens when "final" is set.
            if (SequenceIndex == SequenceCount - 1)
            {
                if (t >= 1)
                {
                    bool go_further_local = go_further && CurrentEntry.total_completeness > analyzis_settings.RequiredCompleteness;
                    go_further_local = CurrentEntry.all_complete || go_further_local;
                    go_further_local &= !flag_final;
                    go_further = false;
                    if (CurrentEntry.all_complete && CurrentEntry.drawing_enabled && !flag_final)
                    {
                        GUI_Reactions_New.TriggerButton_Next();
                    }
                    if (go_further_local)
                    {
                        CurrentEntry.End();
                    }
                    // can_finish is tested before it is set, so the stage finishes on the Update
                    // after the one that first saw the step idle. Settings are restored then.
                    if (can_finish)
                    {
                        is_finished = true;
                    }
                    if (!CurrentEntry.is_drawing)
                    {
                        can_finish = true;
                    }
                    if (is_finished)
                    {
                        RevertGlobalChanges();
                    }
                }
            }

            currently_drawing = !is_finished;
        }
        bool can_finish;
        SplineInterpolator splin;
        Vector3 cached_camera_pos;
        float cached_camera_size;
        float time_since_index_change;
        Vector3 target_pos;
        Vector3 starting_pos;
        float target_size;
        float starting_size;


        /// <summary>
        /// Since cam_offset holds the step's starting centre, this equals the current screen-rect
        /// centre minus that starting centre. For example, a rect still centred where it started
        /// gives 0, and camera_pos is then used.
        /// </summary>
        Vector3 RequiredCameraOffset()
        {
            Rect rect = CurrentEntry.screen_rect;
            Vector2 screen_size = new Vector2(Screen.width, Screen.height);
            Vector2 normalized_cam_offset = CurrentEntry.cam_offset.Mul(screen_size);
            return (rect.center - normalized_cam_offset - screen_size * 0.5f).To3D();
        }
    }

    [ScenarioStages.Stage("setmousebtn")]
    public class Stage_SetMouseBtn : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_SetMouseBtn().Setup(stage, source);
        }
        /// <summary>
        /// Sets emulated button state through MouseEmulator. Both arguments default to 0: button 0,
        /// released.
        /// </summary>
        public override void Init(string cmd_name, string[] args)
        {
            int key_id = IntArgAt(args, 0, 0);
            bool is_pressed = IntArgAt(args, 1, 0) != 0;
            MouseEmulator.Instance.SetButton(key_id, is_pressed);
            is_finished = true;
        }
    }
    [ScenarioStages.Stage("fixedstep")]
    public class Stage_FixedStep : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_FixedStep().Setup(stage, source);
        }
        /// <summary>
        /// Sets the physics step length. A missing or unparsable argument gives 0.02 seconds.
        /// </summary>
        public override void Init(string cmd_name, string[] args)
        {
            Time.fixedDeltaTime = FloatArgAt(args, 0, 0.02f);
            is_finished = true;
        }
    }

    [ScenarioStages.Stage("clear_tmp_saves")]
    public class Stage_Clear_Tmp_Saves : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_Clear_Tmp_Saves().Setup(stage, source);
        }
        /// <summary>
        /// Clears the draw sequence, making its drawables undrawable, and then the temporary saves.
        /// The same clearing runs at scenario start and on level load.
        /// </summary>
        public override void Init(string cmd_name, string[] args)
        {
            Stage_Draw.ClearSequence();
            ContourDrawable.TemporarySaves_Clear();
            is_finished = true;
        }

        public static void OnScenarioInit()
        {
            Stage_Draw.ClearSequence();
            ContourDrawable.TemporarySaves_Clear();
        }
        public static void OnLevelWasLoaded()
        {
            Stage_Draw.ClearSequence();
            ContourDrawable.TemporarySaves_Clear();
        }
    }
    [ScenarioStages.Stage("enddraw")]
    public class Stage_EndDraw : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_EndDraw().Setup(stage, source);
        }
        /// <summary>
        /// Records the step index through EndPers. It then clears the draw sequence, makes the
        /// temporary saves final, and sets "[enddraw]" so the next draw starts a new sequence. It
        /// finishes with a garbage collection and unloading of unused assets.
        /// </summary>
        public override void Init(string cmd_name, string[] args)
        {
            int index = IntArgAt(args, 0, 0);
            bool reset = ArgsContain(args, "reset", 1);
            EndPers(index, reset);

            Stage_Draw.ClearSequence();
            ContourDrawable.TemporarySaves_MakeFinal();
            ScenarioPlayer.SetBoolVar("[enddraw]", true);
            Stage_Draw.MakeUndrawable();

            System.GC.Collect();
            Resources.UnloadUnusedAssets();

            is_finished = true;
        }

        /// <summary>
        /// Loads the stored "[endpers]" value from PlayerPrefs, default 0, into the global variable
        /// of the same name.
        /// </summary>
        public static void OnScenarioInit()
        {
            ScenarioPlayer.SetIntVar("[endpers]", PlayerPrefs.GetInt("[endpers]", 0));
        }

        /// <summary>
        /// Keeps the highest index seen unless reset is requested. For example, stored 3 with
        /// "enddraw 2" keeps 3, and "enddraw 2 reset" stores 2. The value goes to the global
        /// variable and is saved through PlayerPrefs.
        /// </summary>
        public static void EndPers(int curr_pers_id, bool reset_pers_id)
        {
            int res = Mathf.Max(curr_pers_id, PlayerPrefs.GetInt("[endpers]", 0));
            if (reset_pers_id)
            {
                res = curr_pers_id;
            }
            ScenarioPlayer.SetIntVar("[endpers]", res);
            PlayerPrefs.SetInt("[endpers]", res);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Loads saved user paintings into ContourDrawable components of gathered objects, searching
    /// their hierarchies unless "children=0" is given. With "var=name", stores in "[name]" whether
    /// any drawable had a saved painting.
    /// </summary>
    [ScenarioStages.Stage("loadtex")]
    public class Stage_LoadTex : Stage
    {
        int loaded_count;
        int drawable_count;
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_LoadTex().Setup(stage, source);
        }
        public override void Init(string cmd_name, string[] args)
        {
            bool children = FindIntArg(args, "children", 1) != 0;
            int reset = FindIntArg(args, "reset", 0);
            string var_name = FindArg(args, "var", string.Empty);

            foreach (GameObject obj in GatherObjects<GameObject>())
            {
                if (!children)
                {
                    ContourDrawable drawable = obj.GetComponent<ContourDrawable>();
                    if (drawable != null)
                    {
                        LoadTex(drawable, reset);
                    }
                }
                else
                {
                    obj.transform.WalkHierarchy<ContourDrawable>(drawable =>
                    {
                        LoadTex(drawable, reset);
                    });
                }
            }
            if (!string.IsNullOrEmpty(var_name))
            {
                ScenarioPlayer.SetBoolVar(var_name, loaded_count != 0, true);
            }
            is_finished = true;
        }
        /// <summary>
        /// reset 0 only loads, 1 only resets, and any other value such as 2 resets and then loads.
        /// A drawable counts as loaded when UserPaintingExists is true afterwards.
        /// </summary>
        void LoadTex(ContourDrawable drawable, int reset)
        {
            if (reset != 0)
            {
                drawable.Reset();
            }
            if (reset != 1)
            {
                drawable.ForceLoadUserPainting();
            }
            drawable_count++;
            if (drawable.UserPaintingExists)
            {
                loaded_count++;
            }
        }
    }
}
