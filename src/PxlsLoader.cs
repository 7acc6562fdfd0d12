/*
 * Keeps a static, title-keyed registry of PxlCharacter objects and drives their step-by-step
 * loading. The load overloads turn TextAsset or byte input, with optional external textures, into
 * a call to one byte[] overload that builds and configures the character; assets listed in the
 * inspector are loaded from Awake. initLoadASync queues characters and starts a coroutine on a
 * single shared instance that calls loadProgress on each of them every frame until they report
 * completion. Other components, such as PxlCharaAnimator, look characters up by title here and
 * then poll isLoadCompleted.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using PixelLiner.PixelLinerLib;

namespace PixelLiner
{
	public class PxlsLoader : MonoBehaviour
	{
		/// <summary>
		/// Serialized so the inspector can list assets; Awake reads these entries once and then
		/// drops them.
		/// </summary>
		[System.Serializable]
		private struct PxlsLoaderItems
		{
			public TextAsset assetFile;
			public string title;
			[SerializeField]
			public Texture2D[] ExternalPng;
		}

		// Staticから呼ばれるもの
		private static PxlsLoader Instance;
		[SerializeField]
		private PxlsLoaderItems[] Targets;

		/// <summary>
		/// Created lazily by the first assign or load; while it is null, getPxlCharacter returns
		/// null for any title.
		/// </summary>
		private static Dictionary<string, PxlCharacter> OPxlChara;

		public static bool deny_overload = true;
		public static float loadSpeed = 1f;

		public float pixelsPerUnit = 16;
		public bool autoFlipX = true;

		public static bool texture_unreadable = true;

		public static void assignChara (PxlCharacter C)
		{
			if (OPxlChara == null)
				OPxlChara = new Dictionary<string, PxlCharacter> ();
			// An existing title keeps its first character, and later characters with the same
			// title are ignored.
			if (!OPxlChara.ContainsKey (C.title)) {
				OPxlChara [C.title] = C;
			}
		}

		/// <summary>
		/// 既にロードされているPxlCharacterを取得する
		/// </summary>
		public static PxlCharacter getPxlCharacter (string title)
		{
			if (OPxlChara == null)
				return null;
			if (OPxlChara.ContainsKey (title)) {
				return OPxlChara [title];
			}
			return null;
		}

		/// <summary>
		/// 既にロードされているPxlCharacterを破棄する
		/// </summary>
		public static void disposeCharacter (string title, bool dispose_image = true)
		{
			PxlCharacter Ch = PxlsLoader.getPxlCharacter (title);
			if (Ch != null) {
				// Removed from the registry before Destroy, so later lookups by this title return
				// null; dispose_image is passed inverted to Destroy.
				OPxlChara.Remove (title);
				Ch.Destroy (!dispose_image);
			}
		}



		/// <summary>
		/// Resourcesから非同期ロード
		/// </summary>
		public static PxlCharacter loadCharacterASyncFromResources (string title, string TextAssetPath, bool loadExternalTexture, float _pixelsPerUnit, bool autoFlipX = true)
		{
			// 拡張PNGを読み込むよ
			PxlCharacter Ch = PxlsLoader.loadCharacterASync (title, Resources.Load<TextAsset> (TextAssetPath), _pixelsPerUnit, autoFlipX);
			if (Ch != null) {
				Ch.external_png_header = PxlsTexture.PxlsTexturePath (TextAssetPath, -1);
				if (loadExternalTexture) {
					int k = 0;
					List<PxlsTexture> AList = null;
					// Probes numbered texture paths from 0 upward and stops at the first whose
					// image is null, so a gap in the numbering ends the scan.
					while (true) {
						PxlsTexture PngTx = new PxlsTexture (PxlsTexture.PxlsTexturePath (TextAssetPath, k++), true);
						if (PngTx.Image == null) {
							break;
						}
						if (AList == null) {
							AList = new List<PxlsTexture> (4);
						}
						AList.Add (PngTx);
					}
					// AListは1つでもあればNot null
					if (AList != null) {
						Ch.AddExternalPng (AList.ToArray ());
					}
				}
			}
			return Ch;
		}

		public static PxlCharacter loadCharacterASync (string title, TextAsset Ta, float _pixelsPerUnit, bool autoFlipX = true)
		{
			if (Ta == null)
				return null;
			return loadCharacterASync (title, Ta.bytes, null, _pixelsPerUnit, autoFlipX);
		}
		public static PxlCharacter loadCharacterASync (string title, TextAsset Ta, Texture2D[] ExternalTextureArray, float _pixelsPerUnit, bool autoFlipX = true)
		{
			if (Ta == null)
				return null;
			return loadCharacterASync (title, Ta.bytes, PxlsTexture.ConvertTextureArray (ExternalTextureArray), _pixelsPerUnit, autoFlipX);
		}
		public static PxlCharacter loadCharacterASync (string title, byte[] Ta, float _pixelsPerUnit, bool autoFlipX = true)
		{
			if (Ta == null)
				return null;
			return loadCharacterASync (title, Ta, null, _pixelsPerUnit, autoFlipX);
		}
		public static PxlCharacter loadCharacterASync (string title, byte[] Ta, PxlsTexture[] ExternalTextureArray, float _pixelsPerUnit, bool autoFlipX = true)
		{
			if (OPxlChara == null)
				OPxlChara = new Dictionary<string, PxlCharacter> ();
			// An empty title is replaced by one built from the registry size, for example
			// "Character3" when three characters are registered.
			if (title == "") {
				title = "Character" + OPxlChara.Count;
			}
			// A duplicate title returns null and leaves the registered character in place.
			if (OPxlChara.ContainsKey (title)) {
				Debug.Log ("Character " + title + " already exists!");
				return null;
			}
			var P = new PxlCharacter (title);
			P.pixelsPerUnit = _pixelsPerUnit;
			P.autoFlipX = autoFlipX;
			// When loadASync returns false, null is returned and no external textures are
			// attached.
			if (P.loadASync (Ta)) {
				P.AddExternalPng (ExternalTextureArray);
				return P;
			}
			return null;
		}
		public static PxlCharacter reloadCharacterASync (string title, byte[] Ta)
		{
			if (OPxlChara == null || !OPxlChara.ContainsKey (title)) {
				Debug.Log ("Character " + title + " does not exists!");
				return null;
			}
			PxlCharacter pre = OPxlChara [title];
			// Removed first so the duplicate-title check in loadCharacterASync lets the new load
			// through; if that load fails, the old character is put back and returned.
			OPxlChara.Remove (title);
			PxlCharacter P = PxlsLoader.loadCharacterASync (title, Ta, pre.getExternalTextureArray (), pre.pixelsPerUnit, pre.autoFlipX);
			if (P == null) {
				Debug.Log ("Unknown error: loading pxls \"" + title + "\"");
				OPxlChara [title] = pre;
				return pre;
			}
			// The previous character is destroyed only once the new one has taken its title.
			pre.Destroy (false);
			return P;
		}

		/// <summary>
		/// PxlCharacterの読み込みが完了したかどうかを返す
		/// </summary>
		public static bool isLoadCompletedAll ()
		{
			if (Instance == null || Instance.Targets != null)
				return true;
			if (OPxlChara == null)
				return true;
			
			foreach (var i in OPxlChara) {
				if (!i.Value.isLoadCompleted ())
					return false;
			}

			return true;
		}

		public void Awake ()
		{
			Instance = this;
			// Targets is cleared afterwards so these assets load only once, and the component
			// stays disabled until initLoadASync enables it.
			if (this.Targets != null) {
				if (Targets.Length > 0) {
					int Cnt = Targets.Length;
					for (int i = 0; i < Cnt; i++) {
						PxlsLoaderItems T = Targets [i];
						// With deny_overload set, titles that are already registered are skipped.
						if (deny_overload && getPxlCharacter (T.title) != null) {
							Debug.Log ("Character \"" + T.title + "\" already loaded");
						} else if (T.assetFile != null) {
							loadCharacterASync (T.title, T.assetFile, T.ExternalPng, this.pixelsPerUnit, this.autoFlipX);
						} else {
							Debug.Log ("Asset file \"" + T.title + "\" does not exists on resources");
						}
					}
				}
				Targets = null;
			}
			this.enabled = false;
		}

		private static List<PxlCharacter> ALoading = null;
		public static void initLoadASync (PxlCharacter C)
		{
			// The first queued character starts the coroutine, attaching an instance to the main
			// camera's object or to a new GameObject when there is none; later characters join the
			// running list unless already in it.
			if (ALoading == null) {
				ALoading = new List<PxlCharacter> (1);
				ALoading.Add (C);
				if (Instance == null) {
					Camera MainCam = Camera.main;
					GameObject Gob = (MainCam == null)? new GameObject ("__PxlsLoader_Instance"): MainCam.gameObject;
					Instance = Gob.AddComponent<PxlsLoader> ();
				}
				Instance.enabled = true;
				Instance.StartCoroutine ("loadProgressCoroutine");
			} else if (ALoading.IndexOf (C) == -1) {
				ALoading.Add (C);
			}
		}

		private System.Collections.IEnumerator loadProgressCoroutine ()
		{
			yield return null;
			int notYet;
			// loadSpeed is split among the queued characters, so a loadSpeed of 1 with 4
			// characters gives each 0.25.
			float fpm = PxlsLoader.loadSpeed / ALoading.Count;
			int i;
			while (true) {
				notYet = 0;
				for (i = 0; i < ALoading.Count; i++) {
					PxlCharacter C = ALoading [i];
					if (C != null) {
						// A finished character's slot is set to null rather than removed, so
						// indices stay stable and the list keeps its length.
						if (C.loadProgress (fpm))
							ALoading [i] = null;
						else
							notYet++;
					}
				}
				yield return null;
				// The share is recomputed over the unfinished characters, so two remaining get 0.5
				// each. The loop exits only when i equals Count, so characters appended during the
				// yield get another pass.
				if (notYet > 0)
					fpm = PxlsLoader.loadSpeed / notYet;
				else if (i == ALoading.Count)
					break;
			}
			// Clearing the list lets the next initLoadASync start a fresh coroutine.
			ALoading = null;
			Instance.enabled = false;
		}
	}
}
