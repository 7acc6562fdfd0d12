/*
 * Each test writes a small character with PxlsWriter, loads it under its own title, and hangs a
 * PxlCharaAnimator on a new object, then runs stub frames of 1/60 s through Engine.RunFrame. The
 * checks cover the frame index and loop count, jumps between poses, the material's tint and
 * texture, and what the two inspectors write back.
 */
using System.Linq;
using PixelLiner;
using PixelLiner.PixelLinerLib;
using UnityEditor;
using UnityEngine;
using Xunit;

public class AnimatorTests
{
	static PxlCharaAnimator Play(string title, string pose)
	{
		// One 6-tick frame drawing image 1: run plays it twice, so its loop ends at tick 12, while
		// attack plays it once and then jumps to run after one loop.
		Frame F = new Frame(6, new Layer { image = 1 });
		Pose Run = new Pose("run", new Sequence(2, F, F));
		Pose Attack = new Pose("attack", new Sequence(2, F)) { end_jump_title = "run", end_jump_loop_count = 1 };
		PxlsWriter.Load(title, new PxlsWriter().Images((1, PxlsWriter.Png(16, 16))).Poses(Run, Attack).ToArray());
		GameObject G = new GameObject(title);
		PxlCharaAnimator Anim = G.AddComponent<PxlCharaAnimator>();
		Anim.chara_title = title;
		Anim.pose_title = pose;
		Anim.pose_aim = AIM.R;
		return Anim;
	}

	static void Frames(int count)
	{
		for (int i = 0; i < count; i++) Engine.RunFrame();
	}

	[Fact]
	public void FramesAdvanceByTheirTicksAndLoop()
	{
		PxlCharaAnimator Anim = Play("animated", "run");
		// Five frames make five ticks, short of frame 0's end at tick 6; the sixth frame reaches
		// it.
		Frames(5);
		Assert.Equal(0, Anim.cframe_);
		Frames(1);
		Assert.Equal(1, Anim.cframe_);
		MeshFilter Filter = Anim.GetComponent<MeshFilter>();
		Assert.Same(Anim.getCurrentDrawnFrame().DrawnMesh.getMesh(), Filter.sharedMesh);
		Assert.Equal(4, Filter.sharedMesh.vertexCount);
		// Six more frames reach tick 12, the end of the last frame, so play goes back to frame 0
		// and counts one loop.
		Frames(6);
		Assert.Equal((0, 1), (Anim.cframe_, Anim.get_loop_count()));
		Assert.True(Anim.looped_in_preveious_frame);
	}

	[Fact]
	public void APoseJumpsToItsEndTitleUnlessJumpsAreOff()
	{
		PxlCharaAnimator Anim = Play("jumping", "attack");
		// Attack's single frame ends at tick 6, so six frames complete the one loop that
		// end_jump_loop_count asks for.
		Frames(6);
		Assert.Equal("run", Anim.getCurrentPose().title);

		Anim.allow_pose_jump = false;
		Anim.setPose("attack");
		Frames(18);
		Assert.True(Anim.poseIs("attack"));

		// Without a restart the new pose's sequence plays on from the same frame index.
		Anim.setPose("run", 0);
		Assert.Same(Anim.getCurrentPose(), Anim.getCurrentSequence().pPose);
	}

	[Fact]
	public void TheMaterialComesFromTheShaderWithTheFramesTexture()
	{
		PxlCharaAnimator Anim = Play("material", "run");
		Anim.alpha = 0.5f;
		Frames(1);
		Material Mtr = Anim.GetComponent<MeshRenderer>().sharedMaterial;
		// The tint stays white and takes alpha 0.5 as the byte 127.
		Assert.Equal(new Color32(255, 255, 255, 127), (Color32)Mtr.GetColor("_Color"));
		Assert.Same(Anim.getRendererMaterial(), Mtr);
		Assert.Equal(PxlCharaAnimator.shader_default, Mtr.shader.name);
		Assert.Same(Anim.getCurrentDrawnFrame().getImageTexture(), Mtr.mainTexture);
		Assert.True(Mtr.HasProperty("_Color"));
		Anim.color = new Color32(255, 0, 0, 255);
		Anim.alpha = 0.5f;
		Color32 Tint = Mtr.GetColor("_Color");
		Assert.Equal(new Color32(255, 0, 0, 127), Tint);
	}

	[Fact]
	public void TheInspectorsWriteBackTheirFieldsAndWarn()
	{
		PxlCharaAnimator Anim = Play("inspected", "run");
		EditorGUILayout.helpBoxes.Clear();
		EditorGUILayout.edits.Clear();
		// The keys are the fields' labels, so these values stand for what a user types; the popup
		// takes the aim by its name.
		EditorGUILayout.edits["PoseTitle"] = "attack";
		EditorGUILayout.edits["Default Aim"] = "LT";
		EditorGUILayout.edits["Allow Pose Jump"] = false;
		EditorGUILayout.edits["First Anim Title"] = "idle";
		Undo.recorded.Clear();
		new PxlCharaAnimatorEditor { target = Anim }.OnInspectorGUI();
		new BasicAnimatorEditor { target = Anim }.OnInspectorGUI();
		EditorGUILayout.edits.Clear();
		Assert.Equal(new UnityEngine.Object[] { Anim, Anim }, Undo.recorded.Select(R => R.objectToUndo));
		Assert.Equal(("inspected", "attack", AIM.LT, false, "idle"), (Anim.chara_title, Anim.pose_title, Anim.pose_aim, Anim.allow_pose_jump, Anim.firstAnimName));
		// No frame has run yet, so the renderer has no material and the inspector warns; after one
		// frame the warning is gone.
		Assert.Equal(new[] { "Material in MeshRenderer does not exists!" }, EditorGUILayout.helpBoxes);

		Frames(1);
		EditorGUILayout.helpBoxes.Clear();
		new PxlCharaAnimatorEditor { target = Anim }.OnInspectorGUI();
		Assert.Empty(EditorGUILayout.helpBoxes);
	}
}
