/*
 * Reads poses built by PxlsWriter and checks how the eight aims are filled in. With flipping on, a
 * missing aim is mirrored from its opposite; with flipping off, every aim shares the stored
 * sequence. A stored aim outside the eight is skipped. The last test checks how CAim maps a
 * direction to an aim.
 */
using PixelLiner;
using PixelLiner.PixelLinerLib;
using Xunit;

public class PoseTests
{
	static Frame F(float x)
	{
		return new Frame(1, new Layer { image = 1, x = x });
	}

	static PxlPose Read(string title, bool autoFlipX, params Pose[] poses)
	{
		PxlCharacter C = PxlsWriter.Load(title, new PxlsWriter().Images((1, PxlsWriter.Png(8, 8))).Poses(poses).ToArray(), autoFlipX);
		Assert.True(C.isLoadCompleted(), C.error_str);
		return C.getPose(0);
	}

	[Fact]
	public void AnAimLeftOutIsMirroredFromItsOpposite()
	{
		// Only aim R is stored, with bodyx 4 and a layer at x 3.
		PxlPose P = Read("mirror", true, new Pose("stand", new Sequence((int)AIM.R, F(3)) { bodyx = 4 }));
		PxlSequence R = P.getSequence((int)AIM.R), L = P.getSequence((int)AIM.L);
		Assert.NotSame(R, L);
		Assert.True(P.isFlipped((int)AIM.L));
		// Mirroring negates bodyx and each layer's x and sets zmx to −1.
		Assert.Equal(-4, L.bodyx);
		Assert.Equal(-3f, L.getFrame(0).getLayer(0).x);
		Assert.Equal(-1f, L.getFrame(0).getLayer(0).zmx);
		// Every one of the eight aims ends up with a sequence.
		for (int aim = 0; aim < 8; aim++) Assert.NotNull(P.getSequence(aim));
		Assert.True(P.isFlipped((int)AIM.BL));
		Assert.False(P.isFlipped((int)AIM.T));
		Assert.Equal(1, P.countFrames());
	}

	[Fact]
	public void WithoutMirroringEveryAimSharesTheStoredOne()
	{
		PxlPose P = Read("share", false, new Pose("up", new Sequence((int)AIM.T, F(0))));
		for (int aim = 0; aim < 8; aim++) Assert.Same(P.getSequence((int)AIM.T), P.getSequence(aim));
		Assert.False(P.isValidAim((int)AIM.L));
	}

	[Fact]
	public void AStoredAimOutsideTheEightIsReadPastAndDropped()
	{
		PxlPose P = Read("badaim", false,
			new Pose("stand", new Sequence(9, F(7)), new Sequence((int)AIM.L, F(2))),
			new Pose("next", new Sequence((int)AIM.R, F(5))));
		// The sequence stored for aim 9 is read past and dropped. With flipping off, R shares the
		// L sequence, whose x is 2. The next pose is still read intact.
		Assert.Equal(2f, P.getSequence((int)AIM.R).getFrame(0).getLayer(0).x);
		Assert.Equal(5f, P.pChar.getPoseByName("next").getSequence((int)AIM.R).getFrame(0).getLayer(0).x);
	}

	[Fact]
	public void EachAimPointsInItsOwnSector()
	{
		for (int aim = 0; aim < 8; aim++) Assert.Equal((AIM)aim, CAim.get_aim_r(0, 0, CAim._XD(aim, 1), CAim._YD(aim, 1)));
		// Each aim owns a 45° sector centred on its direction. 10,4 lies about 21.8° up and stays
		// R, while 10,5 lies about 26.6° up and crosses into TR. y grows upward, so 1,1 to 1,2 is
		// T.
		Assert.Equal((AIM.R, AIM.TR, AIM.T), (CAim.get_aim_r(0, 0, 10, 4), CAim.get_aim_r(0, 0, 10, 5), CAim.get_aim_r(1, 1, 1, 2)));
		// AIM.ALL and −1 both fall outside the valid aims.
		Assert.False(CAim.valid((int)AIM.ALL));
		Assert.False(CAim.valid(-1));
	}
}
