/*
 * Plain data holders: ChapterData carries an id, a name and ordered SubChapterData items. Each
 * item has an id and video, audio and text strings that default to empty rather than null.
 */
using System.Collections.Generic;

using UnityEngine;

public class ChapterData {

	public int Id;

	public string Name = string.Empty;

	/// <summary>
	/// Chapter.FromData keeps this same list instance, not a copy.
	/// </summary>
	public List<SubChapterData> Items = new List<SubChapterData>(); 
}
	
public class SubChapterData {

	public SubChapterData() {
		
	}

	private int _id;

	public int Id { get { return _id;} set { _id = value;} }

	private string _video = string.Empty;

	public string Video { get { return _video;} set { _video = value;} }

	private string _audio = string.Empty;
	
	public string Audio { get { return _audio;} set { _audio = value;} }

	private string _text = string.Empty;
	
	public string Text { get {return _text;} set { _text = value; } }

	public override string ToString()
	{
		return string.Format("[HowToPlayItem: Id={0}, Video={1}, Audio={2}, Text={3}]", Id, Video, Audio, Text);
	}
}
