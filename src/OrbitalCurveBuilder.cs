using System;
using System.Collections.Generic;
using Esri.GameEngine.Geometry;
using Unity.Mathematics;

public static class OrbitalCurveBuilder
{
    private const double Deg2Rad = Math.PI / 180.0;
    private const double Rad2Deg = 180.0 / Math.PI;

    private static readonly BezierCurveGenerator _bezierGenerator = new BezierCurveGenerator();

    /// <summary>
    /// Рассчитывает точки короткой кривой между двумя координатами.
    /// </summary>
    public static List<double3> CreateShortBezierWay(double3 pointA, double3 pointB)
    {
        return _bezierGenerator.GenerateBezierSegment(pointA, pointB, pointA, pointB, 50);
    }

    public static List<double3> CreateShortBezierWayWithHeight(double3 pointA, double3 pointB, float height = 0)
    {
        var points = new List<double3>();
        int steps = 50;
        if (steps < 2) steps = 2;

        ArcGISPoint geoA = ArcGISHelper.ConvertWorldToGeographic(pointA);
        ArcGISPoint geoB = ArcGISHelper.ConvertWorldToGeographic(pointB);
        
        // 2. Извлекаем широту/долготу и высоты
        double lat1Rad = geoA.Y * Deg2Rad;
        double lon1Rad = geoA.X * Deg2Rad;
        double lat2Rad = geoB.Y * Deg2Rad;
        double lon2Rad = geoB.X * Deg2Rad;

        // Высота в МОРЕ — важно!
        double alt1 = geoA.Z; 
        double alt2 = geoB.Z;

        double centralAngle = Math.Acos(Math.Clamp(
            Math.Sin(lat1Rad) * Math.Sin(lat2Rad) +
            Math.Cos(lat1Rad) * Math.Cos(lat2Rad) * Math.Cos(lon1Rad - lon2Rad), -1.0, 1.0)
        );

        double approxDistance = centralAngle * 6371000.0;

        // Высотная “свобода” (низкие высоты → больше свободы)
        double heightDiff = Math.Abs(alt1 - alt2);
        double maxDiff = 5000.0; // при разнице > 5км bulge практически отключается

        double heightFactorA = math.clamp(approxDistance / 100000.0, 0.0, 1.0);
        double heightFactorB = 1.0 - math.clamp(heightDiff / maxDiff, 0.0, 1.0);

        double heightFactor = heightFactorA * heightFactorB;

        // Дополнительная защита от геостационарных высот
        // Не трогаем bulge выше 8 000 км (спутник на 40 000 км)
        const double geosyncLimit = 8000000.0;
        bool isGeosync = alt1 >= geosyncLimit || alt2 >= geosyncLimit;

        for (int i = 0; i <= steps; i++)
        {
            float t = (float)i / steps;

            // f,g — дуговые интерполяции (без искажений); при нулевом угле — линейные
            double f = centralAngle > 0 ? Math.Sin((1.0 - t) * centralAngle) / Math.Sin(centralAngle) : 1.0 - t;
            double g = centralAngle > 0 ? Math.Sin(t * centralAngle) / Math.Sin(centralAngle) : t;

            // Геодезически корректная дуга
            double x = f * Math.Cos(lat1Rad) * Math.Cos(lon1Rad)
                       + g * Math.Cos(lat2Rad) * Math.Cos(lon2Rad);

            double y = f * Math.Cos(lat1Rad) * Math.Sin(lon1Rad)
                       + g * Math.Cos(lat2Rad) * Math.Sin(lon2Rad);

            double z = f * Math.Sin(lat1Rad) + g * Math.Sin(lat2Rad);

            double latRad = Math.Atan2(z, Math.Sqrt(x * x + y * y));
            double lonRad = Math.Atan2(y, x);

            // Базовая высота (линейный переход высоты)
            double baseAlt = math.lerp(alt1, alt2, t);

            double offsetAlt = 0f;

            if (!isGeosync)
            {
                // Sine shape (0 → 1 → 0)
                double bulgeShape = Math.Sin(t * Math.PI);

                // для расстояний меньше 200 км bulge зависит от расстояния и разницы высот
                if (approxDistance < 200000)
                {
                    // процент, с которым bulge растёт с расстоянием
                    double bulgePercent = 0.05;

                    // адаптивная высота: растёт пропорционально расстоянию
                    double adaptiveAlt = approxDistance * bulgePercent;

                    // итоговый bulge
                    offsetAlt = bulgeShape * (adaptiveAlt + height) * heightFactor;
                }
                else
                {
                    // Для больших расстояний высота bulge не зависит от разницы высот,
                    // но ограничена 8000 км.
                    double fixedBulgeAlt = approxDistance * 0.2 + height;

                    offsetAlt = bulgeShape * math.min(fixedBulgeAlt, geosyncLimit);
                }
            }

            double alt = baseAlt + offsetAlt;

            points.Add(ArcGISHelper.ConvertGeographicToWorld(new ArcGISPoint(
                lonRad * Rad2Deg,
                latRad * Rad2Deg,
                alt,
                geoA.SpatialReference)));
        }

        return points;
    }

    /// <summary>
    /// Рассчитывает точки длинной орбитальной кривой между двумя координатами (сегментами 'точка-смещенная точка' и 'смещенная точка-точка')
    /// </summary>
    public static List<double3> CreateLongBezierWay(double3 pointA, double3 pointB)
    {
        double worlMagnitude = math.distance(pointA, pointB);

        double angleCoeff = worlMagnitude * 0.1;
        var offsetedA = ArcGISHelper.GetOrbitalOffset(pointA, pointB, angleCoeff);
        var offsetedB = ArcGISHelper.GetOrbitalOffset(pointB, pointA, angleCoeff);
        return _bezierGenerator.GenerateBezierSegment(pointA, pointB, offsetedA, offsetedB, 50);
    }
}
