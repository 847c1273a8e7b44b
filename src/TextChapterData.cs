using System.Collections.Generic;
using UnityEngine;
	
/// <summary>
/// Id, name and lines of a text chapter, for TextChapter.FromData.
/// </summary>
public class TextChapterData {

	public int Id;
	
	public string Name = string.Empty;

	public List<string> Lines = new List<string>(); 
}
