/*
 * Plain holder for a route's three line renderers and its position list, with no logic of its own.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZendeLor.MapsSDK.UI
{
    public class RouteObjectData
    {
        public LineRenderer BaseLineRenderer;
        public LineRenderer AnimationLineRenderer;
        public LineRenderer PreStartLineRenderer;
        public List<Vector3> Positions;
    }
}
