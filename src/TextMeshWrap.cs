using UnityEngine;

/// <summary>
/// Breaks a TextMesh's text into lines of at most lineLength characters, at spaces where it can.
/// </summary>
public class TextMeshWrap : MonoBehaviour {

	public int lineLength = 16;

	public int wrapText(string text)
	{
		string wrapped = string.Empty;
		string line = string.Empty;
		int lines = 1;
		foreach (string word in text.Split(' '))
		{
			if (line.Length > 0 && line.Length + 1 + word.Length > lineLength)
			{
				wrapped += line + "\n";
				line = string.Empty;
				lines++;
			}
			line += (line.Length > 0 ? " " : "") + word;
		}
		GetComponent<TextMesh>().text = wrapped + line;
		return lines;
	}
}
