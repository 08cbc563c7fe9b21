/*
 * Supplies default property values for placed 3D objects, with one IPropertyData object per data
 * type. PropertiesDataStorage caches the defaults per prefab id in a static dictionary. The first
 * request for a prefab downloads a DefaultPropertiesDTO, maps its fields into the per-type objects
 * and stores the result, and later requests reuse that entry. A blank prefab id falls back to the
 * hard-coded Default3DObjData. Copy clones a property object field by field through reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using MVC.Login;
using MVC.EntityProperty.Object3D.Properties.Operator;
using MVC.EntityProperty.Object3D.Properties;
using MVC.EntityProperty.Object3D.Properties.Animation;
using MVC.EntityProperty.Object3D.Properties.Axis;
using MVC.EntityProperty.Object3D.Properties.HorizontalMovement;
using MVC.EntityProperty.Object3D.Properties.Levitation;
using MVC.EntityProperty.Object3D.Properties.VerticalMovement;
using Newtonsoft.Json;
using ObjectsBrowser.Scripts.DTO;

namespace MVC.EntityProperty.Object3D.Shared
{
    public class PropertiesData
    {
        /// <summary>
        /// Each value is stored under its own concrete type, which is the lookup Get relies on.
        /// </summary>
        public Dictionary<Type,IPropertyData> Datas;
        public DefaultPropertiesDTO Dto;

        /// <summary>
        /// Lookup is by exact type. Get&lt;AxisData&gt;() finds the AxisData entry, but an
        /// interface or base type as T throws KeyNotFoundException. It returns the stored instance
        /// itself, not a copy.
        /// </summary>
        public T Get<T>()
        {
            return (T)Datas[typeof(T)];
        }
    }

    public class PropertiesDataStorage
    {
        /// <summary>
        /// Shared by every caller and keyed by prefab id. Nothing here removes entries, so a
        /// prefab's defaults are downloaded once per process.
        /// </summary>
        public static Dictionary<string, PropertiesData> PropertiesData = new Dictionary<string, PropertiesData>();

        /// <summary>
        /// Get hands out these very instances, so a change made to one is seen by every later
        /// caller of the blank-id path. Copy produces an independent object.
        /// </summary>
        public static readonly PropertiesData Default3DObjData = new PropertiesData()
        {
            Datas = new Dictionary<Type, IPropertyData>()
            {
                {
                    typeof(AnimationData), new AnimationData()
                    {
                        Enabled = false,
                        RandomStart = false,
                        Speed = 1f
                    }
                },
                {
                    typeof(AxisData), new AxisData()
                    {
                        XDeg = 90,
                        ZDeg = 180f
                    }
                },
                {
                    typeof(HMovementData), new HMovementData()
                    {
                        HMovementIsArcPath = false,
                        HMovementSpeed = 0f,
                        RotationSpeed = 0f,
                        HMovementKeepAboveGround = true,
                        HMovementOnlyInsideSea = false,
                        HMovementAvoidLargeTerrainElevations = true
                    }
                },
                {
                    typeof(LevitationData), new LevitationData()
                    {
                        Enabled = false,
                        Frequency = 2f,
                        Amplitude = 1f
                    }
                },
                {
                    typeof(MainData), new MainData()
                    {
                        FacingToViewerFlag = false,
                        Autoscale = false,
                        Clockwise = false,
                        Beldashka = false,
                        FlagList = 0,
                        Opacity = 1f,
                        YDeg = 0f,
                        Height = 1000f,
                        ObjectSize = 0.1f,
                        RotationSpeed = 0f
                    }
                },
                {
                    typeof(VMovementData), new VMovementData()
                    {
                        IsUp = true,
                        Speed = 0f
                    }
                },
                {
                    typeof(OperatorData), new OperatorData()
                    {
                        OperatorSize = 1,
                        SortOrder = 0,
                        SearchPattern = ""
                    }
                }
            }
        };

        /// <summary>
        /// Awaits the cache fill and then reads the entry. If the download fails, the exception
        /// surfaces here and nothing is cached for that id.
        /// </summary>
        public static async System.Threading.Tasks.Task<PropertiesData> GetDefaultData(string prefabId)
        {
            await InitDefaultData(prefabId);
            return PropertiesData[prefabId];
        }

        private static async System.Threading.Tasks.Task InitDefaultData(string prefabId)
        {
            // If two calls for the same uncached id overlap, both download. The second write
            // replaces the first, because the indexer is used rather than Add.
            if (!PropertiesData.TryGetValue(prefabId, out var data))
            {
                var dto = await GetDefaultPropertiesDto(prefabId);
                var propData = new PropertiesData();
                // The raw DTO is kept next to the mapped objects for callers that need fields
                // beyond them.
                propData.Dto = dto;
                // dto.RotationSpeed feeds both HMovementData and MainData. OperatorData is not
                // read from the DTO and always gets the same fixed values as Default3DObjData.
                propData.Datas = new Dictionary<Type, IPropertyData>()
                {
                    {
                        typeof(AnimationData), new AnimationData()
                        {
                            Enabled = dto.AnimationEnabled,
                            RandomStart = dto.AnimationRandomStart,
                            Speed = dto.AnimationSpeed
                        }
                    },
                    {
                        typeof(AxisData), new AxisData()
                        {
                            XDeg = dto.RotationXDeg,
                            ZDeg = dto.RotationZDeg
                        }
                    },
                    {
                        typeof(HMovementData), new HMovementData()
                        {
                            HMovementIsArcPath = dto.HMovementIsArcPath,
                            HMovementSpeed = dto.HMovementSpeed,
                            RotationSpeed = dto.RotationSpeed,
                            HMovementKeepAboveGround = dto.HMovementKeepAboveGround,
                            HMovementOnlyInsideSea = dto.HMovementOnlyInsideSea,
                            HMovementAvoidLargeTerrainElevations = dto.HMovementAvoidLargeTerrainElevations
                        }
                    },
                    {
                        typeof(LevitationData), new LevitationData()
                        {
                            Enabled = dto.LevitationEnabled,
                            Frequency = dto.LevitationFrequency,
                            Amplitude = dto.LevitationAmplitude
                        }
                    },
                    {
                        typeof(MainData), new MainData()
                        {
                            FacingToViewerFlag = dto.FacingToViewerFlag,
                            Autoscale = dto.Autoscale,
                            Clockwise = dto.Clockwise,
                            Beldashka = dto.Beldashka,
                            FlagList = dto.FlagList,
                            Opacity = dto.Opacity,
                            YDeg = dto.YDeg,
                            Height = dto.Height,
                            ObjectSize = dto.ObjectSize,
                            RotationSpeed = dto.RotationSpeed,
                        }
                    },
                    {
                        typeof(VMovementData), new VMovementData()
                        {
                            IsUp = dto.VMovementIsUp,
                            Speed = dto.VMovementSpeed
                        }
                    },
                    {
                        typeof(OperatorData), new OperatorData()
                        {
                            OperatorSize = 1,
                            SortOrder = 0,
                            SearchPattern = ""
                        }
                    }
                }; ;

                data = propData;
                PropertiesData[prefabId] = data;
            }
        }

        /// <summary>
        /// Returns the base interface, so callers cast to T themselves. A null, empty or whitespace
        /// id skips the server and uses the hard-coded defaults.
        /// </summary>
        public static async System.Threading.Tasks.Task<IPropertyData> GetDefaultData<T>(string prefabId) where T : IPropertyData
        {
            if (string.IsNullOrWhiteSpace(prefabId))
            {
                return await GetDefaultData<T>();
            }
            
            await InitDefaultData(prefabId);
            return PropertiesData[prefabId].Get<T>();
        }

        /// <summary>
        /// Contains no await, so the returned task is already complete.
        /// </summary>
        public static async System.Threading.Tasks.Task<IPropertyData> GetDefaultData<T>() where T : IPropertyData
        {
            return Default3DObjData.Get<T>();
        }

        public static async System.Threading.Tasks.Task<DefaultPropertiesDTO> GetDefaultPropertiesDto(string prefabId)
        {
            // The URL is relative, so the shared client needs a BaseAddress. The prefab id is
            // appended without escaping.
            var client = HttpClientsHolder.Instance.ServerClient;
            var url = "/api/getDefaultProperties/" + prefabId;

            var response = await client.GetAsync(url);

            // Any non-success status ends in a plain Exception. A body of literal JSON null
            // deserializes to null, and InitDefaultData then throws a NullReferenceException when
            // it reads fields from it.
            if (response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<DefaultPropertiesDTO>(content);
            }
            
            throw new Exception("Не удалось получить данные по умолчанию");
        }
    }

    public static class PropertyDataExtensions
    {
        /// <summary>
        /// Builds the clone with the type's parameterless constructor, so a type without one makes
        /// Activator throw. Only public instance fields are copied; properties and non-public
        /// fields keep their constructor values. Reference-typed fields end up shared between
        /// source and clone.
        /// </summary>
        public static IPropertyData Copy(this IPropertyData source)
        {
            var type = source.GetType();
            var newObj = Activator.CreateInstance(type);

            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                var value = field.GetValue(source);
                field.SetValue(newObj, value);
            }

            return (IPropertyData)newObj;
        }
    }
}
