/*
 * Holds one image of a character: a colour texture and an indexed texture, either decoded from
 * embedded PNG bytes or taken as regions of shared atlases with UV rectangles. Its identity is an
 * id and an id2, joined into idstr, which is its key in the character's OImg. readFromBytes
 * decodes an image record and registers the image with the character only when valid is true. The
 * image also keeps links to the layers that use it, which getImportSource searches.
 */
using PixelLiner.PixelLinerLib;
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Globalization;

namespace PixelLiner
{

    public class PxlImage
    {
        /** Luster画像のみ */
        public const int TYPE_LUSTER = 0;

        /** Vector画像 ベクター画像３つがひとくくり */
        public const int TYPE_VECTOR = 2;

        /** Luster画像 と Vector３つが一括りになっている場合 */
        public const int TYPE_LUSTER_HAS_VECTOR = 8;

        /** イメージのタイプ */
        public int type = TYPE_LUSTER;

        /** PxlCharacter */
        public PxlCharacter pChar;

        /** Lusterイメージ */
        private Texture2D I;

        /** 色差分py イメージ */
        private Texture2D P;

        /// <summary>
        /// UV rectangle of this image inside its texture, in the 0 to 1 range; it is the full
        /// rectangle for an owned texture and a sub-rectangle after set_I or set_P.
        /// </summary>
        public Rect RectIUv = new Rect(0f, 0f, 1f, 1f);
        public Rect RectPUv = new Rect(0f, 0f, 1f, 1f);
        public PxlsImgAtlas AtlasI;
        public PxlsImgAtlas AtlasP;

        /** ベクターデータ */
        public PxlVectorData VecData;

        /** イメージの横幅 */
        public int width = 1;

        /** イメージの高さ */
        public int height = 1;

        /** ユニークな整数 */
        public uint id;

        /** ユニークな整数(とても大きい整数 16777215(16^6 - 1) */
        public double id2;

        /** インポート元のレイヤーへの参照 */
        private List<PxlLayer> ALink;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PxlImage(PxlCharacter _pChar, ByteArray SrcBytes = null)
        {
            pChar = _pChar;
            ALink = new List<PxlLayer>();
            if (SrcBytes != null)
            {
                readFromBytes(SrcBytes);
            }
            else
            {
                // New ids use a random id and an id2 taken from a static counter that all images
                // share; the counter starts at a random nonzero value and goes up by one for each
                // image.
                id = (uint)Random.Range(0, 0xfffff);
                if (id2_top == 0) id2_top = (uint)(1 + Random.Range(0, 0xfffffe));
                id2 = id2_top++;
            }
        }

        /// <summary>
        /// Restores the id from an idstr-style key; for example "EDI1a_42" gives id 0x1a = 26 and
        /// id2 42, and a key that does not match gets new random ids.
        /// </summary>
        public PxlImage(PxlCharacter _pChar, string key)
        {
            pChar = _pChar;
            Match m = RegIdstr.Match(key);
            ALink = new List<PxlLayer>();
            if (m.Success)
            {
                id = uint.Parse(m.Groups[1].Value, NumberStyles.HexNumber);
                id2 = double.Parse(m.Groups[2].Value);
            }
            else
            {
                id = (uint)Random.Range(0, 0xfffff);
                if (id2_top == 0) id2_top = (uint)(1 + Random.Range(0, 0xfffffe));
                id2 = id2_top++;
            }
        }

        /// <summary>
        /// readFromBytes into ByteArray
        /// </summary>
        public void readFromBytes(ByteArray Cd)
        {
            // A negative type ends reading here, so the image is never registered with the
            // character.
            this.type = Cd.readByte() - 22;
            if (this.type < 0)
            {
                return;
            }

            // This byte is read and its value is not used.
            Cd.readByte();
            id = Cd.readUnsignedInt();
            id2 = Cd.readDouble();

            if (type == TYPE_LUSTER || type == TYPE_LUSTER_HAS_VECTOR)
            {
                //color
                uint i32 = Cd.readUnsignedInt();
                // A length of zero means the record has no texture of this kind.
                if (i32 != 0)
                {
                    ByteArray BaPng = new ByteArray(0);
                    Cd.readBytes(BaPng, 0, i32);
                    I = createFromPngRawData(BaPng);
                    RectIUv.Set(0, 0, 1f, 1f);
                }

                //indexed
                i32 = Cd.readUnsignedInt();
                if (i32 != 0)
                {
                    ByteArray BaPng = new ByteArray(0);
                    Cd.readBytes(BaPng, 0, i32);

                    P = createFromPngRawData(BaPng);
                    RectPUv.Set(0, 0, 1f, 1f);
                }
            }

            // The size comes from the colour texture, as set_I takes it from an atlas.
            get_input_wh(ref width, ref height);
            if (valid) pChar.assignImage(this);
        }

        /// <summary>
        /// illust
        /// </summary>
        public bool valid
        {
            get
            {
                // Only luster types that have at least one texture, owned or from an atlas, count
                // as valid and get added to the character's OImg.
                return (type == TYPE_LUSTER || type == TYPE_LUSTER_HAS_VECTOR) && (I != null || P != null);
            }
        }

        public string idstr
        {
            get
            {
                // For example, id 26 and id2 42 give "EDI1a_42", which RegIdstr can parse back.
                return "EDI" + id.ToString("x") + "_" + id2.ToString();
            }
        }

        public static string getIdString(uint id, double id2)
        {
            return "EDI" + id.ToString("x") + "_" + id2.ToString();
        }

        /** タイプを返す */
        public int get_type()
        {
            return type;
        }

        public Texture2D get_I()
        {
            // An owned texture takes precedence, with the atlas image as the fallback.
            return I != null ? I : AtlasI == null ? null : AtlasI.getImage();
        }

        /// <summary>
        /// トリムする前のサイズを取得する
        /// </summary>
        /// <param name="w"></param>
        /// <param name="h"></param>
        public bool get_input_wh(ref int w, ref int h)
        {
            // An atlas's input size takes precedence over the texture's own size.
            if (AtlasI != null)
            {
                w = AtlasI.input_width;
                h = AtlasI.input_height;
                return true;
            }

            var _I = get_I();
            if (_I != null)
            {
                w = _I.width;
                h = _I.height;
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// アトラスデータで Luster を設定する
        /// </summary>
        /// <param name="Atlas"></param>
        /// <param name="Rc"></param>
        /// <returns></returns>
        public PxlImage set_I(PxlsImgAtlas Atlas, Rect Rc)
        {
            // UVs are the rectangle divided by the atlas input size; for example, a 256x128 atlas
            // and Rc (64,32,32,16) give (0.25,0.25,0.125,0.125).
            float wh = Atlas.input_width, hh = Atlas.input_height;
            AtlasI = Atlas;
            width = (int)Rc.width;
            height = (int)Rc.height;
            RectIUv.Set(Rc.x / wh, Rc.y / hh, Rc.width / wh, Rc.height / hh);
            return this;
        }

        public Texture2D get_P()
        {
            return P != null ? P : AtlasP == null ? null : AtlasP.getImage();
        }

        /// <summary>
        /// アトラスデータでパレットデータを設定する
        /// </summary>
        /// <param name="Atlas"></param>
        /// <param name="Rc"></param>
        /// <returns></returns>
        public PxlImage set_P(PxlsImgAtlas Atlas, Rect Rc)
        {
            float wh = Atlas.input_width, hh = Atlas.input_height;
            AtlasP = Atlas;
            // Same UV calculation as set_I, but width and height stay as they were.
            RectPUv.Set(Rc.x / wh, Rc.y / hh, Rc.width / wh, Rc.height / hh);
            return this;
        }

        public float draw_scale
        {
            get {
                // Uses the scale of the colour atlas, and 1 when there is no atlas.
                return AtlasI != null ? AtlasI.getDrawScale() : 1f;
            }
        }

        public PxlLayer getImportSource(PxlLayer L)
        {
            // Returns the first linked layer that is not marked by isRelevance, is not L itself,
            // and belongs to the same character as L.
            PxlCharacter p = L.pChar;
            int c = ALink.Count;
            for (int i = 0; i < c; i++) {
                if (ALink[i].isRelevance()) {
                    continue;
                }
                if (ALink[i] == L) {
                    continue;
                }
                if (ALink[i].pChar != p) {
                    continue;
                }
                return ALink[i];
            }
            return null;
        }

        /// <summary>
        /// ベクタデータ
        /// </summary>
        /// <param name="_Vc"></param>
        public PxlImage setVectorData(PxlVectorData _Vc)
        {
            // Giving the same object again changes nothing.
            if (VecData != null)
            {
                if (VecData == _Vc) return this;

                VecData = null;
            }

            VecData = _Vc;
            // Layer-mask vector data is kept only on luster images, which it turns into
            // TYPE_LUSTER_HAS_VECTOR; on any other type it is discarded.
            if (VecData != null && VecData.isLusterLayerMask())
            {
                if (type == TYPE_LUSTER_HAS_VECTOR || type == TYPE_LUSTER) type = TYPE_LUSTER_HAS_VECTOR;
                else VecData = null;
            }
            return this;
        }

        /// <summary>
        /// インポート用のレイヤー参照を登録
        /// </summary>
        /// <param name="L"></param>
        /// <returns></returns>
        public PxlImage assign(PxlLayer L)
        {
            // List.Add does not check for duplicates, so a layer assigned twice is stored twice
            // until it is removed twice.
            ALink.Add(L);
            return this;
        }

        /// <summary>
        /// インポート用のレイヤー参照を解除
        /// </summary>
        /// <param name="L"></param>
        /// <returns></returns>
        public PxlImage deassign(PxlLayer L)
        {
            ALink.Remove(L);
            return this;
        }

        /// <summary>
        /// destroy image object.
        /// </summary>
        public void Destroy()
        {
            VecData = null;
            // I and P are made from the file's bytes, so they are this image's own to destroy.
            if (I != null) Object.Destroy(I);
            if (P != null) Object.Destroy(P);
            I = P = null;
        }

        /// <summary>
        /// create texture from png binary
        /// </summary>
        public static Texture2D createFromPngRawData(ByteArray Ba)
        {
            // Returns null unless the bytes start with the two expected signature words and an
            // IHDR chunk; the width and height are read from that chunk.
            Ba.position = 0;
            if (Ba.readUnsignedInt() != 0x89504E47)
            {
                return null;
            }
            if (Ba.readUnsignedInt() != 0x0D0A1A0A)
            {
                return null;
            }

            Ba.readUnsignedInt();
            var type = Ba.readMultiByte(4, "utf-8");
            if (type != "IHDR")
            {
                return null;
            }

            var w = Ba.readUnsignedInt();
            var h = Ba.readUnsignedInt();
            // Rewinds so that LoadImage receives the full byte buffer.
            Ba.position = 0;

            Texture2D tex = new Texture2D((int)w, (int)h, RenderingTextureFormat, false, false);
            tex.filterMode = FilterMode.Point;
            tex.LoadImage(Ba.bytes);
            // Uploads without mipmaps; PxlsLoader.texture_unreadable decides whether the CPU copy
            // is released.
            tex.Apply(false, PxlsLoader.texture_unreadable);

            return tex;
        }

        /// <summary>
        /// Static and writable, so a change affects every texture created afterwards.
        /// </summary>
        public static TextureFormat RenderingTextureFormat = TextureFormat.ARGB32;

        /// <summary>
        /// ID に使用する id2
        /// </summary>
        private static uint id2_top = 0;

        /// <summary>
        /// Not anchored, so it matches an EDI pattern anywhere in the key.
        /// </summary>
        public static Regex RegIdstr = new Regex(@"EDI([0-9a-f]+)_(\d+)");

    }
}
