using UnityEngine;

/// <summary>
/// Copies a text chapter's id and name and joins its lines with newlines into one read-only Text
/// string; empty Lines give an empty string.
/// </summary>
public class TextChapter: MonoBehaviour {	

	private int _id;

	private string _name = string.Empty;

	private string _text = string.Empty;
	
	public int Id { get { return _id;} }

	public string Name { get { return _name;} }

	public string Text { get { return _text;} }

	public void FromData(TextChapterData data) {
		_id = data.Id;
		_name = data.Name;
		_text = string.Join("\n", data.Lines.ToArray());

	}
}
