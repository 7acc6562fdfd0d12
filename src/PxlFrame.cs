/*
 * Holds one frame of a sequence as an ordered array of layers, together with its cross-fade and
 * end timing values. readFromBytes fills the layers from a length-prefixed header and passes the
 * header's version byte to each layer. cpFlip makes a copy whose layers are flipped copies. The
 * frame can also keep one PxlMeshDrawer and rebuild or offset its mesh on request.
 */
using System;
using PixelLiner.PixelLinerLib;
using UnityEngine;

namespace PixelLiner
{
    /// <summary>
    /// フレームを表すクラス
    /// </summary>
    public class PxlFrame
    {
        /** このフレームの属性 */
        public String name = "";

        /** クロスフェード60fps */
        public int crf60 = 1;

        /** end 60fps あと何frame で次のフレームに移行するか */
        public int endf60 = 0;

        /** フレームの持つレイヤー */
        public PxlLayer[] ALay;

        /** シーケンスクラス */
        public PxlSequence pSq;

        /// <summary>
        /// Cached mesh builder; getDrawnMesh creates it on first use, Apply rebuilds it, and
        /// releaseDrawnMesh drops it.
        /// </summary>
        public PxlMeshDrawer DrawnMesh;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="_pSq"></param>
        /// <param name="_ALay"></param>
        public PxlFrame(PxlSequence _pSq, PxlLayer[] _ALay = null)
        {
            pSq = _pSq;
            ALay = _ALay != null ? _ALay : new PxlLayer[0];
        }

        public int countLayers()
        {
            return ALay.Length;
        }

        public PxlLayer getLayer(int i)
        {
            // Indexes the array directly, so an index outside 0 to countLayers() - 1 throws.
            return ALay[i];
        }

        public PxlLayer getLayerByName(string t)
        {
            int c = ALay.Length;
            for (int i = 0; i < c; i++)
            {
                if (ALay[i].name == t) return ALay[i];
            }
            return null;
        }

        public PxlLayer[] getLayerArray()
        {
            return ALay;
        }

        /// <summary>
        /// 手前にあるレイヤーの画像を返す
        /// </summary>
        /// <returns></returns>
        public Texture2D getImageTexture()
        {
            // Uses the first layer's colour texture, so the frame must have at least one layer.
            return ALay[0].Img.get_I();
        }

        /// <summary>
        /// このフレームを反転して複製して返す
        /// </summary>
        /// <param name="tSq"></param>
        /// <param name="flip_x"></param>
        /// <param name="flip_y"></param>
        /// <returns></returns>
        public PxlFrame cpFlip(PxlSequence tSq, bool flip_x = true, bool flip_y = false)
        {
            // The copy takes name and crf60, and its layers are flipped copies whose parent is the
            // new frame.
            int i;
            int c = this.countLayers();
            PxlLayer[] ALay_ = new PxlLayer[c];
            PxlFrame Fcp = new PxlFrame(tSq, ALay_);
            Fcp.name = this.name;
            Fcp.crf60 = this.crf60;
            for (i = 0; i < c; i++)
            {
                ALay_[i] = ALay[i].cpFlip(Fcp, flip_x, flip_y);
            }
            return Fcp;
        }

        // save and load

        /// <summary>
        /// Bytes でこのフレームを読み込む
        /// </summary>
        /// <param name="BaBase"></param>
        public bool readFromBytes(ByteArray BaBase)
        {
            // The header block is read by its uint length into BaTmp, so extra header bytes do not
            // move BaBase.
            ByteArray BaTmp = new ByteArray(0);

            uint u = BaBase.readUnsignedInt();
            BaBase.readBytes(BaTmp, 0, u);

            int vers;
            try
            {
                vers = BaTmp.readByte();
                crf60 = BaTmp.readShort();
                name = BaTmp.readString("utf-8");
                // An optional trailing byte is read when present, and its value is not used.
                if (BaTmp.bytesAvailable > 0) BaTmp.readUByte();
            }
            catch (Exception e)
            {
                // Wraps any header read failure with this frame's identifier.
                throw new Exception("Error in loading PxlFrame " + ToString() + ":" + e.Message);
            }

            int s;
            s = BaBase.readShort();
            // The array is sized to the stored layer count and then shrunk to the layers that read
            // successfully; for example, 3 stored layers with one failure leave 2, and zero
            // successes make this return false.
            Array.Resize(ref ALay, s);
            int i = 0;
            for (int a = 0; a < s; a++)
            {
                PxlLayer LNew = new PxlLayer(this);
                if (LNew.readFromBytes(BaBase, vers))
                {
                    ALay[i++] = LNew;
                }
            }
            Array.Resize(ref ALay, i);
            return i > 0;
        }

        public PxlCharacter pChar
        {
            get { return pSq == null ? null : pSq.pChar; }
        }

        public PxlPose pPose
        {
            get { return pSq == null ? null : pSq.pPose; }
        }

        /// <summary>
        /// フレーム識別子を返す
        /// </summary>
        /// <returns></returns>
        public override String ToString()
        {
            return pSq.ToString() + ':' + index;
        }

        /// <summary>
        /// インデックス
        /// </summary>
        public int index
        {
            // Found by searching the parent sequence; a frame with no sequence reports 0.
            get { return pSq == null ? 0 : pSq.IndexOf(this); }
        }

        public void Apply()
        {
            if (DrawnMesh != null)
            {
                DrawnMesh.makeMesh(this);
            }
        }

        /// <summary>
        /// The first call always builds the mesh; later calls rebuild it only when refine is set
        /// and otherwise just move it by the given pixel offsets.
        /// </summary>
        public Mesh getDrawnMesh(bool refine = false, float offset_pixel_x = 0, float offset_pixel_y = 0)
        {
            if (DrawnMesh == null)
            {
                DrawnMesh = new PxlMeshDrawer();
                refine = true;
            }
            if (refine) DrawnMesh.makeMesh(this, offset_pixel_x, offset_pixel_y);
            else DrawnMesh.Offset(offset_pixel_x, offset_pixel_y);
            return DrawnMesh.getMesh();
        }

        public void releaseDrawnMesh()
        {
            DrawnMesh = null;
        }
    }

}
