using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif
using System;
using PixelLiner.PixelLinerLib;

namespace PixelLiner
{
	[RequireComponent(typeof(MeshFilter))]
	[RequireComponent(typeof(MeshRenderer))]
	public class PxlCharaAnimator : BasicAnimator
	{
		/// <summary>
		/// Shader looked up by name when prepareMaterial has to create a new material.
		/// </summary>
		public static string shader_default = "PixelLiner/Normal";

		public string chara_title;
		public string pose_title;
		public AIM pose_aim;

		[System.NonSerialized] public MeshFilter TargetMeshFilter;
		[System.NonSerialized] public MeshRenderer TargetMeshRenderer;

		public const AIM AIM_L = AIM.L;
		public const AIM AIM_R = AIM.R;
		public const AIM AIM_T = AIM.T;
		public const AIM AIM_B = AIM.B;
		public const AIM AIM_LT = AIM.LT;
		public const AIM AIM_TR = AIM.TR;
		public const AIM AIM_BL = AIM.BL;
		public const AIM AIM_RB = AIM.RB;

		protected PxlCharacter pChar;
		protected PxlPose pPose;
		protected PxlSequence pSq;
		protected Texture2D pTexture;
		protected Material Mtr;
		protected int pre_loop_count;

		private float offsetPixelX_ = 0;
		private float offsetPixelY_ = 0;

		private Material[] AMtr = new Material[1];
		private Color32 ColorForMaterial = new Color32(255, 255, 255, 255);

		/// <summary>
		/// キャラクターをロード中のフラグ
		/// </summary>
		private bool is_chara_loading = false;

		/// <summary>
		/// 1 means jumps are allowed and 0 means they are not. -2 means the end was reached while
		/// jumps were off. 2 means jumps were re-enabled after that, so the pending jump fires at
		/// the next change check.
		/// </summary>
		[SerializeField][HideInInspector]
		private int pose_jump_flag = 1;

		/// <summary>
		/// 現在のアニメーションキャラクターを変更します
		/// </summary>
		public void setChara (string title)
		{
			chara_title = title;
			// Clearing the texture makes setPoseAfter always rebuild and reassign the material for
			// the new character.
			pTexture = null;
			PxlCharacter pPre = pChar;

			pChar = PxlsLoader.getPxlCharacter (chara_title);
			if (pChar != null && pPre != pChar) {
				// While the character is loading, pose and sequence are dropped. Update applies
				// pose_title once loading finishes.
				if (!pChar.isLoadCompleted ()) {
					is_chara_loading = true;
					pPose = null;
					pSq = null;
				} else {
					setPose (pose_title, 1);
				}
			}
		}

		/// <summary>
		/// 再生するアニメーションポーズを変更します
		/// </summary>
		public virtual void setPose (string title, int restart_anim = -1)
		{
			// && binds tighter than ||. So the same title returns only when no restart is asked
			// for, and an empty or null title always returns.
			if (title == pose_title && restart_anim <= 0 || title == "" || title == null)
				return;
			
			// The title is stored even while loading, so Update can apply it later.
			pose_title = title;
			PxlPose pPre = pPose;
			if (pChar != null && !is_chara_loading) {
				PxlPose P = pChar.getPoseByName (title);
				if (P == null) {
					Debug.Log ("PxlCharaAnimator: ポーズが見つかりません" + title);
					// An unknown pose name falls back to pose 0 instead of leaving the animator
					// without a pose.
					P = pChar.getPose (0);
				}
				setPoseAfter (P, pPre, restart_anim);
			}
		}

		/// <summary>
		/// 再生するアニメーションポーズを変更します
		/// </summary>
		public void setPose (PxlPose PoseElement, int restart_anim = -1)
		{
			PxlPose pPre = pPose;
			if (PoseElement == pPre && restart_anim <= 0 || PoseElement == null)
				return;

			pose_title = PoseElement.title;
			// Passing a pose from another character switches this animator to that character.
			if (pChar != PoseElement.pChar) {
				pChar = PoseElement.pChar;
				chara_title = pChar.title;
			}
			if (pChar != null && !is_chara_loading) {
				setPoseAfter (PoseElement, pPre, restart_anim);
			}
		}

		private void setPoseAfter (PxlPose PoseElement, PxlPose Pre, int restart_anim = -1)
		{
			pPose = PoseElement;
			Texture2D pTexture_pre = pTexture;
			pTexture = pPose.getSequence (0).getFrame (0).getImageTexture ();
			if (pTexture_pre != pTexture) {
				// A newly created material gets no texture inside prepareMaterial, so the next
				// line must set mainTexture.
				AMtr[0] = prepareMaterial (ref Mtr, pTexture);
				this.Mtr.mainTexture = this.pTexture;
				this.TargetMeshRenderer.sharedMaterials = this.AMtr;
			}
			// -1000 only swaps texture and material and leaves the playing sequence untouched.
			if (restart_anim == -1000)
				return;
			if (restart_anim <= -1)
				restart_anim = (Pre == pPose)? 0: 1;
			if (pPose != null) if (pPose != Pre || restart_anim == 1) {
				setAim (pose_aim, restart_anim);
			}
		}

		/// <summary>
		/// 再生する向きを変更します
		/// </summary>
		public void setAim (AIM aim, int restart_anim = -1)
		{
			setAim ((int)aim, restart_anim);
		}

		/// <summary>
		/// 再生する向きを変更します
		/// </summary>
		public void setAim (int aim, int restart_anim = -1)
		{
			// Returns only when the current pose already plays this aim's sequence.
			if (aim == (int)pose_aim && restart_anim <= 0 && (pPose == null || pPose.getSequence (aim) == pSq))
				return;
			
			pose_aim = (AIM)aim;
			PxlSequence pre = pSq;
			if (pPose != null && !is_chara_loading) {
				// Turns -2 back to 0 and 2 back to 1, so a pending end-of-pose state does not
				// carry over to the new sequence.
				pose_jump_flag = (pose_jump_flag < 1)? 0: 1;
				pSq = pPose.getSequence (aim);
				if (restart_anim == -1)
					restart_anim =  (pre == pSq)? 0: 1;
				if (pSq != null) if (pSq != pre) {
					this.loop_to = pSq.loop_to;
					this.maisu = pSq.countFrames ();
					calculateFrameSpeed ();
					// Without a restart, the current frame index is kept but clamped into
					// 0..maisu-1. For example, frame 5 on a 4-frame sequence becomes 3.
					animReset ((restart_anim == 1) ? 0 : MathUtil.Clamp (0, cframe_, maisu - 1));
				} else if (restart_anim == 1) {
					animReset (0);
				}
				// -1 makes the next Update treat the loop count as changed and rewrite the mesh.
				pre_loop_count = -1;
			}
		}

		public virtual void Start ()
		{
			if (TargetMeshFilter == null) {
				TargetMeshFilter = GetComponent<MeshFilter> ();
			}
			if (TargetMeshRenderer == null) {
				TargetMeshRenderer = GetComponent<MeshRenderer> ();
			}
			if (chara_title != "" && pChar == null) {
				setChara (chara_title);
			}
		}
		protected override void Update ()
		{
			if (this.is_chara_loading) {
				if (pChar == null)
					return;
				if (!pChar.isLoadCompleted ())
					return;
				is_chara_loading = false;

				// Restart 1 forces the stored pose to apply even though its title has not changed.
				setPose (pose_title, 1);
			}
			if (pSq == null)
				return;

			base.Update ();

			if (TargetMeshFilter == null)
				return;

			if (isChanged () || loop_count != pre_loop_count) {
				// Flag 2 jumps at once. Flags 0 and 1 wait until end_jump_loop_count loops have
				// played. With flag 0 the jump is recorded as -2 instead, which stops further
				// checks.
				if (pose_jump_flag >= 2 || (pose_jump_flag >= 0 && this.get_loop_count () >= pPose.end_jump_loop_count)) {
					if (pose_jump_flag <= 0)
						pose_jump_flag = -2;
					else {
						if (pPose.end_jump_title != "" && pPose.end_jump_title != null) {
							setPose (pPose.end_jump_title, 1);
							// Zero elapsed time, so the jumped-to pose starts from its first frame
							// in this tick.
							updateAnimator (0f);
						}
					}
				}
				fineCurrentFrameMesh ();
				pre_loop_count = this.loop_count;
			}
		}

		/// <summary>
		/// 現在表示中のコマのメッシュをMeshFilterに反映する
		/// </summary>
		public virtual bool fineCurrentFrameMesh (bool force_rewrite = false)
		{
			if (pSq == null)
				return false;
			
			Mesh Me = pSq.getFrame (cframe_).getDrawnMesh (false, offsetPixelX_, offsetPixelY_);
			// Offset changes force the write even when the same Mesh instance comes back.
			if (force_rewrite || this.TargetMeshFilter.sharedMesh != Me) {
				TargetMeshFilter.sharedMesh = Me;
				return true;
			}
			return false;
		}

		public virtual Material prepareMaterial (ref Material Mtr, Texture TargetTexture)
		{
			if (Mtr == null) {
				Mtr = new Material (Shader.Find (shader_default));
				Mtr.SetColor ("_Color", ColorForMaterial);
			} else
				Mtr.mainTexture = TargetTexture;
			return Mtr;
		}



		public Color32 color {
			get {
				return ColorForMaterial;
			}
			set {
				ColorForMaterial = value;
				if (TargetMeshRenderer != null && Mtr != null) {
					Mtr.SetColor ("_Color", value);
					// Reassigning sharedMaterials pushes the colour change to the renderer.
					TargetMeshRenderer.sharedMaterials = AMtr;
				}
			}
		}

		public float alpha {
			get {
				return ColorForMaterial.a / 255f;
			}
			set {
				// 0.5 gives 127 (127.5 truncated), and values above 1 clamp to 255.
				ColorForMaterial.a = (byte)MathUtil.Clamp (0, (int)(value * 255f), 255);

				if (TargetMeshRenderer != null && Mtr != null) {
					Mtr.SetColor ("_Color", ColorForMaterial);
					TargetMeshRenderer.sharedMaterials = AMtr;
				}
			}
		}

		public PxlCharacter getCurrentCharacter ()
		{
			return pChar;
		}

		public PxlFrame getCurrentDrawnFrame ()
		{
			return (pSq == null)? null: pSq.getFrame (cframe_);
		}

		public PxlPose getCurrentPose ()
		{
			return pPose;
		}

		public PxlSequence getCurrentSequence ()
		{
			return pSq;
		}

		public Texture2D getCurrentTexture ()
		{
			return pTexture;
		}

		public Material getRendererMaterial ()
		{
			return Mtr;
		}

		public bool isCharacterLoadFinished ()
		{
			return !this.is_chara_loading;
		}

		public void setRendererMaterial (Material ReplaceMaterial)
		{
			// Later pose changes set mainTexture on this material through prepareMaterial. Needs
			// TargetMeshRenderer, which Start assigns.
			Mtr = ReplaceMaterial;
			AMtr [0] = ReplaceMaterial;
			TargetMeshRenderer.sharedMaterials = AMtr;
		}

		public float offsetPixelX {
			get {
				return offsetPixelX_;
			}
			set {
				if (offsetPixelX_ != value) {
					offsetPixelX_ = value;
					fineCurrentFrameMesh (true);
				}
			}
		}

		public float offsetPixelY {
			get {
				return offsetPixelY_;
			}
			set {
				if (offsetPixelY_ != value) {
					offsetPixelY_ = value;
					fineCurrentFrameMesh (true);
				}
			}
		}

		public void setOffsetPixel (float pixel_x, float pixel_y)
		{
			offsetPixelX_ = pixel_x;
			offsetPixelY_ = pixel_y;
			fineCurrentFrameMesh (true);
		}

		public bool poseIs (params string[] Astr)
		{
			if (this.pPose == null)
				return false;
			int aLen = Astr.Length;
			for (int i = 0; i < aLen; i++) {
				if (this.pPose.title == Astr [i])
					return true;
			}
			// Second pass matches titles that getPoseByName resolves to the current pose object.
			for (int i = 0; i < aLen; i++) {
				if (this.pChar.getPoseByName (Astr [i]) == this.pPose)
					return true;
			}
			return false;
		}

		protected override int getAf (int i)
		{
			if (pSq == null) return 0;
			return pSq.getFrame (i).crf60;
		}
		protected override int getEndAf (int i)
		{
			// Negative indices read as 0.
			if (i < 0 || pSq == null) return 0;
			return pSq.getFrame (i).endf60;
		}
		override protected void setAf (int i, int _f)
		{
			if (pSq == null) return;
			pSq.getFrame (i).crf60 = _f;
		}
		override protected void setEndAf (int i, int _f)
		{
			if (pSq == null) return;
			pSq.getFrame (i).endf60 = _f;
		}

		/// <summary>
		/// アニメーションを終了するときにジャンプ先に遷移するかどうかのフラグ
		/// </summary>
		public bool allow_pose_jump {
			set {
				if (value) {
					pose_jump_flag = (pose_jump_flag >= 0) ? 1 : 2;
				} else
					pose_jump_flag = (pose_jump_flag < 2 && pose_jump_flag > -2) ? 0 : -2;
			}
			get {
				return pose_jump_flag > 0;
			}
		}

		/// <summary>
		/// このフレームの描画開始直後にアニメーションがループしたかどうか
		/// </summary>
		public bool looped_in_preveious_frame {
			get {
				return cframe_is_looped;
			}
		}

		/// <summary>
		/// アニメーションがこれまでにループしたことがあるかどうか
		/// </summary>
		public bool looped_already {
			get {
				return loop_count > 0;
			}
		}
	}

#if UNITY_EDITOR
	[CustomEditor(typeof(PxlCharaAnimator))]
	public class PxlCharaAnimatorEditor : Editor
	{
		public override void OnInspectorGUI ()
		{
			PxlCharaAnimator targetS = target as PxlCharaAnimator;
			// Recorded before the fields write back, so an edit can be undone and marks the object
			// dirty to be saved.
			Undo.RecordObject (targetS, "Edit PxlCharaAnimator");
			targetS.chara_title = EditorGUILayout.TextField ("CharacterTitle", targetS.chara_title);
			targetS.pose_title = EditorGUILayout.TextField ("PoseTitle", targetS.pose_title);
			targetS.pose_aim = (AIM)EditorGUILayout.Popup ("Default Aim", (int)targetS.pose_aim, AimNames.Astring);
			targetS.allow_pose_jump = EditorGUILayout.Toggle ("Allow Pose Jump", targetS.allow_pose_jump);

			Color32 col = (Color32)EditorGUILayout.ColorField ("Color", targetS.color);
			// Assigning only on change avoids pushing the material to the renderer on every
			// repaint.
			if (!col.Equals (targetS.color))
				targetS.color = col;

			MeshRenderer MshR = targetS.GetComponent<MeshRenderer> ();
			if (MshR != null) {
				Material Mtr = MshR.sharedMaterial;
				if (Mtr == null) {
					EditorGUILayout.HelpBox ("Material in MeshRenderer does not exists!", MessageType.Warning);
				} else {
					if (!Mtr.HasProperty ("_MainTex")) {
						EditorGUILayout.HelpBox ("Material in MeshRenderer does not have a _MainTex texture property.", MessageType.Warning);
					}
				}
			}
		}
	}
#endif
}
