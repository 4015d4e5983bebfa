// Stand-in for the FullInspector editor package: its inspector attributes (they only describe
// how the Unity editor shows a field), and the base classes that the project's types derive from.
using System;
using UnityEngine;

namespace FullInspector
{
	public enum CommentType { None, Info, Warning }

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
	public class InspectorOrderAttribute : Attribute { public double Order; public InspectorOrderAttribute(double order) { Order = order; } }

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
	public class InspectorMarginAttribute : Attribute { public int Margin; public InspectorMarginAttribute(int margin) { Margin = margin; } }

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
	public class InspectorHeaderAttribute : Attribute { public string Header; public InspectorHeaderAttribute(string header) { Header = header; } }

	[AttributeUsage(AttributeTargets.All)]
	public class InspectorCommentAttribute : Attribute
	{
		public CommentType Type; public string Comment;
		public InspectorCommentAttribute(string comment) : this(CommentType.Info, comment) { }
		public InspectorCommentAttribute(CommentType type, string comment) { Type = type; Comment = comment; }
	}

	[AttributeUsage(AttributeTargets.All)]
	public class InspectorTooltipAttribute : Attribute { public string Tooltip; public InspectorTooltipAttribute(string tooltip) { Tooltip = tooltip; } }

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = true)]
	public class InspectorCategoryAttribute : Attribute { public string Category; public InspectorCategoryAttribute(string category) { Category = category; } }

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
	public class InspectorShowIfAttribute : Attribute { public string ConditionalMemberName; public InspectorShowIfAttribute(string member) { ConditionalMemberName = member; } }

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class InspectorHidePrimaryAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
	public class ShowInInspectorAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class InspectorKeyWidthAttribute : Attribute { public float WidthPercentage; public InspectorKeyWidthAttribute(float width) { WidthPercentage = width; } }

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
	public class InspectorDividerAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
	public class InspectorNameAttribute : Attribute { public string DisplayName; public InspectorNameAttribute(string name) { DisplayName = name; } }

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class InspectorRangeAttribute : Attribute { public float Min, Max; public InspectorRangeAttribute(float min, float max) { Min = min; Max = max; } }

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class InspectorIndentAttribute : Attribute { }

	/// <summary>A field with it is not serialised (as [NonSerialized], but for properties too).</summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class NotSerializedAttribute : Attribute { }

	/// <summary>A plain serialisable object that the inspector shows with FullInspector.</summary>
	[Serializable]
	public class BaseObject { }

	/// <summary>A MonoBehaviour serialised by FullInspector.</summary>
	public class BaseBehavior : MonoBehaviour
	{
		/// <summary>
		/// An empty body in this stub, so fields are left to Unity's own serialiser.
		/// FullInspector's BaseBehavior serialises fields with its own serializer, dictionaries and
		/// interfaces included.
		/// </summary>
		protected virtual void Awake() { }
	}

	/// <summary>
	/// An empty class here. In FullInspector it is the serializer that converts values through Full
	/// Serializer.
	/// </summary>
	public class FullSerializerSerializer { }

	/// <summary>A ScriptableObject serialised by FullInspector with TSerializer.</summary>
	public class BaseScriptableObject<TSerializer> : ScriptableObject { }
}
