/*
 * Implementers receive start, end and cancel events for a finger's touch on a transform.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public interface ICardInput
{
	void StartTouch(int fingerID, Transform obj, bool secondary = false);
	void EndTouch(int fingerID, Transform obj);
	void CancelTouch(int fingerId, Transform obj);
}
