using System.Collections.Generic;
using Unity.Mathematics;

namespace Processing.CameraCore
{
    public class TrackFollowingCameraCore
    {
        public TrackFollowingCameraCore(TrackFollowingProcessing processing, LineCreator lineCreator)
        {
        }

        public (List<double3>, List<BezierData>, List<ZigZagData>, List<double3>) GenerateBezierPoints(float altitude, List<double3> positions, float time) => throw new System.NotImplementedException("TODO-FILL");

        public List<double3> GetMathematicBesierPoints(float altitude, out List<ZigZagData> zigZagDatas, List<double3> positions) => throw new System.NotImplementedException("TODO-FILL");
    }
}
