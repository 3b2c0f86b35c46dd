/*
 * Reads key=value settings from an INI file or from text and converts them to typed values on
 * request, and supplies small interpolation and rectangle-fitting helpers. IniParser builds a flat
 * dictionary, which Settings wraps and converts with the invariant culture. MathUtils keeps no
 * state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace JalmeVex
{
	internal class IniParser
	{
		/// <summary>
		/// Lines are trimmed. Blank lines, [section] headers and # comments are skipped, and a line
		/// needs '=' after at least one character. Sections are not tracked, so a repeated key
		/// keeps its last value, and a missing file yields an empty dictionary.
		/// </summary>
		public static Dictionary<string, string> ParseIniFile(string path)
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			if (File.Exists(path))
			{
				using (StreamReader streamReader = new StreamReader(path))
				{
					while (!streamReader.EndOfStream)
					{
						string line = streamReader.ReadLine().Trim();
						if (line.Length > 0 && line[0] != '[' && line[0] != '#')
						{
							int separator;
							if ((separator = line.IndexOf("=")) > 0)
							{
								string key = line.Substring(0, separator).Trim();
								string value = line.Substring(separator + 1).Trim().Trim('"');
								dictionary[key] = value;
							}
						}
					}
				}
			}
			return dictionary;
		}

		public static Dictionary<string, string> ParseIniText(string txt)
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			foreach (string text in txt.Split(new string[]
			{
				"\r\n",
				"\r",
				"\n"
			}, StringSplitOptions.RemoveEmptyEntries))
			{
				string line = text.Trim();
				if (line.Length > 0 && line[0] != '[' && line[0] != '#')
				{
					int separator;
					if ((separator = line.IndexOf("=")) > 0)
					{
						string key = line.Substring(0, separator).Trim();
						string value = line.Substring(separator + 1).Trim().Trim('"');
						dictionary[key] = value;
					}
				}
			}
			return dictionary;
		}
	}

	public class Settings
	{
		public Settings(string src, bool isFile = true)
		{
			if (isFile)
			{
				this._values = IniParser.ParseIniFile(src);
				return;
			}
			this._values = IniParser.ParseIniText(src);
		}

		public string this[string i]
		{
			get
			{
				return this.Value<string>(i);
			}
		}

		public bool ContainsKey(string key)
		{
			return this._values.ContainsKey(key);
		}

		/// <summary>
		/// A missing key reads as an empty string. A bool is true for anything but "0", so a
		/// missing key reads as true. Array types expect a bracketed list such as [1, 2.5], split
		/// on commas; each item is trimmed, unquoted and converted to the element type. A non-empty
		/// value without the brackets gives null.
		/// </summary>
		public T Value<T>(string key)
		{
			string value = "";
			if (this._values.ContainsKey(key))
			{
				value = this._values[key];
			}
			if (typeof(T) == typeof(bool))
			{
				return (T)Convert.ChangeType(value != "0", typeof(T));
			}
			if (typeof(Array).IsAssignableFrom(typeof(T)))
			{
				if (value[0] == '[' && value[value.Length - 1] == ']')
				{
					string[] items = value.Substring(1, value.Length - 2).Split(',');
					Type elementType = typeof(T).GetElementType();
					Array values = Array.CreateInstance(elementType, items.Length);
					for (int i = 0; i < items.Length; i++)
					{
						items[i] = items[i].Trim().Trim('"');
						values.SetValue(Convert.ChangeType(items[i], elementType, CultureInfo.InvariantCulture), i);
					}
					return (T)Convert.ChangeType(values, typeof(T), CultureInfo.InvariantCulture);
				}
				return (T)Convert.ChangeType(null, typeof(T));
			}
			return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
		}

		private Dictionary<string, string> _values = new Dictionary<string, string>();
	}

	public class MathUtils
	{
		/// <summary>
		/// Evaluates the cubic Bernstein form over four control points: t=0 gives p0 and t=1 gives
		/// p3.
		/// </summary>
		public static Vector3 QuadraticBezier(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
		{
			return 1f * Mathf.Pow(1f - t, 3f) * p0 + 3f * Mathf.Pow(1f - t, 2f) * t * p1 + 3f * (1f - t) * Mathf.Pow(t, 2f) * p2 + Mathf.Pow(t, 3f) * p3;
		}

		/// <summary>
		/// Treats t as a fractional index into chain: for [0, 10, 20] and t=1.25 it blends indices
		/// 1 and 2 by 0.25, giving 12.5. A t outside 0 to Length-1 returns 0.
		/// </summary>
		public static float ChainLerpFloat(float t, float[] chain)
		{
			int lower = Mathf.FloorToInt(t);
			int upper = Mathf.CeilToInt(t);
			if (t >= 0f && t <= chain.Length - 1)
			{
				float fraction = t - lower;
				if (fraction != 0f)
				{
					return (1f - fraction) * chain[lower] + fraction * chain[upper];
				}
				return chain[lower];
			}
			return 0f;
		}

		/// <summary>
		/// With Contain, it fits the source aspect inside target and centres it: source 200x100 in
		/// target 100x100 gives 100x50. Other modes and zero heights return a copy of target.
		/// </summary>
		public static Rect FitRectangle(Rect source, Rect target, ObjectFit fit = ObjectFit.Contain)
		{
			Rect result = new Rect(target);
			if (source.height == 0f || target.height == 0f)
			{
				return result;
			}
			float sourceAspect = source.width / source.height;
			float targetAspect = target.width / target.height;
			if (fit == ObjectFit.Contain)
			{
				if (sourceAspect > targetAspect)
				{
					result.width = target.width;
					result.height = target.width / sourceAspect;
				}
				else
				{
					result.height = target.height;
					result.width = target.height * sourceAspect;
				}
				result.center = target.center;
			}
			return result;
		}

		/// <summary>
		/// Gives the scale that fits source inside target at its own aspect: 200x100 into 100x100
		/// gives 0.5. Any zero side returns 1.
		/// </summary>
		public static float ContainScale(Rect source, Rect target)
		{
			float scale = 1f;
			if (source.width == 0f || source.height == 0f || target.width == 0f || target.height == 0f)
			{
				return scale;
			}
			float sourceAspect = source.width / source.height;
			float targetAspect = target.width / target.height;
			if (sourceAspect > targetAspect)
			{
				scale = target.width / source.width;
			}
			else
			{
				scale = target.height / source.height;
			}
			return scale;
		}
	}
}
