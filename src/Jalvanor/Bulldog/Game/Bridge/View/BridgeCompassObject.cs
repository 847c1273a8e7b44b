/*
 * Represents one seat on the compass. It holds the seat's player and its localized direction
 * label. It also holds a container of shrunken, non-clickable bid copies laid out in a row that
 * grows from the container's position.
 */
using UnityEngine;

namespace JalvaNor.Bulldog.Game.Bridge.View
{
	using Jalvanor.Thylacine.Commons.View;
	using JalvaNor.Cobra.Core.Model;

    public class BridgeCompassObject : MonoBehaviour
    {
        public CobraPlayer Player;
        public GameObject Container;
        public LocalizedTextMeshPro CompassTextObject;
        public int Id;
        string textKey;
        
        public BridgeCompassObject()
        {
        }

        public string TextKey
        {
            get { return textKey; }
        }

        /// <summary>
        /// Stores the key so TextKey reports the current label, which the compass rotation reads to
        /// pick the opposite direction.
        /// </summary>
        public void SetLocatlizedTextMeshProText(string text, string[] args = null)
        {
            textKey = text;
            CompassTextObject.SetKey(text, args);
        }
        
        public void ChangePlayer(CobraPlayer player)
        {
            Player = player;
        }
        
        public void EmptyContainer()
        {
            // Unity defers Destroy to the end of the frame, so the container's childCount stays
            // the same until then.
            foreach (IBridgeBid item in Container.GetComponentsInChildren<IBridgeBid>())
            {
                Destroy(item.gameObject);
            }
        }

        private void AddCopyToContainer(Transform copy)
        {
            Vector3 offset = new Vector3(-0.6f, -0.6f, 1f);
            copy.parent = Container.transform;
            // Adds to the scale instead of setting it, so a copy at scale (1,1,1) becomes
            // (0.4,0.4,2).
            copy.transform.localScale += offset;
            copy.GetComponent<tk2dUIItem>().enabled = false;
            copy.gameObject.SetActive(true);
        }

        /// <summary>
        /// Each copy moves 0.14 further along the seat's direction for every child already in the
        /// container: Id 0 goes right, 1 down, 2 left and 3 up. For Id 2 with two children, the
        /// copy lands 0.28 left of the container. Any other Id leaves it at the world origin.
        /// </summary>
        public void PositionRotateAndScaleBid(Transform original)
        {
            Vector3 position = Vector3.zero;
            Quaternion rotation = Quaternion.Euler(new Vector3(0, 0, 180));
            float compassContainerPos_X = Container.transform.position.x;
            float compassContainerPos_Y = Container.transform.position.y;
            float compassContainerWeight = -7f;
            int count = Container.transform.childCount;
            
            if (Id == 0)
            {
                position = new Vector3(compassContainerPos_X + count * 0.14f, compassContainerPos_Y, compassContainerWeight);
            }

            else if (Id == 1)
            {
                position = new Vector3(compassContainerPos_X, compassContainerPos_Y + count * -0.14f, compassContainerWeight);
            }

            else if (Id == 2)
            {
                position = new Vector3(compassContainerPos_X + count * -0.14f, compassContainerPos_Y, compassContainerWeight);
            }

            else if (Id == 3)
            {
                position = new Vector3(compassContainerPos_X, compassContainerPos_Y + count * 0.14f, compassContainerWeight);    
            }

            Transform copy = Instantiate(original, position, rotation);
            AddCopyToContainer(copy);
        }
    }
}
