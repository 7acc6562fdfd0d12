/*
 * Drives a character made of a collider, a Rigidbody2D, PxlCharaAnimator and MyCharacter over a
 * ground collider, one frame at a time. It checks that the pose and position follow a fall, a
 * landing, walking with D and A, and a jump with W. Every pose of the loaded file uses the same
 * single-layer frame, so only the pose titles and aims differ.
 */
using PixelLiner;
using PixelLiner.PixelLinerLib;
using UnityEngine;
using Xunit;

public class CharacterTests
{
	[Fact]
	public void TheCharacterWalksJumpsFallsAndLands()
	{
		Frame F = new Frame(6, new Layer { image = 1 });
		PxlsWriter.Load("platformer", new PxlsWriter().Images((1, PxlsWriter.Png(16, 16)))
			.Poses(new Pose("stand", new Sequence(2, F)), new Pose("walk", new Sequence(2, F, F)), new Pose("jump", new Sequence(2, F)), new Pose("fall", new Sequence(2, F))).ToArray());
		GameObject Ground = new GameObject("Ground");
		Ground.tag = "Ground";
		Ground.transform.localScale = new Vector3(10, 1, 1);
		Ground.AddComponent<BoxCollider2D>();
		GameObject G = new GameObject("platformer");
		// The ground is 10 wide and 1 high and centred on the origin, so its top is at y 0.5. A
		// 1-high box resting on it has its centre at y 1. Starting at y 1.5 puts the character in
		// the air on the first frame.
		G.transform.position = new Vector3(0, 1.5f, 0);
		G.AddComponent<BoxCollider2D>();
		G.AddComponent<Rigidbody2D>();
		PxlCharaAnimator Anim = G.AddComponent<PxlCharaAnimator>();
		Anim.chara_title = "platformer";
		Anim.pose_title = "stand";
		G.AddComponent<MyCharacter>();

		Engine.RunFrame();
		Assert.Equal("fall", Anim.pose_title);
		PxlsWriter.RunUntil(() => Anim.poseIs("stand"));
		Assert.Equal(1f, G.transform.position.y);

		for (int i = 0; i < 10; i++) Engine.RunFrame(KeyCode.D);
		Assert.Equal(("walk", AIM.R), (Anim.pose_title, Anim.pose_aim));
		Assert.True(G.transform.position.x > 0.4f);
		// With D still held, adding A on this frame is enough to turn the aim left.
		Engine.RunFrame(KeyCode.D, KeyCode.A);
		Assert.Equal(AIM.L, Anim.pose_aim);
		// The newest key wins for as long as it is held, whichever was held first.
		Engine.RunFrame(KeyCode.A);
		Engine.RunFrame(KeyCode.A, KeyCode.D);
		Engine.RunFrame(KeyCode.A, KeyCode.D);
		Assert.Equal(AIM.R, Anim.pose_aim);

		Engine.RunFrame(KeyCode.W);
		Assert.Equal("jump", Anim.pose_title);
		PxlsWriter.RunUntil(() => Anim.poseIs("fall"));
		Assert.True(G.transform.position.y > 1.5f);
		PxlsWriter.RunUntil(() => Anim.poseIs("stand"));
		Assert.Equal(1f, G.transform.position.y);

		for (int i = 0; i < 200; i++) Engine.RunFrame(KeyCode.D);
		// After 200 frames of walking right, the character stops at x 4.9, compared to three
		// decimals.
		Assert.Equal(4.9f, G.transform.position.x, 3);
		Ground.SetActive(false);
	}
}
