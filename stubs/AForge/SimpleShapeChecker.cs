// Stand-in replacement of AForge.NET (not to be had here): only the members TorteVo calls.
using System;
using System.Collections.Generic;

namespace AForge.Math.Geometry
{
    public enum PolygonSubType
    {
        Unknown,
        Rectangle,
        Square
    }

    public class SimpleShapeChecker
    {
        public bool IsConvexPolygon(List<IntPoint> edgePoints, out List<IntPoint> corners)
        {
            throw new NotImplementedException();
        }

        public PolygonSubType CheckPolygonSubType(List<IntPoint> corners)
        {
            throw new NotImplementedException();
        }
    }
}
