/*
 * Wraps a chapter's id, name and ordered sub-chapter list in a component and keeps a cursor into
 * that list. FromData fills it from a ChapterData, and the Move methods step the cursor while
 * Active returns the item under it.
 */
using System.Collections.Generic;



using UnityEngine;

public class Chapter: MonoBehaviour {

	private int _id;

	private int _active;

	private string _name = string.Empty;

	private List<SubChapterData> _items = new List<SubChapterData>();

	public int Id { get { return _id;} set { _id = value;}}

	public string Name { get { return _name;} set { _name = value;}}

	public List<SubChapterData> Items { get { return _items;} }

	public void FromData(ChapterData data) {
		_id = data.Id;
		_name = data.Name;
		// The list is taken by reference, so later changes to data.Items show up here too.
		_items = data.Items;
	}

	/// <summary>
	/// Indexing an empty list throws here.
	/// </summary>
	public SubChapterData Active { get { return _items[_active];} }
	public int ActiveInt { get {return _active;}}

	public bool IsFirst { get { return _active == 0;}}
	public bool IsLast { get { return _active == _items.Count - 1;}}
	

	public void MoveFirst() {
		_active = 0;
	}

	public void MoveLast() {
		_active = _items.Count - 1;
	}

	public void MovePrevious() {
		// Clamp holds the cursor in range, so calling this at index 0 computes -1 and stays at 0.
		_active = Mathf.Clamp(_active = _active - 1, 0, _items.Count - 1);
	}

	public void MoveNext() {
		// At the last item the cursor stays put, so a caller can use IsLast instead of catching
		// the edge.
		_active = Mathf.Clamp(_active = _active + 1, 0, _items.Count - 1);
	}

	public override string ToString()
	{
		return string.Format("[HowToPlayTopic: Id={0}, Name={1}, Items={2}]", Id, Name, Items);
	}



}
