#if UNITY_EDITOR
using UnityEngine;
using UnityEditor;
using PixelLiner.PixelLinerLib;

namespace PixelLiner.PixelLinerLib
{
	[CustomEditor(typeof(BasicAnimator))]
	public class BasicAnimatorEditor : Editor
	{
		public override void OnInspectorGUI ()
		{
			BasicAnimator targetS = target as BasicAnimator;
			Undo.RecordObject (targetS, "Edit BasicAnimator");

			// Only this field is drawn. The default inspector is replaced.
			targetS.firstAnimName = EditorGUILayout.TextField ("First Anim Title", targetS.firstAnimName);
		}
	}
}
#endif
