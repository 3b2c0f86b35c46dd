// Stand-in for the tweening plug-in: iTween's linear value tweens.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour
{
	static readonly List<iTween> tweens = new List<iTween>();

	float from;
	float to;
	float time;
	float elapsed;
	Action<object> onUpdate;

	public static Hashtable Hash(params object[] args)
	{
		var table = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2)
			table[args[i]] = args[i + 1];
		return table;
	}

	public static void ValueTo(GameObject target, Hashtable args)
	{
		iTween tween = target.AddComponent<iTween>();
		tween.from = Convert.ToSingle(args["from"]);
		tween.to = Convert.ToSingle(args["to"]);
		tween.time = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1f;
		tween.onUpdate = args["onupdate"] as Action<object>;
		tweens.Add(tween);
	}

	public static void Stop()
	{
		foreach (iTween tween in tweens)
		{
			if (tween != null)
				Destroy(tween);
		}
		tweens.Clear();
	}

	void Update()
	{
		elapsed += Time.deltaTime;
		bool done = elapsed >= time;
		// Progress here is always linear and no easetype key is read, whereas iTween eases with
		// easeOutExpo by default.
		float value = done ? to : from + (to - from) * elapsed / time;
		// Removed before the last call, so a failing callback cannot keep the tween alive.
		if (done)
		{
			tweens.Remove(this);
			Destroy(this);
		}
		if (onUpdate != null)
			onUpdate(value);
	}
}
