/*
 * Loads the config resource into static fields, and any key the text lacks keeps its default.
 */
using System;
using UnityEngine;

/// <summary>
/// The app's build-time configuration (store, bundle ID, version), read from the resource Sparrow/SparrowConfig
/// (one key=value a line).
/// </summary>
public static class SparrowConfigIO
{
	public static Sparrow.AndroidStore _store = Sparrow.AndroidStore.GooglePlay;
	public static string _bundleID = string.Empty;
	public static string _version = string.Empty;
	public static int _versionCode = 0;

	public static void Load()
	{
		TextAsset res = Resources.Load("Sparrow/SparrowConfig") as TextAsset;
		// Without the resource, an error is logged and all fields keep their defaults.
		if (res == null)
		{
			Debug.LogError("Sparrow config not found!");
			return;
		}

		foreach (string line in res.text.Split('\n'))
		{
			// Splitting only at the first '=' keeps any further '=' in the value. Lines without
			// '=' are skipped.
			string[] pair = line.Trim().Split(new char[] { '=' }, 2);
			if (pair.Length < 2)
				continue;

			// Unknown keys are ignored.
			switch (pair[0])
			{
			case "store": _store = (Sparrow.AndroidStore)Enum.Parse(typeof(Sparrow.AndroidStore), pair[1]); break;
			case "bundleID": _bundleID = pair[1]; break;
			case "version": _version = pair[1]; break;
			case "versionCode": _versionCode = int.Parse(pair[1]); break;
			}
		}
	}
}
