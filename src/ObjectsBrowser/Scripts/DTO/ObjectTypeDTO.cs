/*
 * Byte-backed serializable enums for object kind and image size.
 */
using System;

namespace ObjectsBrowser.Scripts.DTO
{
    [Serializable]
    public enum ObjectTypeDTO : byte
    {
        /// <summary>
        /// Zero is unnamed here, so a default value matches no member.
        /// </summary>
        Object2D = 1,
        Object3D = 2,
    }
    
    [Serializable]
    public enum ImagesSize : byte
    {
        Small = 10,
        Large = 20
    }
}
