/*
 * Loads a one-frame character that has an embedded 16×16 image, an image in a declared 64×32
 * external atlas, and vector points for image 1. It then checks the meshes, sprites and collider
 * paths built from the frame's layers. At the 16 passed to the load, a 16-pixel image spans one
 * unit, and points are compared as rounded strings through Xy.
 */
using System;
using System.Linq;
using PixelLiner;
using UnityEngine;
using Xunit;

public class MeshTests
{
	static string Xy(params Vector3[] points)
	{
		// Adding 0.0 turns a rounded −0 into 0, so mirrored coordinates print the same as the
		// expected text.
		return string.Join(" ", points.Select(p => (Math.Round(p.x, 3) + 0.0) + "," + (Math.Round(p.y, 3) + 0.0)));
	}

	static PxlFrame Frame(string title, params Layer[] layers)
	{
		PxlCharacter C = PxlsWriter.Load(title, new PxlsWriter().Images((1, PxlsWriter.Png(16, 16)))
			.Atlas(0, null, 64, 32, (2, 0, 0, 16, 8))
			.Vectors(1, new Vector3(0, 0, 1), new Vector3(16, 0, 0), new Vector3(16, 32, 0), new Vector3(32, 0, 3), new Vector3(48, 16, 2))
			.Poses(new Pose("stand", new Sequence(2, new Frame(1, layers)))).ToArray(), true,
			PxlsTexture.ConvertTextureArray(new[] { new Texture2D(32, 16, TextureFormat.ARGB32, false, false) }));
		Assert.True(C.isLoadCompleted(), C.error_str);
		return C.getPose(0).getSequence(2).getFrame(0);
	}

	[Fact]
	public void AFramesMeshHasAQuadALayerMovedScaledAndMirrored()
	{
		PxlFrame F = Frame("drawn",
			new Layer { image = 1, x = 8, y = 4 },
			new Layer { image = 1, zmx = -1, alpha = 50 },
			new Layer { image = 1, x = 16, rotR = Math.PI / 2, zmy = 2 });
		Mesh M = F.getDrawnMesh();
		// The first layer's 8,4 pixels move the unit quad by 0.5 right and 0.25 down. The mirrored
		// quad lists its x values reversed. A quarter turn of the third layer with zmy 2 gives a
		// quad 2 wide and 1 high, and its 16 pixels start it at x 0.
		Assert.Equal("0,-0.75 0,0.25 1,0.25 1,-0.75 0.5,-0.5 0.5,0.5 -0.5,0.5 -0.5,-0.5 0,0.5 2,0.5 2,-0.5 0,-0.5", Xy(M.vertices));
		// The mirrored quad lists its corners in reverse order, which keeps the winding of its
		// flipped vertices.
		Assert.Equal(new[] { 0, 1, 2, 0, 2, 3, 4, 6, 5, 4, 7, 6, 8, 9, 10, 8, 10, 11 }, M.triangles);
		// An alpha of 50 gives 255 × 0.5 = 127.5, stored as 127.
		Assert.Equal(new byte[] { 255, 255, 255, 255, 127, 127, 127, 127, 255, 255, 255, 255 }, M.colors32.Select(c => c.a));
		// The vertices span x −0.5..2 and y −0.75..0.5, so the centre is 0.75, −0.125.
		Assert.Equal(new Vector3(0.75f, -0.125f, 0), M.bounds.center);

		// Without a rebuild, the same Mesh object comes back, moved by 16,−8 pixels, which is 1
		// and −0.5 units.
		Assert.Same(M, F.getDrawnMesh(false, 16, -8));
		Assert.Equal("1,-1.25 1,-0.25 2,-0.25 2,-1.25", Xy(M.vertices.Take(4).ToArray()));
		// A rebuilt mesh keeps the offset that it was asked for.
		F.getDrawnMesh(true, 16, -8);
		Assert.Equal("1,-1.25 1,-0.25 2,-0.25 2,-1.25", Xy(M.vertices.Take(4).ToArray()));
	}

	[Fact]
	public void ALayersQuadIsMadeNewPrependedOrAppended()
	{
		PxlLayer L = Frame("quad", new Layer { image = 1, x = 16, y = 16, rotR = Math.PI / 2, zmx = 2 }).getLayer(0);
		Assert.Equal((16, 16, 24, 24), (L.Img.width, L.Img.height, L.cvs_left, L.cvs_top));
		Mesh M = L.makeMesh(0, 0);
		// makeMesh ignores the layer's own position, turn and zoom and builds a plain unit quad at
		// the offset given.
		Assert.Equal("-0.5,-0.5 -0.5,0.5 0.5,0.5 0.5,-0.5", Xy(M.vertices));
		// Passing a mesh adds a quad to it: without the flag the new quad goes first, and with
		// true it goes last.
		L.makeMesh(16, 0, M);
		L.makeMesh(0, 16, M, true);
		Assert.Equal("0.5,-0.5 0.5,0.5 1.5,0.5 1.5,-0.5 -0.5,-0.5 -0.5,0.5 0.5,0.5 0.5,-0.5 -0.5,0.5 -0.5,1.5 0.5,1.5 0.5,0.5", Xy(M.vertices));
		Assert.Equal(new[] { 0, 1, 2, 0, 2, 3, 4, 5, 6, 4, 6, 7, 8, 9, 10, 8, 10, 11 }, M.triangles);
		Assert.Equal(12, M.uv.Length);

		// zmx 2 makes (1,0) into (2,0), the quarter turn sends that to (0,−2), and the layer's
		// 16,16 pixels add (1,−1), giving 1,−3.
		Assert.Equal("1,-3", Xy(L.getTransformMatrix().MultiplyPoint3x4(new Vector3(1, 0, 0))));
	}

	[Fact]
	public void ASpriteTakesTheLayersImageRectWithItsMargin()
	{
		PxlFrame F = Frame("sprites", new Layer { image = 1 }, new Layer { image = 2 });
		// A margin of 2 widens the 16×16 image rect to 20×20, starting at −2.
		Sprite S = F.getLayer(0).createImageSprite(2);
		Assert.Equal((new Rect(-2, -2, 20, 20), 16f), (S.rect, S.pixelsPerUnit));
		Assert.Same(F.getLayer(0).CreatedSprite, S);

		PxlLayer Packed = F.getLayer(1);
		Vector4 Border = new Vector4(1, 2, 3, 4);
		Sprite[] Forms = {
			Packed.createImageSprite(new Vector2(0, 0), 1),
			Packed.createImageSprite(new Vector2(0, 0), 1, 0, SpriteMeshType.FullRect, Border),
			Packed.createImageSprite(new Vector2(0, 0), 1, 0, SpriteMeshType.FullRect, Border, true)
		};
		// At draw scale 2, the 16×8 region becomes 8×4 at 8 pixels per unit, and a margin of 1
		// makes that 10×6. Its y of 16 − 4 − 1 = 11 is counted from the bottom of the 32×16
		// texture.
		foreach (Sprite Form in Forms) Assert.Equal((new Rect(-1, 11, 10, 6), 8f), (Form.rect, Form.pixelsPerUnit));
		// Without border arguments the sprite has a zero border. With the final flag set, it keeps
		// the border given.
		Assert.Equal(new Vector4(0, 0, 0, 0), Forms[0].border);
		Assert.Equal(Border, Forms[2].border);
	}

	[Fact]
	public void AColliderHasAPathForEachMarkedPoint()
	{
		PxlFrame F = Frame("collider", new Layer { image = 1 });
		PolygonCollider2D Cld = new GameObject("collider").AddComponent<PolygonCollider2D>();
		// The points are divided by 16 and their y is negated, so 16,32 becomes 1,−2. The five
		// points fall into two paths.
		F.getLayer(0).Img.VecData.makeCollider(Cld, 16);
		Assert.Equal(2, Cld.pathCount);
		Assert.Equal("0,0 1,0 1,-2", Xy(Cld.GetPath(0).Select(p => new Vector3(p.x, p.y)).ToArray()));
		Assert.Equal("2,0 3,-1", Xy(Cld.GetPath(1).Select(p => new Vector3(p.x, p.y)).ToArray()));

		// Vector data with no points clears every path from the collider.
		new PxlVectorData().makeCollider(Cld, 16);
		Assert.Equal(0, Cld.pathCount);
	}
}
