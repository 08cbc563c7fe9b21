/*
 * Makes placemark contexts, either from rows at hand or as new, unsaved placemarks whose icon
 * bytes may first be fetched over HTTP.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

namespace MVC.Models.Builders
{
    public class PlacemarkContextBuilder
    {
        /// <summary>
        /// One client shared by every instance and every call of this builder.
        /// </summary>
        private static readonly HttpClient ImageClient = new HttpClient();

        public PlacemarkContext Build(ObjectTable table, PropertyObjectTable propertyObjectTable) => new PlacemarkContext(table, propertyObjectTable);

        /// <summary>
        /// A new, unsaved placemark at the point. Without imageData the icon is downloaded from
        /// imageUrl when one is given; a failed download leaves the placemark without an icon.
        /// </summary>
        public async Task<PlacemarkContext> Build(string name, GeoPoint point, int eventTableId = 0, int order = 0,
            string imageUrl = null, byte[] imageData = null, float nameSize = 1f, float imageSize = 1f, string prefabId = null)
        {
            if (imageData == null && !string.IsNullOrEmpty(imageUrl))
            {
                try
                {
                    // A bad URL, a network error or an error status all land in the catch.
                    // imageData then stays null, while ImageUrl is still stored below.
                    imageData = await ImageClient.GetByteArrayAsync(imageUrl);
                }
                catch (Exception ex)
                {
                    Debug.LogWarning($"Placemark icon not loaded from {imageUrl}: {ex.Message}");
                }
            }

            // The kind is set here, unlike the row-based Build, which takes the row as given.
            var table = new ObjectTable
            {
                EventTableId = eventTableId,
                Order = order,
                Name = name,
                ObjectType = ObjectType.Placemark,
                Longitude = point.Longitude,
                Latitude = point.Latitude,
                Altitude = point.Altitude ?? 0,
                ImageUrl = imageUrl,
                ImageData = imageData,
                PrefabId = prefabId
            };

            // Sizes, scale, opacity and animation speed start at 1. Columns not set here keep
            // their type defaults, so the animation, levitation and movement flags stay false.
            var properties = new PropertyObjectTable
            {
                OwnerType = "Event",
                IsIconOn = true,
                NameSize = nameSize,
                ImageSize = imageSize,
                Scale = 1f,
                ObjectSize = 1f,
                Opacity = 1f,
                AnimationSpeed = 1f,
                FacingToViewerFlag = true,
                Autoscale = true
            };

            return new PlacemarkContext(table, properties);
        }
    }
}
