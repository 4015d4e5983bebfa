using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

// One line of a scenario: the command, the object it acts on and the nested lines.
[Serializable]
public class ScenarioEntry
{
    public string val_data = string.Empty;
    public Object obj_data;
    public List<ScenarioEntry> subentries = new List<ScenarioEntry>();

    public int subentries_count
    {
        get
        {
            return subentries.Count;
        }
    }
}
