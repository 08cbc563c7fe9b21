/*
 * Carries a catalogue item's default display and motion settings as a flat, serializable record,
 * built from a property row by copying the matching columns one to one.
 */
using System;

namespace ObjectsBrowser.Scripts.DTO
{
    /// <summary>
    /// The default properties of a catalogue item as the server keeps them; the fields carry the
    /// names of the PropertyObjectTable columns they come from.
    /// </summary>
    [Serializable]
    public class DefaultPropertiesDTO
    {
        /// <summary>
        /// The prefab the defaults belong to; FromPropertyObjectTable takes it as a separate
        /// argument, not from the property row.
        /// </summary>
        public string PrefabId;
        /// <summary>
        /// The fields come in the order of their groups: animation, levitation, display, horizontal
        /// movement, vertical movement and rotation.
        /// </summary>
        public bool AnimationEnabled;
        public float AnimationSpeed;
        public bool AnimationRandomStart;
        public bool LevitationEnabled;
        public float LevitationFrequency;
        public float LevitationAmplitude;
        public bool FacingToViewerFlag;
        public bool Autoscale;
        public bool Clockwise;
        public bool Beldashka;
        public int FlagList;
        public float Opacity;
        public float YDeg;
        public float Height;
        public float ObjectSize;
        public bool HMovementIsArcPath;
        public float HMovementSpeed;
        public bool HMovementKeepAboveGround;
        public bool HMovementOnlyInsideSea;
        public bool HMovementAvoidLargeTerrainElevations;
        public bool VMovementIsUp;
        public float VMovementSpeed;
        public float RotationSpeed;
        public float RotationXDeg;
        public float RotationZDeg;

        /// <summary>
        /// Copies the 25 property columns one to one, with no conversion or checks, and a null
        /// table throws a NullReferenceException. Columns the record has no field for, such as
        /// IsIconOn, NameSize, OperatorSize, SortOrder, SearchPattern and Alias, are left out.
        /// </summary>
        public static DefaultPropertiesDTO FromPropertyObjectTable(string prefabId, PropertyObjectTable table)
        {
            return new DefaultPropertiesDTO
            {
                PrefabId = prefabId,
                AnimationEnabled = table.AnimationEnabled,
                AnimationSpeed = table.AnimationSpeed,
                AnimationRandomStart = table.AnimationRandomStart,
                LevitationEnabled = table.LevitationEnabled,
                LevitationFrequency = table.LevitationFrequency,
                LevitationAmplitude = table.LevitationAmplitude,
                FacingToViewerFlag = table.FacingToViewerFlag,
                Autoscale = table.Autoscale,
                Clockwise = table.Clockwise,
                Beldashka = table.Beldashka,
                FlagList = table.FlagList,
                Opacity = table.Opacity,
                YDeg = table.YDeg,
                Height = table.Height,
                ObjectSize = table.ObjectSize,
                HMovementIsArcPath = table.HMovementIsArcPath,
                HMovementSpeed = table.HMovementSpeed,
                HMovementKeepAboveGround = table.HMovementKeepAboveGround,
                HMovementOnlyInsideSea = table.HMovementOnlyInsideSea,
                HMovementAvoidLargeTerrainElevations = table.HMovementAvoidLargeTerrainElevations,
                VMovementIsUp = table.VMovementIsUp,
                VMovementSpeed = table.VMovementSpeed,
                RotationSpeed = table.RotationSpeed,
                RotationXDeg = table.RotationXDeg,
                RotationZDeg = table.RotationZDeg
            };
        }
    }
}
