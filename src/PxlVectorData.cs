/*
 * Holds the points read from binary data for a PxlImage and builds PolygonCollider2D paths from
 * them. progressVectorDataReading reads one record's image id, then finds or creates a vector-type
 * image on the character. It parses the points, attaches them to that image, and reports whether
 * bytes remain so a caller can keep looping.
 */
using System;
using UnityEngine;
using PixelLiner.PixelLinerLib;

namespace PixelLiner
{
	public class PxlVectorData
	{
		public static readonly int TYPE_LUSTER = 0;
		public static readonly int TYPE_VECTOR = 2;
		public static readonly int TYPE_LUSTER_HAS_VECTOR = 8;

		private PxlImage Img;
		public Vector3[] APts;
		public int type = 0;

		public PxlVectorData(PxlImage _Img = null) {
			this.Img = _Img;
		}

		public bool isLusterLayerMask()
		{
			return this.type == PxlVectorData.TYPE_LUSTER_HAS_VECTOR;
		}

		public void readFromBytes(ByteArray Ba)
		{
			// The record layout is a type byte, one skipped byte, a uint count, and then count
			// float triples.
			this.type = Ba.readByte();
			Ba.readByte();
			uint count = Ba.readUnsignedInt();
			if (this.APts == null)
			{
				this.APts = new Vector3[count];
			}
			else
			{
				Array.Resize<Vector3>(ref this.APts, (int)count);
			}
			for (uint i = 0; i < count; i++)
			{
				this.APts[i].Set(Ba.readFloat(), Ba.readFloat(), Ba.readFloat());
			}
		}

		public static bool progressVectorDataReading(ByteArray Ba, PxlCharacter Pc)
		{
			uint id = Ba.readUnsignedInt();
			double id2 = Ba.readDouble();
			string idString = PxlImage.getIdString(id, id2);
			PxlImage Img = Pc.getImage(idString);
			if (Img == null)
			{
				Img = new PxlImage(Pc, idString);
				Img.type = PxlImage.TYPE_VECTOR;
				Pc.assignImage(Img);
			}
			PxlVectorData VecData = new PxlVectorData(Img);
			VecData.readFromBytes(Ba);
			Img.setVectorData(VecData);
			return Ba.bytesAvailable != 0;
		}

		public void makeCollider(PolygonCollider2D Cld, float pixels_per_unit)
		{
			if (this.APts == null)
			{
				Cld.pathCount = 0;
				return;
			}
			// A point whose z has bit 0 set starts a new path. The first point always starts one,
			// so counting begins at index 1. For example, z flags 0,0,1,0 give the paths [0,1] and
			// [2,3].
			int paths = 1;
			int len = this.APts.Length;
			for (int i = 1; i < len; i++)
			{
				if (((int)this.APts[i].z & 1) != 0)
				{
					paths++;
				}
			}
			Cld.pathCount = paths;
			int path_start = 0;
			paths = 0;
			for (int i = 1; i <= len; i++)
			{
				if (i == len || ((int)this.APts[i].z & 1) != 0)
				{
					Vector2[] APath = new Vector2[i - path_start];
					for (int j = path_start; j < i; j++)
					{
						// Pixel coordinates are divided by pixels_per_unit, and y is negated
						// because image y grows downward.
						Vector2 pt = this.APts[j] / pixels_per_unit;
						pt.y = pt.y * -1f;
						APath[j - path_start] = pt;
					}
					Cld.SetPath(paths++, APath);
					path_start = i;
				}
			}
		}
	}
}
