// A plain stand-in for the Unity editor, not Unity: an inspector and its layout fields. Nothing
// draws; a field gives back the value it is shown, or what a test typed into it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEditor
{
	[AttributeUsage(AttributeTargets.Class)]
	public class CustomEditor : Attribute
	{
		public Type inspectedType;

		public CustomEditor(Type inspectedType)
		{
			this.inspectedType = inspectedType;
		}
	}

	public class Editor : UnityEngine.Object
	{
		/// <summary>
		/// The object inspected; the host sets it, as Unity does.
		/// </summary>
		public UnityEngine.Object target;

		public virtual void OnInspectorGUI()
		{
		}
	}

	/// <summary>
	/// Keeps the objects recorded before a change, with the change's name, in order; nothing is
	/// undone here.
	/// </summary>
	public static class Undo
	{
		public static List<(UnityEngine.Object objectToUndo, string name)> recorded = new List<(UnityEngine.Object, string)>();

		public static void RecordObject(UnityEngine.Object objectToUndo, string name)
		{
			recorded.Add((objectToUndo, name));
		}
	}

	public enum MessageType
	{
		Warning
	}

	public static class EditorGUILayout
	{
		/// <summary>
		/// What the user enters, by the field's label; a popup takes the name of its choice.
		/// </summary>
		public static Dictionary<string, object> edits = new Dictionary<string, object>();

		/// <summary>
		/// The help boxes shown, in order.
		/// </summary>
		public static List<string> helpBoxes = new List<string>();

		private static T field<T>(string label, T value)
		{
			return edits.ContainsKey(label) ? (T)edits[label] : value;
		}

		public static string TextField(string label, string text)
		{
			return field(label, text);
		}

		public static int Popup(string label, int selectedIndex, string[] displayedOptions)
		{
			return edits.ContainsKey(label) ? Array.IndexOf(displayedOptions, edits[label]) : selectedIndex;
		}

		public static bool Toggle(string label, bool value)
		{
			return field(label, value);
		}

		public static Color ColorField(string label, Color value)
		{
			return field(label, value);
		}

		public static void HelpBox(string message, MessageType type)
		{
			helpBoxes.Add(message);
		}
	}
}
