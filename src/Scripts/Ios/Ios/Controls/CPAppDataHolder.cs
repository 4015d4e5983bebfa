using System.Collections.Generic;
using UnityEngine;

// The list of promoted apps (Resources CP/CPAppDataHolder, the local copy of the promotion server's data)
public class CPAppDataHolder : ScriptableObject
{
	public List<CP31AppInfo> Apps = new List<CP31AppInfo>();
}
