using System;

namespace ObjectsBrowser.Scripts.DTO
{
    /// <summary>
    /// A catalogue category as the server sends it; item icons come as base64.
    /// </summary>
    [Serializable]
    public class CategoryDTO
    {
        public string Id;
        public string Name;
        public float IconsWidth;
        public float IconsHeight;
        public ImagesSize ImagesSize;
        public CategoryItemDTO[] Items;
    }

    [Serializable]
    public class CategoryItemDTO
    {
        public string Id;
        public string Name;
        public string SearchPattern;
        public int Version;
        public ObjectTypeDTO ItemType;
        public int Sort;
        public double OperatorSize;
        public string Icon;
    }
}
