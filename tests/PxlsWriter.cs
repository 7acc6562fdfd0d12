// Writes .pxls bytes in the layout that PxlCharacter reads, built on ByteArray's
// writers, with blank PNGs; and runs the stand-in's frames until a character is loaded.
using System;
using System.IO;
using System.IO.Compression;
using PixelLiner;
using PixelLiner.PixelLinerLib;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Test-side description of one layer record. alpha is a percentage, zmx and zmy are zoom factors,
/// and rotR is the turn in radians.
/// </summary>
public class Layer
{
	public uint image;
	public float x, y, alpha = 100;
	public double zmx = 1, zmy = 1, rotR;
}

public class Frame
{
	public int crf60;
	public Layer[] layers;

	public Frame(int crf60, params Layer[] layers)
	{
		this.crf60 = crf60;
		this.layers = layers;
	}
}

public class Sequence
{
	public int aim, bodyx, loop_to;
	public Frame[] frames;

	public Sequence(int aim, params Frame[] frames)
	{
		this.aim = aim;
		this.frames = frames;
	}
}

public class Pose
{
	public string title, end_jump_title = "";
	public bool auto_flip;
	public int end_jump_loop_count;
	public Sequence[] sequences;

	public Pose(string title, params Sequence[] sequences)
	{
		this.title = title;
		this.sequences = sequences;
	}
}

public class PxlsWriter
{
	private ByteArray Ba = new ByteArray();

	public PxlsWriter()
	{
		// Each file starts with the two header constants, ahead of every section.
		Ba.writeUInt(PxlCharacter.file_header1);
		Ba.writeMultiByte(PxlCharacter.file_header2);
	}

	public PxlsWriter Section(string name, int count, Action<ByteArray> writeItems)
	{
		// A section is its name followed by one length-prefixed block, which holds the item count
		// and then the items. The count is whatever the caller passes and is not checked against
		// the items written, so a section with count 0 and no items can be made.
		ByteArray Body = new ByteArray();
		Body.writeUInt((uint)count);
		writeItems(Body);
		Ba.writeMultiByte(name);
		Ba.writeExtractBytes(Body);
		return this;
	}

	/** 色 PNG だけの画像 (id2 は 0) */
	public PxlsWriter Images(params (uint id, byte[] png)[] images)
	{
		return Section("%IMGS_SECTION%", images.Length, B => {
			foreach (var Img in images) {
				B.writeByte(22 + PxlImage.TYPE_LUSTER);
				B.writeByte(0);
				// Each image record holds the id, a double 0, the PNG as a length-prefixed block
				// and a trailing uint 0.
				B.writeUInt(Img.id);
				B.writeDouble(0);
				B.writeExtractBytes(new ByteArray(Img.png));
				B.writeUInt(0);
			}
		});
	}

	/** png が null なら外部テクスチャ (mode 1, size w×h) */
	public PxlsWriter Atlas(int margin, byte[] png, int w, int h, params (uint id, int x, int y, int width, int height)[] regions)
	{
		return Section("%PACK_SECTION%", 1, B => {
			B.writeByte(22);
			// Mode 1 marks an atlas whose texture comes from outside the file, and mode 0 marks
			// one with an embedded PNG.
			B.writeByte(png == null ? 1 : 0);
			B.writeByte(margin);
			B.writeUInt((uint)regions.Length);
			foreach (var R in regions) {
				B.writeUInt(R.id);
				B.writeDouble(0);
				B.writeUInt((uint)R.x);
				B.writeUInt((uint)R.y);
				B.writeUInt((uint)R.width);
				B.writeUInt((uint)R.height);
			}
			// An external atlas stores its declared width and height in place of PNG bytes. The
			// tests supply smaller textures against this size to get a draw scale of 2.
			if (png == null) {
				B.writeUInt((uint)w);
				B.writeUInt((uint)h);
			} else B.writeExtractBytes(new ByteArray(png));
		});
	}

	public PxlsWriter Vectors(uint id, params Vector3[] points)
	{
		return Section("%IMGV_SECTION%", 1, B => {
			B.writeUInt(id);
			B.writeDouble(0);
			B.writeByte(PxlVectorData.TYPE_VECTOR);
			B.writeByte(0);
			// Each point is three floats; the z values are what split the points into collider
			// paths in MeshTests.
			B.writeUInt((uint)points.Length);
			foreach (Vector3 P in points) {
				B.writeFloat(P.x);
				B.writeFloat(P.y);
				B.writeFloat(P.z);
			}
		});
	}

	public PxlsWriter Poses(params Pose[] poses)
	{
		return Section("%POSE_SECTION%", poses.Length, B => {
			foreach (Pose P in poses) writePose(B, P);
		});
	}

	private static void writePose(ByteArray B, Pose P)
	{
		// The pose header goes into its own length-prefixed block. Each sequence is then written
		// as an aim byte, a header block, a ushort frame count and its frames, and a 0 byte
		// follows the last sequence.
		ByteArray H = new ByteArray();
		H.writeByte(2);
		H.writeBool(P.auto_flip);
		H.writeBool(false);
		H.writeString(P.title);
		H.writeUShort(32);
		H.writeUShort(32);
		H.writeUShort((ushort)P.end_jump_loop_count);
		H.writeString(P.end_jump_title);
		H.writeUShort(0);
		H.writeString("");
		B.writeExtractBytes(H);
		foreach (Sequence Sq in P.sequences) {
			// Aim bytes are written offset by AIM_BYTE_CAP.
			B.writeByte(Sq.aim + PxlPose.AIM_BYTE_CAP);
			H = new ByteArray();
			H.writeByte(1);
			H.writeUShort(32);
			H.writeUShort(32);
			// bodyx and loop_to are the only sequence fields taken from Sequence; every other
			// field is written as 0.
			H.writeShort((short)Sq.bodyx);
			H.writeShort(0);
			H.writeShort(0);
			H.writeShort(0);
			H.writeShort((short)Sq.loop_to);
			H.writeUShort(0);
			B.writeExtractBytes(H);
			B.writeUShort((ushort)Sq.frames.Length);
			foreach (Frame F in Sq.frames) writeFrame(B, F);
		}
		B.writeByte(0);
	}

	private static void writeFrame(ByteArray B, Frame F)
	{
		ByteArray H = new ByteArray();
		H.writeByte(0);
		H.writeShort((short)F.crf60);
		H.writeString("frame");
		B.writeExtractBytes(H);
		B.writeShort((short)F.layers.Length);
		foreach (Layer L in F.layers) {
			B.writeUInt(L.image);
			B.writeDouble(0);
			B.writeByte(PxlLayer.TYPE_LUSTER);
			B.writeString("layer");
			// Casting to short truncates toward zero: an alpha of 50 becomes 5000 and an x of 12.5
			// becomes 125. This keeps a hundredth of a percent for alpha and a tenth of a pixel
			// for x and y.
			B.writeShort((short)(L.alpha * 100));
			B.writeShort((short)(L.x * 10));
			B.writeShort((short)(L.y * 10));
			B.writeDouble(L.zmx);
			B.writeDouble(L.zmy);
			B.writeDouble(L.rotR);
			B.writeUShort(0);
			B.writeUInt(0);
			B.writeByte(0);
			B.writeByte(0);
		}
	}

	public byte[] ToArray()
	{
		return toArray(Ba);
	}

	private static byte[] toArray(ByteArray B)
	{
		// The backing array can be longer than the data, so it is cut to Length.
		return B.bytes[..(int)B.Length];
	}

	/// <summary>
	/// A blank (transparent) PNG of the given size.
	/// </summary>
	public static byte[] Png(int width, int height)
	{
		ByteArray B = new ByteArray();
		// The PNG signature. The chunk lengths below are written by writeUInt, which puts the most
		// significant byte first, as PNG requires.
		B.writeULong(0x89504E470D0A1A0A);
		ByteArray Ihdr = new ByteArray();
		Ihdr.writeUInt((uint)width);
		Ihdr.writeUInt((uint)height);
		// Bit depth 8, colour type 6 (RGBA), then default compression, filter and interlace.
		Ihdr.writeBytes(new byte[] { 8, 6, 0, 0, 0 });
		chunk(B, "IHDR", toArray(Ihdr));
		MemoryStream Z = new MemoryStream();
		// Each row is one filter byte plus 4 bytes per pixel, all zero, so every pixel is
		// transparent. ZLibStream provides the zlib framing that IDAT needs. leaveOpen keeps Z
		// readable after disposing Zs flushes the compressed data.
		using (ZLibStream Zs = new ZLibStream(Z, CompressionLevel.Optimal, true)) Zs.Write(new byte[(width * 4 + 1) * height]);
		chunk(B, "IDAT", Z.ToArray());
		chunk(B, "IEND", new byte[0]);
		return toArray(B);
	}

	private static void chunk(ByteArray B, string type, byte[] data)
	{
		B.writeUInt((uint)data.Length);
		// The CRC covers the chunk type and data but not the length, so it starts after the
		// length.
		ulong start = B.position;
		B.writeMultiByte(type);
		B.writeBytes(data);
		uint crc = 0xFFFFFFFF;
		for (ulong i = start; i < B.position; i++) {
			crc ^= B.bytes[i];
			// Bitwise CRC-32 with the reflected polynomial 0xEDB88320, started at all ones and
			// inverted at the end, as PNG chunks use.
			for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
		}
		B.writeUInt(~crc);
	}

	/// <summary>
	/// Runs the stand-in's frames until done answers true, 300 at most.
	/// </summary>
	public static void RunUntil(Func<bool> done)
	{
		// The loop stops silently after 300 frames, so callers assert on the state themselves
		// afterwards.
		for (int i = 0; i < 300 && !done(); i++) Engine.RunFrame();
	}

	public static PxlCharacter Load(string title, byte[] bytes, bool autoFlipX = true, PxlsTexture[] external = null)
	{
		PxlCharacter C = PxlsLoader.loadCharacterASync(title, bytes, external, 16, autoFlipX);
		// Waiting for an error as well lets a broken file return as soon as the reader fails, with
		// errorOccured set.
		RunUntil(() => C.isLoadCompleted() || C.errorOccured());
		return C;
	}
}
