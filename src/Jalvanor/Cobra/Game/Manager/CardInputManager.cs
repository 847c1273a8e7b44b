/*
 * Turns Unity touch input into card calls. Each frame, Update reads all touches. A touch that
 * begins over a collider on the Card layer carrying an ICardInput gets a marker transform, and
 * later phases move that marker or end the card's touch and destroy it. Two maps keyed by finger
 * id hold the shared state: currentCards for the card under each finger and currentFingers for its
 * marker. Both are created in Start, so the public release and cancel methods need Start to have
 * run. Disable only stops Update from reading input; tracked touches stay until released,
 * cancelled or ended.
 */
using JalvaNor.Cobra.Game.Manager;
using System.Collections.Generic;
using UnityEngine;

namespace JalvaNor.Cobra.Game.Manager
{
    public class CardInputManager : MonoBehaviour
    {
        /// <summary>
        /// An index equal to this value makes GetPosition read the mouse position instead of a
        /// touch.
        /// </summary>
        const int MOUSE_FINGER_ID = 100;

        /// <summary>
        /// Optional prefab cloned as the finger marker at each touch start; when it is unset, an
        /// empty GameObject named FingerPosition is used.
        /// </summary>
        [SerializeField]
        private GameObject fingerPosIndicator;

        /// <summary>
        /// Cards being touched, keyed by finger id; a card touched by two fingers appears under
        /// both ids.
        /// </summary>
        private Dictionary<int, ICardInput> currentCards;
        /// <summary>
        /// Marker transform per finger id, handed to the card on start, end and cancel and moved
        /// with the finger; these markers are GameObjects this class destroys.
        /// </summary>
        private Dictionary<int, Transform> currentFingers;
        private bool isEnabled = true;

        public void Disable()
        {
            isEnabled = false;
        }

        public void Enable()
        {
            isEnabled = true;
        }

        private void Start()
        {
            currentCards = new Dictionary<int, ICardInput>();
            currentFingers = new Dictionary<int, Transform>();
        }

        /// <summary>
        /// Fires the touch end event for all cards
        /// </summary>
        public void ReleaseAllTouches()
        {
            // EndTouch is called for every tracked card, then the card map is cleared; finger
            // markers stay until their touches end.
            foreach (KeyValuePair<int, ICardInput> data in currentCards)
            {
                Transform pos;
                // A card whose finger has no marker gets null as its position.
                currentFingers.TryGetValue(data.Key, out pos);

                data.Value.EndTouch(data.Key, pos);
            }
            currentCards.Clear();
        }

        /// <summary>
        /// Cancel all inputs of one card
        /// </summary>
        /// <param name="obj"></param>
        public void CancelTouches(ICardInput obj)
        {
            // The break right after Remove stops enumeration once the dictionary has changed, so
            // only the first finger found on that card is cancelled, and its marker is left in
            // place.
            foreach (KeyValuePair<int, ICardInput> data in currentCards)
            {
                if (data.Value == obj)
                {
                    CancelTouch(data);
                    currentCards.Remove(data.Key);
                    break;
                }
            }
        }

        /// <summary>
        /// Cancels the activity of all cards
        /// </summary>
        public void CancelAllTouches()
        {
            foreach (KeyValuePair<int, ICardInput> data in currentCards)
            {
                CancelTouch(data);
            }
            currentCards.Clear();
        }

        /// <summary>
        /// Cancel input of one specific input
        /// </summary>
        /// <param name="data"></param>
        private void CancelTouch(KeyValuePair<int, ICardInput> data)
        {
            Transform pos;
            currentFingers.TryGetValue(data.Key, out pos);

            data.Value.CancelTouch(data.Key, pos);
        }

        // Update is called once per frame
        void Update()
        {
            if (!isEnabled)
            {
                return;
            }

            // Each touch is dispatched by phase. Moved and Stationary both refresh the marker, and
            // Canceled is handled like Ended, so the card receives EndTouch rather than
            // CancelTouch.
            if (Input.touchCount > 0)
            {
                for (int i = 0; i < Input.touchCount; i++)
                {
                    Touch t = Input.GetTouch(i);

                    if (t.phase == TouchPhase.Began)
                    {
                        // The loop index is used to read the position and the fingerId as the key,
                        // because a touch keeps its fingerId while its index can change between
                        // frames.
                        HandleTouchBegan(i, t.fingerId);
                    }
                    if (t.phase == TouchPhase.Moved || t.phase == TouchPhase.Stationary)
                    {
                        HandleTouchMoved(i, t.fingerId);
                    }
                    if (t.phase == TouchPhase.Canceled || t.phase == TouchPhase.Ended)
                    {
                        HandleTouchEnded(i, t.fingerId);
                    }
                }
            }
            else
            {
                // remove all fingerpositions from previous cards
                foreach (KeyValuePair<int, Transform> data in currentFingers)
                {
                    // With no touches at all, markers are destroyed and both maps are cleared
                    // without calling EndTouch or CancelTouch on any card.
                    Destroy(data.Value.gameObject);
                }
                currentFingers.Clear();
                currentCards.Clear();
            }
        }

        /// <summary>
        /// Handles the start of the touch
        /// </summary>
        /// <param name="index"></param>
        private void HandleTouchBegan(int index, int id)
        {
            Vector3 pos = GetPosition(index);
            // Only colliders on the layer named Card count, and OverlapPoint returns a single
            // collider, so overlapping cards yield just one.
            Collider2D col = Physics2D.OverlapPoint(pos, LayerMask.GetMask("Card"));

            if (col)
            {
                // A collider whose object has no component implementing ICardInput is ignored and
                // gets no marker.
                ICardInput cardInput = col.gameObject.GetComponent(typeof(ICardInput)) as ICardInput;
                if (cardInput != null)
                {
                    GameObject go;

                    if (fingerPosIndicator != null)
                    {
                        go = Instantiate(fingerPosIndicator, pos, Quaternion.identity);
                    }
                    else
                    {
                        go = new GameObject("FingerPosition");
                    }

                    go.transform.position = pos;
                    go.transform.rotation = Quaternion.identity;

                    // Add throws on an id that is already tracked, so this relies on the earlier
                    // touch with that id having been removed by HandleTouchEnded or the no-touch
                    // branch of Update.
                    currentFingers.Add(id, go.transform);
                    cardInput.StartTouch(id, go.transform, false);
                    currentCards.Add(id, cardInput);
                }
            }
        }

        /// <summary>
        /// Updates a touch position
        /// </summary>
        /// <param name="index"></param>
        private void HandleTouchMoved(int index, int id)
        {
            Transform pos;
            // Fingers that did not start on a card have no marker and are ignored.
            if (currentFingers.TryGetValue(id, out pos))
            {
                pos.position = GetPosition(index);
            }
        }

        /// <summary>
        /// Handles the end of the touch event
        /// </summary>
        /// <param name="index"></param>
        private void HandleTouchEnded(int index, int id)
        {
            ICardInput cardInput;
            currentCards.TryGetValue(id, out cardInput);

            Transform t;
            currentFingers.TryGetValue(id, out t);

            // EndTouch is sent only while the finger still has both a card and a marker. After
            // ReleaseAllTouches or CancelAllTouches the card entry is gone, so only the marker is
            // cleaned up below.
            if (cardInput != null && t != null)
            {
                t.position = GetPosition(index);

                cardInput.EndTouch(id, t);

                currentCards.Remove(id);
                cardInput = null;
            }

            // The marker is destroyed and its id dropped whether or not a card was ended, freeing
            // the finger id for a later touch.
            if (t != null)
            {
                Destroy(t.gameObject);
            }

            currentFingers.Remove(id);
        }

        /// <summary>
        /// Get the world position of the touch event
        /// </summary>
        /// <returns></returns>
        private Vector3 GetPosition(int index)
        {
            Vector3 position = Vector3.zero;

            if (index == MOUSE_FINGER_ID)
            {
                position = Input.mousePosition;
            }
            else if (Input.touchCount >= index)
            {
                position = Input.GetTouch(index).position;
            }

            // A depth of 10 sets how far in front of Camera.main the screen point is placed when
            // it is converted to world space.
            position.z = 10;

            return Camera.main.ScreenToWorldPoint(position);
        }
    }
}
