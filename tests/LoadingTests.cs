/*
 * Loads characters from .pxls bytes made by PxlsWriter in three ways: through a loader added to
 * the scene, directly from code, and from a resources folder with numbered texture files. The
 * tests check titles, refusal of duplicates, disposal, and the release and reload of external
 * textures. They also check that each reader error stops the load, and what the image, atlas,
 * vector and pose sections become. PxlsLoader keeps characters by title, so each test loads under
 * its own title.
 */
using System.IO;
using PixelLiner;
using UnityEngine;
using Xunit;

public class LoadingTests
{
	static Layer L(uint image)
	{
		return new Layer { image = image };
	}

	static byte[] OnePose(string title = "stand")
	{
		// One 8×8 image with id 1, and one pose with a single one-frame sequence stored for aim 2.
		return new PxlsWriter().Images((1, PxlsWriter.Png(8, 8))).Poses(new Pose(title, new Sequence(2, new Frame(1, L(1))))).ToArray();
	}

	[Fact]
	public void TheLoaderInTheSceneLoadsItsTargetsOverFrames()
	{
		Program.AddLoader("scene", new TextAsset(OnePose()));
		// Loading is spread over frames, so nothing is complete until frames run.
		Assert.False(PxlsLoader.isLoadCompletedAll());
		PxlsWriter.RunUntil(PxlsLoader.isLoadCompletedAll);
		PxlCharacter C = PxlsLoader.getPxlCharacter("scene");
		Assert.True(C.isLoadCompleted());
		Assert.Equal("stand", C.getPose(0).title);
	}

	[Fact]
	public void LoadingFromCodeNamesTitlesAndRefusesDuplicates()
	{
		PxlCharacter C = PxlsWriter.Load("code", OnePose());
		Assert.True(C.isLoadCompleted());
		Assert.Same(C, PxlsLoader.getPxlCharacter("code"));
		// A second load under a taken title returns null, and the first character stays
		// registered.
		Assert.Null(PxlsLoader.loadCharacterASync("code", OnePose(), 16));
		// An empty title gets a generated name starting with "Character", and the character is
		// registered under that name.
		PxlCharacter Untitled = PxlsLoader.loadCharacterASync("", OnePose(), 16);
		Assert.StartsWith("Character", Untitled.title);
		Assert.Same(Untitled, PxlsLoader.getPxlCharacter(Untitled.title));
		PxlsWriter.RunUntil(Untitled.isLoadCompleted);
		PxlsLoader.disposeCharacter(Untitled.title);

		// Disposing destroys the textures made from the file's bytes.
		Texture2D Tx = C.getImage("EDI1_0").get_I();
		PxlsLoader.disposeCharacter("code");
		Assert.True(Tx == null);
	}

	[Theory]
	[InlineData("bad header", "invalid header")]
	[InlineData("compressed", "does not support for compressed image data")]
	[InlineData("poses first", "pose section must be after image section appear")]
	[InlineData("truncated", "ERROR_EOF")]
	[InlineData("no poses", "invalid section header")]
	public void TheReadersErrorsEndTheLoad(string title, string error)
	{
		byte[] good = OnePose();
		// The five cases are: eight bytes that are not the header; a %IMGD_SECTION% block, which
		// the reader refuses as compressed; a pose section ahead of the images; a good file
		// missing its last 20 bytes; and images with no pose section after them.
		byte[] bytes = title == "bad header" ? new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }
			: title == "compressed" ? new PxlsWriter().Section("%IMGD_SECTION%", 0, B => { }).ToArray()
			: title == "poses first" ? new PxlsWriter().Poses().Images().ToArray()
			: title == "truncated" ? good[..(good.Length - 20)]
			: new PxlsWriter().Images((1, PxlsWriter.Png(8, 8))).ToArray();
		// Load waits for either completion or an error, so every broken file returns here with
		// errorOccured set.
		PxlCharacter C = PxlsWriter.Load(title, bytes);
		Assert.True(C.errorOccured());
		Assert.Contains(error, C.error_str);
		PxlsLoader.disposeCharacter(title);
	}

	static string Resources(string name, byte[] pxls, params byte[][] textures)
	{
		// Puts the .pxls file at name.bytes and each texture at name.bytes.texture_i.png in a
		// temporary folder, then points UnityEngine.Resources.folder at that folder.
		string folder = Path.Combine(Path.GetTempPath(), "pxls-resources-" + name);
		Directory.CreateDirectory(folder);
		File.WriteAllBytes(Path.Combine(folder, name + ".bytes"), pxls);
		for (int i = 0; i < textures.Length; i++) File.WriteAllBytes(Path.Combine(folder, name + ".bytes.texture_" + i + ".png"), textures[i]);
		UnityEngine.Resources.folder = folder;
		return name;
	}

	static byte[] ExternalAtlas(string pose)
	{
		// The atlas has no PNG, so it declares an external 64×32 texture holding image 7 at 0,0
		// with a size of 16×16.
		return new PxlsWriter().Atlas(0, null, 64, 32, (7, 0, 0, 16, 16)).Poses(new Pose(pose, new Sequence(2, new Frame(1, L(7))))).ToArray();
	}

	[Fact]
	public void LoadingFromResourcesTakesTheNumberedTextures()
	{
		string name = Resources("fromres", ExternalAtlas("stand"), PxlsWriter.Png(32, 16));
		// The texture found is 32×16, half the declared 64×32, which gives image 7 a draw_scale of
		// 2.
		PxlCharacter C = PxlsLoader.loadCharacterASyncFromResources("fromres", name, true, 16);
		PxlsWriter.RunUntil(C.isLoadCompleted);
		Assert.Single(C.getExternalTextureArray());
		Texture2D Tx = C.getImage("EDI7_0").get_I();
		Assert.Equal(32, Tx.width);
		Assert.Equal(2f, C.getImage("EDI7_0").draw_scale);
	}

	[Fact]
	public void ReloadDisposeAndExternalTexturesLoadedAgain()
	{
		string name = Resources("reload", ExternalAtlas("stand"), PxlsWriter.Png(32, 16));
		PxlCharacter C = PxlsLoader.loadCharacterASyncFromResources("reload", name, true, 16);
		PxlsWriter.RunUntil(C.isLoadCompleted);

		// Releasing the texture leaves the image without one. reloadExternalTexture starts a new
		// load that finishes over frames.
		C.releaseLoadedExternalTexture();
		Assert.Null(C.getImage("EDI7_0").get_I());
		Assert.True(C.reloadExternalTexture());
		PxlsWriter.RunUntil(C.isLoadCompleted);
		Assert.Equal(32, C.getImage("EDI7_0").get_I().width);

		// The reload builds a new character object from new bytes and registers it under the same
		// title in place of the old one.
		PxlCharacter Next = PxlsLoader.reloadCharacterASync("reload", ExternalAtlas("walk"));
		Assert.NotSame(C, Next);
		PxlsWriter.RunUntil(Next.isLoadCompleted);
		Assert.Same(Next, PxlsLoader.getPxlCharacter("reload"));
		Assert.Equal("walk", Next.getPose(0).title);
		// The old character's textures were let go with it; the new one loads them again.
		Assert.True(Next.reloadExternalTexture());
		PxlsWriter.RunUntil(Next.isLoadCompleted);
		Assert.Equal(32, Next.getImage("EDI7_0").get_I().width);

		PxlsLoader.disposeCharacter("reload");
		Assert.Null(PxlsLoader.getPxlCharacter("reload"));
	}

	[Fact]
	public void TheFileGivesImagesAtlasesVectorsAndPoses()
	{
		// In the file, x and y are stored ×10 and alpha ×100 as shorts. The 12.5 therefore goes
		// out as 125 and reads back as 12.5.
		Pose P = new Pose("walk", new Sequence(2,
			new Frame(4, new Layer { image = 1, x = 12.5f, y = -3, alpha = 50, zmx = 2, rotR = 0.5 }),
			new Frame(8, L(2), L(3))) { bodyx = 5, loop_to = 1 });
		byte[] bytes = new PxlsWriter()
			.Images((1, PxlsWriter.Png(16, 8)))
			.Atlas(2, PxlsWriter.Png(64, 64), 0, 0, (2, 10, 4, 20, 12))
			.Atlas(0, null, 128, 64, (3, 32, 0, 32, 32))
			.Vectors(1, new Vector3(1, 2, 1), new Vector3(3, 4, 0))
			.Poses(new Pose("stand", new Sequence(2, new Frame(1, L(1)))), P).ToArray();
		PxlCharacter C = PxlsWriter.Load("contents", bytes, true, PxlsTexture.ConvertTextureArray(new[] { new Texture2D(64, 32, TextureFormat.ARGB32, false, false) }));
		Assert.True(C.isLoadCompleted(), C.error_str);

		PxlImage Embedded = C.getImage("EDI1_0");
		Assert.Equal(16, Embedded.get_I().width);
		Assert.Equal(new Vector3(3, 4, 0), Embedded.VecData.APts[1]);

		PxlImage Packed = C.getImage("EDI2_0");
		Assert.Equal(64, Packed.get_I().width);
		Assert.Equal((16, 8), (Packed.width, Packed.height));
		// The UV y is counted from the bottom: 64 − 6 − 8 = 50. For example, x 12/64 comes from 10
		// plus the margin of 2.
		Assert.Equal(new Rect(12 / 64f, 50 / 64f, 16 / 64f, 8 / 64f), Packed.RectIUv);

		PxlImage External = C.getImage("EDI3_0");
		Assert.Equal(64, External.get_I().width);
		Assert.Equal(2f, External.draw_scale);
		// Region 32,0 of size 32×32 in the 128×64 declared space gives x 32/128 = 0.25, width
		// 0.25, height 32/64 = 0.5, and bottom y (64 − 32)/64 = 0.5.
		Assert.Equal(new Rect(0.25f, 0.5f, 0.25f, 0.5f), External.RectIUv);

		PxlPose Walk = C.getPoseByName("walk");
		Assert.Same(Walk, C.getPose(1));
		// A pose index past the last one gives null.
		Assert.Null(C.getPose(2));
		PxlSequence Sq = Walk.getSequence(2);
		Assert.Equal((5, 1, 2), (Sq.bodyx, Sq.loop_to, Sq.countFrames()));
		Assert.Equal((4, 8), (Sq.getFrame(0).crf60, Sq.getFrame(1).crf60));
		PxlLayer Ly = Sq.getFrame(0).getLayer(0);
		Assert.Equal((12.5f, -3f, 50f, 2f, 0.5f), (Ly.x, Ly.y, Ly.alpha, Ly.zmx, Ly.rotR));
		Assert.Same(Packed, Sq.getFrame(1).getLayer(0).Img);
		// frame_count totals the frames of every pose: 1 in stand plus 2 in walk. ListupFrames
		// lists them in pose order.
		Assert.Equal(3, C.frame_count);
		Assert.Equal(2, Walk.countFrames());
		Assert.Equal(new[] { C.getPose(0).getSequence(2).getFrame(0), Sq.getFrame(0), Sq.getFrame(1) }, C.ListupFrames());
	}
}
