/*
 * Reads a character file incrementally and keeps what it reads: poses in APose, images in OImg,
 * and external textures in AExternalTexture. The file is a fixed header followed by 14-character
 * section names, each followed by a length-prefixed block. loadASync resets the state, and
 * loadProgress then advances a state machine held in load_phase by a bounded number of steps per
 * call. Each image or pose block is copied into BaS and consumed one item per step, and a pose
 * block must come after an image block. Completion and error both end in close, which drops the
 * byte buffers. Afterwards, reloadExternalTexture can put the loader into the RELOAD_IMAGE phase
 * to fetch missing textures from Resources.
 */
using System;
using System.Collections.Generic;
using PixelLiner.PixelLinerLib;
using UnityEngine;

namespace PixelLiner
{
    public class PxlCharacter
    {

        /// <summary>
        /// The stream must start with this value read as an unsigned int, followed by file_header2
        /// read as 4 UTF-8 bytes, or loading stops with "invalid header".
        /// </summary>
        public static readonly uint file_header1 = 0x7741A8FF;


        public static readonly string file_header2 = "PXLS";

        /// <summary>
        /// Every section name below is exactly this many characters long; for example
        /// "%IMGS_SECTION%" has 14.
        /// </summary>
        private static readonly int SCT_LEN = 14;

        private const string SEC_IMGS = "%IMGS_SECTION%";

        private const string SEC_IMGD = "%IMGD_SECTION%";

        private const string SEC_IMGV = "%IMGV_SECTION%";

        private const string SEC_POSE = "%POSE_SECTION%";

        private const string SEC_IMGS_PACKED = "%PACK_SECTION%";

        /** Error テキスト */
        public string error_str;

        /** タイトル */
        public string title = "";

        /** Imageキャッシュ */
        public Dictionary<string, PxlImage> OImg;

        /** Poseオブジェクトの配列 */
        public PxlPose[] APose;

        /** 外部イメージ */
        public string external_png_header = "";

        /// <summary>
        /// The enum values are ordered so that range checks work: ERROR is below INIT, and COMPLETE
        /// is above every working phase.
        /// </summary>
        private PxlCharacter.LP load_phase = PxlCharacter.LP.INIT;

        /** load中のTextAsset<byte[]> */
        private TextAsset LoadingAsset;

        /** load中のByteArray */
        private ByteArray LoadBytes;

        /** snippet展開したpart */
        private ByteArray BaS;

        /** イメージ数 */
        private int load_image_count = -1;

        /** イメージカウント */
        private int load_image_i = 0;

        /** ポーズ数 */
        private int load_pose_count = -1;

        /** フレームの総数 */
        public int frame_count = 0;

        /** 外部イメージ */
        private PxlsTexture[] AExternalTexture;

        /** このキャラクターのフレーム配列 */
        public PxlFrame[] AFrame;

        /** ピクセルユニット数. (初期値16) */
        public float pixelsPerUnit = 16f;

        /** スプライト描画時の水平反転設定 */
        public bool autoFlipX = true;

        /** トリムされていない */
        public bool full_cvs_render = false;

        /// <summary>
        /// Passed negated as the second argument of each PxlsTexture that loadExternalPngResource
        /// creates.
        /// </summary>
        public bool no_load_external_texture_on_first = false;

        /// <summary>
        /// isLoading and isLoadCompleted compare these numerically, so a new working phase must sit
        /// between INIT and COMPLETE.
        /// </summary>
        private enum LP
        {
            INIT = 0,
            ERROR = -1,
            PHASE_INIT = 10,
            P_IMG = 11,
            P_POSE = 12,
            P_IMG_PACKED = 15,
            P_IMG_VECTOR = 16,
            RENDER_FRAME = 20,
            RELOAD_IMAGE = 21,
            COMPLETE = 128
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="_title"></param>
        public PxlCharacter(string _title)
        {
            title = _title;
            APose = new PxlPose[0];
            OImg = new Dictionary<String, PxlImage>();

            // loadExternalPngResource appends the image index to this prefix, so external image 2
            // gets this string followed by "2".
            external_png_header = PxlsTexture.PxlsTexturePath(title + ".pxls", -1);

            PxlsLoader.assignChara(this);
        }

        /// <summary>
        /// フレームを読み込む
        /// </summary>
        /// <param name="Ta"></param>
        public bool loadASync(TextAsset Ta)
        {
            return loadASync(Ta.bytes);
        }
        public bool loadASync(byte[] bytes)
        {
            // A new load can start only from INIT or ERROR; during a load, a reload, or after
            // completion, the call returns false and changes nothing.
            if (load_phase != LP.INIT && load_phase != PxlCharacter.LP.ERROR)
            {
                return false;
            }
            LoadBytes = new ByteArray(bytes, false);
            LoadBytes.position = 0;
            load_phase = LP.INIT;
            BaS = null;
            error_str = "";

            // -1 means the section has not been seen yet; PHASE_INIT uses this to reject a pose
            // section that comes before any image section.
            load_image_count = load_pose_count = -1;
            frame_count = 0;
            AFrame = null;
            PxlsLoader.initLoadASync(this);

            return true;
        }

        /// <summary>
        /// 読み込む時に常駐するオブジェクトを開放する.
        /// </summary>
        public void close()
        {
            LoadBytes = null;
            BaS = null;
        }

        /// <summary>
        /// 読み込み中かどうか
        /// </summary>
        public bool isLoading()
        {
            // load_phase starts at INIT, so a character that has never been given data already
            // counts as loading, and so does the RELOAD_IMAGE phase.
            return load_phase >= PxlCharacter.LP.INIT && load_phase < LP.COMPLETE;
        }

        public bool isLoadCompleted()
        {
            return load_phase >= PxlCharacter.LP.COMPLETE;
        }

        public bool errorOccured()
        {
            return load_phase == PxlCharacter.LP.ERROR;
        }

        /// <summary>
        /// ポーズの数
        /// </summary>
        /// <returns></returns>
        public int countPoses()
        {
            return APose.Length;
        }

        /// <summary>
        /// ポーズを取得する
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public PxlPose getPose(int i)
        {
            // MathUtil.IsBetween is given 0, i and the array length; out-of-range indices return
            // null instead of throwing.
            return MathUtil.IsBetween(0, i, APose.Length) ? APose[i] : null;
        }

        /// <summary>
        /// Searches from the end, so when two poses share a title the one added last is returned.
        /// </summary>
        public PxlPose getPoseByName(string s)
        {
            for (int i = APose.Length - 1; i >= 0; i--)
            {
                if (APose[i].title == s) return APose[i];
            }
            return null;
        }

        /// <summary>
        /// ポーズの配列を返す
        /// </summary>
        /// <returns></returns>
        public PxlPose[] getPoseArray()
        {
            return APose;
        }

        /// <summary>
        /// The array is sized by frame_count, so frame_count must cover every frame the poses
        /// write; each pose writes from index i and returns the next free index.
        /// </summary>
        public PxlFrame[] ListupFrames()
        {
            PxlFrame[] AFrame = new PxlFrame[this.frame_count];
            int i = 0;
            for (int u = 0; u < APose.Length; u++)
            {
                i = APose[u].ListupFrames(AFrame, i, false);
            }
            return AFrame;
        }

        /// <summary>
        /// Imageオブジェクトを返す
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, PxlImage> getImageObject()
        {
            return OImg;
        }

        public ByteArray getLoadingBytes()
        {
            return LoadBytes;
        }

        //****************** オブジェクトの破棄

        /// <summary>
        /// オブジェクトを破棄する
        /// </summary>
        public void Destroy(bool no_dispose_image = false)
        {
            // With no_dispose_image the images and external textures are kept, and only the
            // loading state is stopped and cleared.
            if (!no_dispose_image)
            {
                foreach (var KeyValue in OImg)
                {
                    KeyValue.Value.Destroy();
                }
                OImg.Clear();
                releaseLoadedExternalTexture();
            }
            // Because isLoading is true in INIT, this also sets ERROR and logs "aborted" on a
            // character that was never loaded.
            loadAbort();
            close();
        }

        /// <summary>
        /// APIのローディングが完了する(APIスレッド)
        /// </summary>
        /// <returns>terminate loop</returns>
        private bool loadComplete()
        {
            // Clearing LoadBytes through close is what ends the while loop in loadProgress and
            // makes it return true.
            load_phase = LP.COMPLETE;
            close();
            return false;
        }

        /// <summary>
        /// Sets ERROR, logs the text and drops the buffers; the callers inside loadProgress return
        /// true themselves to stop the loop.
        /// </summary>
        public bool callError(String txt = "")
        {
            load_phase = LP.ERROR;
            Debug.Log(txt);
            close();
            this.error_str = txt;
            return false;
        }

        /// <summary>
        /// ローディング(API スレッド)
        /// </summary>
        /// <returns>terminate loop</returns>
        internal bool loadProgress(float loadSpeed)
        {
            // A reload reads no bytes: each call loads at most one missing texture, and once none
            // is left the phase becomes COMPLETE.
            if (load_phase == PxlCharacter.LP.RELOAD_IMAGE)
            {
                if (ReloadImageProgress())
                {
                    loadComplete();
                    return true;
                }
                return false;
            }

            // LoadBytes is null when loadASync was never called, or when close already ran after
            // completion or an error.
            if (LoadBytes == null)
            {
                callError("no initialization");
                return true;
            }

            uint i;
            // Step budget for this call: the loop runs exactly u times, so loadSpeed 1 gives 400
            // steps and loadSpeed 0.5 gives 200.
            int u = ((int)(400f * loadSpeed));
            bool first_c = false;

            // Also stops early once close clears LoadBytes after completion or an error.
            while ((u = u - 1) >= 0 && LoadBytes != null)
            {
                try
                {
                    switch (load_phase)
                    {
                        case LP.INIT:
                            if (LoadBytes.readUnsignedInt() != file_header1 || LoadBytes.readMultiByte(4, "utf-8") != file_header2)
                            {
                                callError("invalid header");
                                return true;
                            }
                            load_phase = LP.PHASE_INIT;
                            // Setting the budget to zero makes the header check use up this whole
                            // call; section reading starts on the next call.
                            u = 0;
                            break;

                        case LP.PHASE_INIT:
                            // Cleared so that the first step of the next section caps the
                            // remaining budget again.
                            first_c = false;

                            {
                                // When 14 or fewer bytes remain, s is empty and the default case
                                // treats this as the end of the data; note that exactly 14
                                // remaining bytes also counts as the end.
                                string s = (LoadBytes.bytesAvailable > (uint)SCT_LEN) ? LoadBytes.readMultiByte(SCT_LEN, "utf-8") : "";
                                switch (s)
                                {
                                    case SEC_IMGD:
                                        callError("does not support for compressed image data");
                                        return true;

                                    case SEC_IMGS:
                                    case SEC_IMGS_PACKED:
                                    case SEC_IMGV:
                                        // For example, s == "%PACK_SECTION%" selects P_IMG_PACKED,
                                        // "%IMGV_SECTION%" selects P_IMG_VECTOR, and
                                        // "%IMGS_SECTION%" selects P_IMG.
                                        load_phase = s == SEC_IMGS_PACKED ? PxlCharacter.LP.P_IMG_PACKED :
                                            (s == SEC_IMGV) ? LP.P_IMG_VECTOR : LP.P_IMG;
                                        // A uint block length comes next; the block is copied into
                                        // BaS, and its first uint is the number of items to read
                                        // one per step.
                                        i = LoadBytes.readUnsignedInt();
                                        BaS = new ByteArray(0);
                                        LoadBytes.readBytes(BaS, 0, i);
                                        BaS.position = 0;
                                        load_image_i = 0;
                                        load_image_count = ((int)BaS.readUnsignedInt());
                                        break;

                                    case SEC_POSE:
                                        if (load_image_count < 0)
                                        {
                                            callError("pose section must be after image section appear");
                                            return true;
                                        }
                                        load_phase = LP.P_POSE;
                                        i = LoadBytes.readUnsignedInt();
                                        BaS = new ByteArray(0);
                                        LoadBytes.readBytes(BaS, 0, i);
                                        BaS.position = 0;
                                        load_pose_count = ((int)BaS.readUnsignedInt());
                                        break;

                                    default:
                                        // The end of the data is accepted only when both counters
                                        // are exactly 0, so a file with no image section or no
                                        // pose section (count still -1) fails here.
                                        if (load_image_count == 0 && load_pose_count == 0)
                                        {
                                            loadComplete();
                                            break;
                                        }
                                        callError("invalid section header");
                                        return true;
                                }
                            }
                            break;

                        // Each call caps the budget once for a packed section, for example at
                        // ceil(50 * 1) = 50 steps when loadSpeed is 1.
                        case PxlCharacter.LP.P_IMG_PACKED:
                            if (!first_c)
                            {
                                first_c = true;
                                int alc = Mathf.CeilToInt(50f * loadSpeed);
                                if (u > alc) u = alc;
                            }

                            if (load_image_count > 0)
                            {
                                load_image_count--;
                                // Reads one atlas entry from BaS; load_image_i is the slot that
                                // loadExternalPngResource fills for this entry.
                                PxlsImgAtlas.readFromBytesStack(BaS, this);
                                load_image_i++;
                            }
                            else
                            {
                                // One extra step after the count reaches zero returns to section
                                // parsing and clears the atlas reading stack.
                                load_phase = LP.PHASE_INIT;
                                PxlsImgAtlas.clearLoadingStack();
                            }
                            break;

                        case PxlCharacter.LP.P_IMG:
                            if (!first_c)
                            {
                                first_c = true;
                                int alc = Mathf.CeilToInt(50f * loadSpeed);
                                if (u > alc) u = alc;
                            }

                            if (load_image_count > 0)
                            {
                                load_image_count--;
                                // The constructor reads one image from BaS and, if it is valid,
                                // adds itself to OImg through assignImage; nothing else keeps the
                                // object.
                                new PxlImage(this, BaS);
                            }
                            else
                            {
                                this.load_phase = LP.PHASE_INIT;
                            }
                            break;

                        case PxlCharacter.LP.P_IMG_VECTOR:
                            if (!first_c)
                            {
                                first_c = true;
                                // Vector sections get a larger per-call cap of ceil(100 *
                                // loadSpeed) steps.
                                int alc = Mathf.CeilToInt(100f * loadSpeed);
                                if (u > alc) u = alc;
                            }

                            if (load_image_count > 0)
                            {
                                load_image_count--;
                                // A false result ends the section before the counted items run
                                // out.
                                if (!PxlVectorData.progressVectorDataReading(BaS, this))
                                {
                                    load_phase = LP.PHASE_INIT;
                                }
                            }
                            else
                            {
                                this.load_phase = LP.PHASE_INIT;
                            }
                            break;

                        case PxlCharacter.LP.P_POSE:
                            if (!first_c)
                            {
                                first_c = true;
                            }
                            if (load_pose_count > 0)
                            {
                                load_pose_count--;
                                PxlPose Pose = new PxlPose(this);
                                // A pose that fails readFromBytes is dropped; APose grows by one
                                // element for each pose that is accepted.
                                if (Pose.readFromBytes(BaS))
                                {
                                    Array.Resize(ref APose, APose.Length + 1);
                                    APose[APose.Length - 1] = Pose;
                                }
                            }
                            else
                            if (load_pose_count == 0)
                            {
                                this.load_phase = LP.PHASE_INIT;
                            }
                            break;

                        default:
                            break;
                    }
                }
                catch (Exception exc)
                {
                    // Any exception while reading, such as reading past the end of a block,
                    // becomes a load error with the exception text.
                    callError(exc.ToString() + " ... bytes reading error occured");
                    return true;
                }
            }
            // A null LoadBytes here means the loop ended through completion or an error; only the
            // completed case is left as it is.
            if (LoadBytes == null)
            {
                if (!isLoadCompleted())
                {
                    callError("ByteArray is unexpectedly finished.");
                }
                return true;
            }
            // false means there is more to read and loadProgress must be called again.
            return false;
        }

        /** 外部イメージをクラスからロードする (stack asset version) */
        public bool ReloadImageProgress()
        {
            // Returns false right after loading one texture, so each call starts at most one
            // Resources.Load; true means no texture with a path is still missing an image.
            if (AExternalTexture == null) return true;
            int pxltx_c = AExternalTexture.Length;
            for (int pxltx_i = 0; pxltx_i < pxltx_c; pxltx_i++)
            {
                PxlsTexture TxEm = AExternalTexture[pxltx_i];
                if (TxEm.Image == null && TxEm.texture_path != null)
                {
                    TxEm.assignImage(Resources.Load<Texture2D>(TxEm.texture_path));
                    return false;
                }
            }
            return true;
        }

        /** 外部イメージ DataSize の解析(API スレッド) */
        internal PxlsTexture loadExternalPngResource(PxlsImgAtlas Atlas, int width, int height, Texture2D TextureEmbed=null)
        {
            // Finds or creates the external texture slot at index load_image_i and grows the array
            // as needed; the slot's path is external_png_header followed by that index.
            PxlsTexture TxEm = null;
            if (AExternalTexture == null)
            {
                AExternalTexture = new PxlsTexture[1];
            }

            if (AExternalTexture.Length <= load_image_i)
            {
                Array.Resize(ref AExternalTexture, load_image_i + 1);
            }

            if (AExternalTexture.Length > load_image_i)
            {
                TxEm = AExternalTexture[load_image_i];
                if (TxEm == null)
                {
                    AExternalTexture[load_image_i] = TxEm = new PxlsTexture(external_png_header + load_image_i, !no_load_external_texture_on_first);
                }
                TxEm.assignSizeFromBinary(width, height);
            }

            return TxEm;
        }

        /// <summary>
        /// Appends the given textures after any existing ones, for example 2 existing plus 3 given
        /// gives 5, and returns this for chaining.
        /// </summary>
        public PxlCharacter AddExternalPng(PxlsTexture[] ATx)
        {
            if (ATx == null) return this;
            int c = ATx.Length;
            int index = 0;
            if (AExternalTexture == null) AExternalTexture = new PxlsTexture[c];
            else
            {
                index = AExternalTexture.Length;
                Array.Resize(ref AExternalTexture, index + c);
            }

            for (int i = 0; i < c; i++)
            {
                AExternalTexture[index++] = ATx[i];
            }
            return this;
        }

        /// <summary>
        /// 外部イメージの配列を返す (stack asset version)
        /// </summary>
        /// <returns></returns>
        public PxlsTexture[] getExternalTextureArray()
        {
            return AExternalTexture;
        }

        /// <summary>
        /// 読みこまれた外部イメージを開放する
        /// </summary>
        public void releaseLoadedExternalTexture()
        {
            // Calls Unload(true) on every entry in the array.
            if (AExternalTexture == null) return;
            int pxltx_c = AExternalTexture.Length;
            for (int pxltx_i = 0; pxltx_i < pxltx_c; pxltx_i++)
            {
                AExternalTexture[pxltx_i].Unload(true);
            }
        }

        /// <summary>
        /// 外部イメージを再度ロードする
        /// </summary>
        public bool reloadExternalTexture()
        {
            // Refused while isLoading is true, which includes a character that was never loaded,
            // since INIT counts as loading.
            if (AExternalTexture == null || isLoading()) return false;
            int pxltx_c = AExternalTexture.Length;
            bool result = false;
            for (int pxltx_i = 0; pxltx_i < pxltx_c; pxltx_i++)
            {
                PxlsTexture TxEm = AExternalTexture[pxltx_i];
                if (TxEm.Image == null)
                {
                    result = true;
                    break;
                }
            }

            if (result)
            {
                // Enters the reload phase only when at least one texture has no Image;
                // loadProgress then loads them one per call.
                load_phase = LP.RELOAD_IMAGE;
                PxlsLoader.initLoadASync(this);
            }
            return result;
        }

        // Image使用時

        public void assignImage(PxlImage pImg)
        {
            // Keyed by idstr, so a second image with the same id and id2 replaces the first.
            OImg[pImg.idstr] = pImg;
        }

        public PxlImage getImage(String idstr)
        {
            if (OImg.ContainsKey(idstr)) {
                return OImg[idstr];
            }
            return null;
        }
        /// <summary>
        /// ロードをキャンセルする
        /// </summary>
        public void loadAbort()
        {
            // Only changes state while loading; a completed or failed load is left as it is.
            if (isLoading())
            {
                callError("aborted");
            }
        }
    }
}
