/*
 * Holds the sprite frames of one item's animation.
 */
using UnityEngine;

namespace ObjectsBrowser.Scripts.Model
{
    public class ItemImages
    {
        public Sprite[] AnimImages;
    }
}
