// The host's part, played as Unity would: builds the scene and runs one frame a line of standard
// input, whose letters (a, d, w) are the keys held in that frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using PixelLiner;
using UnityEngine;

public static class Program
{
	public static void Main(string[] args)
	{
		string title = Path.GetFileName(args[0]).Split('.')[0];

		GameObject Ground = new GameObject("Ground");
		Ground.tag = "Ground";
		Ground.transform.localScale = new Vector3(10, 1, 1);
		Ground.AddComponent<BoxCollider2D>();

		AddLoader(title, new TextAsset(File.ReadAllBytes(args[0])));

		GameObject Chara = new GameObject("Character");
		Chara.transform.position = new Vector3(0, 2, 0);
		Chara.AddComponent<BoxCollider2D>();
		Chara.AddComponent<Rigidbody2D>();
		PxlCharaAnimator Anim = Chara.AddComponent<PxlCharaAnimator>();
		Anim.chara_title = title;
		Anim.pose_title = "stand";
		Chara.AddComponent<MyCharacter>();

		string line;
		while ((line = Console.ReadLine()) != null)
		{
			List<KeyCode> Held = new List<KeyCode>();
			if (line.Contains('a')) Held.Add(KeyCode.A);
			if (line.Contains('d')) Held.Add(KeyCode.D);
			if (line.Contains('w')) Held.Add(KeyCode.W);
			Engine.RunFrame(Held.ToArray());

			Vector3 p = Chara.transform.position;
			Mesh Shown = Chara.GetComponent<MeshFilter>().sharedMesh;
			Console.WriteLine(Time.frameCount + " " + p.x.ToString("0.000") + " " + p.y.ToString("0.000") + " " + Anim.pose_title + " " + Anim.pose_aim + " " + Anim.cframe_ + " " + (Shown == null ? 0 : Shown.vertexCount));
		}
	}

	/// <summary>
	/// A loader whose Targets hold one character, set before its Awake as Unity's scene loading
	/// sets serialized fields.
	/// </summary>
	public static PxlsLoader AddLoader(string title, TextAsset asset)
	{
		GameObject G = new GameObject("PxlsLoader");
		G.SetActive(false);
		PxlsLoader Loader = G.AddComponent<PxlsLoader>();
		FieldInfo Targets = typeof(PxlsLoader).GetField("Targets", BindingFlags.Instance | BindingFlags.NonPublic);
		Array Items = Array.CreateInstance(Targets.FieldType.GetElementType(), 1);
		object Item = Items.GetValue(0);
		Item.GetType().GetField("title").SetValue(Item, title);
		Item.GetType().GetField("assetFile").SetValue(Item, asset);
		Items.SetValue(Item, 0);
		Targets.SetValue(Loader, Items);
		G.SetActive(true);
		return Loader;
	}
}
