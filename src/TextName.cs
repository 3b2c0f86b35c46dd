/*
 * Shows a library string in the sibling Text, formatted with arguments if any are set. It rebuilds
 * the text only when StringLibrary.language differs from the language last shown.
 */
using UnityEngine;
using UnityEngine.UI;
using JalmeVex;

public class TextName : MonoBehaviour
{
	public void SetLibrary(StringLibrary library)
	{
		this.m_Library = library;
		this.m_CurrentLanguage = "";
		this.Update();
	}

	public void SetArguments(params object[] args)
	{
		this.m_Arguments = args;
		this.m_CurrentLanguage = "";
		this.Update();
	}

	private void Start()
	{
		this.Update();
	}

	private void Update()
	{
		if (this.m_Library == null)
		{
			// Falls back to the shared DefaultLibrary when no library was set.
			this.m_Library = TextName.DefaultLibrary;
		}
		if (this.m_Library != null && this.m_CurrentLanguage != StringLibrary.language)
		{
			Text component = base.GetComponent<Text>();
			if (component != null)
			{
				if (this.m_Arguments.Length != 0)
				{
					// The library string acts as a format pattern: "{0} of {1}" with the arguments
					// 3 and 5 shows "3 of 5".
					component.text = string.Format(this.m_Library.get(this.m_TextName, ""), this.m_Arguments);
				}
				else
				{
					component.text = this.m_Library.get(this.m_TextName, "");
				}
			}
			this.m_CurrentLanguage = StringLibrary.language;
		}
	}

	public string m_TextName = "";

	private StringLibrary m_Library;

	private string m_CurrentLanguage = "";

	private object[] m_Arguments = new object[0];

	public static StringLibrary DefaultLibrary;
}
