using System.Collections.Generic;

namespace ObjectsBrowser.Scripts.DTO
{
    /// <summary>
    /// The preview frames of a catalogue item, posted to api/updateItemImages.
    /// </summary>
    public class ImagesDTO
    {
        public List<byte[]> Images;
        public string ItemId;
    }
}
