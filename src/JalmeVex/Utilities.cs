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
		/// Reads key=value lines into a dictionary. Section headers and # comments are skipped and
		/// sections are ignored, so later duplicates overwrite earlier ones. A missing file yields
		/// an empty dictionary.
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
						string text2 = streamReader.ReadLine().Trim();
						if (text2.Length > 0 && text2[0] != '[' && text2[0] != '#')
						{
							int num;
							// The index must be greater than 0, so lines starting with '=' or
							// without '=' are ignored. The value may itself contain '='.
							if ((num = text2.IndexOf("=")) > 0)
							{
								string text3 = text2.Substring(0, num).Trim();
								// Surrounding double quotes are stripped from the value.
								string text4 = text2.Substring(num + 1).Trim().Trim(new char[]
								{
									'"'
								});
								dictionary[text3] = text4;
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
				string text2 = text.Trim();
				if (text2.Length > 0 && text2[0] != '[' && text2[0] != '#')
				{
					int num;
					if ((num = text2.IndexOf("=")) > 0)
					{
						string text3 = text2.Substring(0, num).Trim();
						string text4 = text2.Substring(num + 1).Trim().Trim(new char[]
						{
							'"'
						});
						dictionary[text3] = text4;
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
		/// A missing key reads as an empty string. Conversions use the invariant culture.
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
				// Any value other than "0" is true, including a missing key.
				return (T)((object)Convert.ChangeType(value != "0", typeof(T)));
			}
			if (typeof(Array).IsAssignableFrom(typeof(T)))
			{
				// Arrays are written as [a, b, c]. An empty or missing value throws here because
				// value[0] is out of range.
				if (value[0] == '[' && value[value.Length - 1] == ']')
				{
					string[] array = value.Substring(1, value.Length - 2).Split(new char[]
					{
						','
					});
					Type elementType = typeof(T).GetElementType();
					Array array2 = Array.CreateInstance(elementType, array.Length);
					for (int i = 0; i < array.Length; i++)
					{
						array[i] = array[i].Trim().Trim(new char[]
						{
							'"'
						});
						array2.SetValue(Convert.ChangeType(array[i], elementType, CultureInfo.InvariantCulture), i);
					}
					return (T)((object)Convert.ChangeType(array2, typeof(T), CultureInfo.InvariantCulture));
				}
				// A non-bracketed value gives null for arrays.
				return (T)((object)Convert.ChangeType(null, typeof(T)));
			}
			return (T)((object)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture));
		}

		private Dictionary<string, string> _values = new Dictionary<string, string>();
	}

	public class MathUtils
	{
		/// <summary>
		/// Despite the name, this is a cubic Bezier through four control points.
		/// </summary>
		public static Vector3 QuadraticBezier(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
		{
			return 1f * Mathf.Pow(1f - t, 3f) * p0 + 3f * Mathf.Pow(1f - t, 2f) * t * p1 + 3f * (1f - t) * Mathf.Pow(t, 2f) * p2 + Mathf.Pow(t, 3f) * p3;
		}

		/// <summary>
		/// Linear interpolation along chain at fractional index t. For example, t=1.25 over {0, 4,
		/// 8} gives 5. Outside 0..Length-1 it returns 0.
		/// </summary>
		public static float ChainLerpFloat(float t, float[] chain)
		{
			int num = Mathf.FloorToInt(t);
			int num2 = Mathf.CeilToInt(t);
			if (t >= 0f && t <= (float)(chain.Length - 1))
			{
				float num3 = t - (float)num;
				if (num3 != 0f)
				{
					return (1f - num3) * chain[num] + num3 * chain[num2];
				}
				return chain[num];
			}
			return 0f;
		}

		/// <summary>
		/// Only Contain is applied. Other fit modes return target unchanged, as does a zero height.
		/// </summary>
		public static Rect FitRectangle(Rect source, Rect target, ObjectFit fit = ObjectFit.Contain)
		{
			Rect result = new Rect(target);
			if (source.height == 0f || target.height == 0f)
			{
				return result;
			}
			float num = source.width / source.height;
			float num2 = target.width / target.height;
			if (fit == ObjectFit.Contain)
			{
				if (num > num2)
				{
					result.width = target.width;
					result.height = target.width / num;
				}
				else
				{
					result.height = target.height;
					result.width = target.height * num;
				}
				result.center = target.center;
			}
			return result;
		}

		/// <summary>
		/// Scale that fits source inside target while keeping its aspect. Any zero dimension yields
		/// 1.
		/// </summary>
		public static float ContainScale(Rect source, Rect target)
		{
			float num = 1f;
			if (source.width == 0f || source.height == 0f || target.width == 0f || target.height == 0f)
			{
				return num;
			}
			float num2 = source.width / source.height;
			float num3 = target.width / target.height;
			if (num2 > num3)
			{
				num = target.width / source.width;
			}
			else
			{
				num = target.height / source.height;
			}
			return num;
		}
	}
}
