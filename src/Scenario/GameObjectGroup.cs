using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

// A group: the scenario acts on its children that pass the filters instead of on the object itself.
public class GameObjectGroup : MonoBehaviour
{
    public string FilterName = string.Empty; // empty: any name
    public string FilterTag = string.Empty; // empty: any tag
    public int FilterLayers = -1;
    public bool FilterChildren = false; // all descendants, not only the direct children
    public bool FilterInverse = false; // the children that fail the filters
    public bool FilterRegex = false; // FilterName is a regular expression
    public bool FilterPath = false; // FilterName is matched with the path below the group

    public List<Transform> FilteredChildren()
    {
        List<Transform> result = new List<Transform>();
        GatherChildren(transform, string.Empty, result);
        return result;
    }
    void GatherChildren(Transform parent, string path, List<Transform> result)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);
            string child_path = path + child.name;
            if (PassesFilters(child, child_path) != FilterInverse)
            {
                result.Add(child);
            }
            if (FilterChildren)
            {
                GatherChildren(child, child_path + "/", result);
            }
        }
    }
    bool PassesFilters(Transform child, string path)
    {
        if (!string.IsNullOrEmpty(FilterName))
        {
            string value = FilterPath ? path : child.name;
            if (FilterRegex ? !Regex.IsMatch(value, FilterName) : value != FilterName)
            {
                return false;
            }
        }
        if (!string.IsNullOrEmpty(FilterTag) && child.gameObject.tag != FilterTag)
        {
            return false;
        }
        return (FilterLayers & (1 << child.gameObject.layer)) != 0;
    }
}
