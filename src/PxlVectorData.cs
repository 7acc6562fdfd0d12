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
			this.type = (int)Ba.readByte();
			// Second header byte is read and discarded to keep the stream aligned.
			Ba.readByte();
			uint num = Ba.readUnsignedInt();
			// An existing point array is resized rather than replaced when data is read again.
			if (this.APts == null)
			{
				this.APts = new Vector3[num];
			}
			else
			{
				Array.Resize<Vector3>(ref this.APts, (int)num);
			}
			for (uint num2 = 0U; num2 < num; num2 += 1U)
			{
				this.APts[num2].Set(Ba.readFloat(), Ba.readFloat(), Ba.readFloat());
			}
		}

		/// <summary>
		/// Returns whether bytes remain, so the caller can loop until the stream is empty.
		/// </summary>
		public static bool progressVectorDataReading(ByteArray Ba, PxlCharacter Pc)
		{
			uint id = Ba.readUnsignedInt();
			double id2 = Ba.readDouble();
			string idString = PxlImage.getIdString(id, id2);
			PxlImage pxlImage = Pc.getImage(idString);
			if (pxlImage == null)
			{
				pxlImage = new PxlImage(Pc, idString);
				pxlImage.type = 2;
				Pc.assignImage(pxlImage);
			}
			PxlVectorData pxlVectorData = new PxlVectorData(pxlImage);
			pxlVectorData.readFromBytes(Ba);
			pxlImage.setVectorData(pxlVectorData);
			return Ba.bytesAvailable != 0UL;
		}

		/// <summary>
		/// Bit 0 of a point's z marks the start of a new path; the first point always starts one.
		/// E.g. flags on points 0 and 3 of 5 make paths [0..2] and [3..4].
		/// </summary>
		public void makeCollider(PolygonCollider2D Cld, float pixels_per_unit)
		{
			if (this.APts == null)
			{
				Cld.pathCount = 0;
				return;
			}
			int num = 1;
			int num2 = this.APts.Length;
			for (int i = 1; i < num2; i++)
			{
				if (((int)this.APts[i].z & 1) != 0)
				{
					num++;
				}
			}
			Cld.pathCount = num;
			int num3 = 0;
			num = 0;
			for (int i = 1; i <= num2; i++)
			{
				// i equal to the point count closes the last path.
				if (i == num2 || ((int)this.APts[i].z & 1) != 0)
				{
					Vector2[] array = new Vector2[i - num3];
					for (int j = num3; j < i; j++)
					{
						Vector2 vector = this.APts[j] / pixels_per_unit;
						// Y is negated because the point data grows downward while Unity's y grows
						// upward.
						vector.y = vector.y * -1f;
						array[j - num3] = vector;
					}
					Cld.SetPath(num++, array);
					num3 = i;
				}
			}
		}
	}
}
