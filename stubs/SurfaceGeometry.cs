// Stand-in for the Civil 3D host's surface geometry, not the host's own: triangles of surfaces,
// overlays, volumes and contours, handed to NetTopologySuite.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using NetTopologySuite.Geometries;
using NetTopologySuite.Geometries.Utilities;
using NetTopologySuite.Triangulate;
using NetTopologySuite.Triangulate.Polygon;

namespace Autodesk.Civil.DatabaseServices
{
    // A triangle of a surface; each corner's Z is the surface's elevation there.
    internal sealed class Facet
    {
        internal Facet(Coordinate[] corners)
        {
            Corners = corners;
            Shape = SurfaceGeometry.Factory.CreatePolygon(new[] { corners[0], corners[1], corners[2], corners[0] });
        }

        internal Coordinate[] Corners { get; }
        internal Polygon Shape { get; }

        // The elevation of the triangle's plane at a point.
        internal double ElevationAt(Coordinate p)
        {
            Coordinate a = Corners[0], b = Corners[1], c = Corners[2];
            double d = (b.Y - c.Y) * (a.X - c.X) + (c.X - b.X) * (a.Y - c.Y);
            double wa = ((b.Y - c.Y) * (p.X - c.X) + (c.X - b.X) * (p.Y - c.Y)) / d;
            double wb = ((c.Y - a.Y) * (p.X - c.X) + (a.X - c.X) * (p.Y - c.Y)) / d;
            return wa * a.Z + wb * b.Z + (1 - wa - wb) * c.Z;
        }
    }

    internal static class SurfaceGeometry
    {
        internal static readonly GeometryFactory Factory = new GeometryFactory();

        internal static List<Facet> Delaunay(IEnumerable<Point3d> points)
        {
            var builder = new DelaunayTriangulationBuilder();
            builder.SetSites(points.Select(p => (Coordinate)new CoordinateZ(p.X, p.Y, p.Z)).ToList());
            var triangles = builder.GetTriangles(Factory);
            return Enumerable.Range(0, triangles.NumGeometries)
                .Select(i => new Facet(triangles.GetGeometryN(i).Coordinates.Take(3).ToArray())).ToList();
        }

        internal static Polygon Polygon(IEnumerable<Coordinate> points)
        {
            var ring = points.ToList();
            if (ring.Count < 3)
                throw new ArgumentException("A boundary needs three points at least.");
            if (!ring[0].Equals2D(ring[ring.Count - 1]))
                ring.Add(ring[0]);
            return Factory.CreatePolygon(ring.ToArray());
        }

        // The part of a shape inside a region as triangles, each corner's elevation given by the
        // plane of the triangle that it came from; pieces without area are dropped.
        internal static IEnumerable<Facet> Cut(Geometry shape, Geometry region, Func<Coordinate, double> elevation)
        {
            foreach (var piece in PolygonExtracter.GetPolygons(shape.Intersection(region)).Where(p => p.Area > 1e-9))
            {
                var triangles = ConstrainedDelaunayTriangulator.Triangulate(piece);
                for (int i = 0; i < triangles.NumGeometries; i++)
                {
                    var triangle = triangles.GetGeometryN(i);
                    if (triangle.Area > 1e-9)
                        yield return new Facet(triangle.Coordinates.Take(3).Select(c => (Coordinate)new CoordinateZ(c.X, c.Y, elevation(c))).ToArray());
                }
            }
        }

        internal static List<Facet> Clip(IEnumerable<Facet> facets, Geometry region) =>
            facets.SelectMany(f => Cut(f.Shape, region, f.ElevationAt)).ToList();

        // Each base triangle against each compare triangle; the depth is compare minus base.
        internal static List<Facet> Overlay(List<Facet> baseFacets, List<Facet> compareFacets) =>
            baseFacets.SelectMany(b => compareFacets
                    .Where(c => b.Shape.EnvelopeInternal.Intersects(c.Shape.EnvelopeInternal))
                    .SelectMany(c => Cut(b.Shape, c.Shape, p => c.ElevationAt(p) - b.ElevationAt(p))))
                .ToList();

        // Positive elevation is fill, negative is cut, both given as positive numbers.
        internal static (double Cut, double Fill) Volumes(IEnumerable<Facet> facets)
        {
            double cut = 0, fill = 0;
            foreach (var facet in facets)
            {
                double area = facet.Shape.Area;
                var d = facet.Corners.Select(c => c.Z).ToArray();
                double total = area * d.Sum() / 3;
                int positives = d.Count(z => z > 0), negatives = d.Count(z => z < 0);
                if (positives == 0 || negatives == 0)
                {
                    if (total > 0) fill += total; else cut -= total;
                    continue;
                }
                // One corner p against two of the other sign q and r: the part on p's side.
                int lone = positives == 1 ? Array.FindIndex(d, z => z > 0) : Array.FindIndex(d, z => z < 0);
                double p = d[lone], q = d[(lone + 1) % 3], r = d[(lone + 2) % 3];
                double part = area * p * p * p / (3 * (p - q) * (p - r));
                if (p > 0)
                {
                    fill += part;
                    cut += part - total;
                }
                else
                {
                    cut -= part;
                    fill += total - part;
                }
            }
            return (cut, fill);
        }

        internal static IEnumerable<double> Multiples(double interval, double min, double max)
        {
            for (double k = Math.Ceiling(min / interval); k * interval <= max; k++)
                yield return k * interval;
        }

        // A line across each triangle that a level crosses.
        internal static List<Entity> Contours(List<Facet> facets, IEnumerable<double> levels)
        {
            var lines = new List<Entity>();
            foreach (double level in levels)
            {
                foreach (var facet in facets)
                {
                    var points = new List<Point3d>();
                    for (int i = 0; i < 3; i++)
                    {
                        Coordinate a = facet.Corners[i], b = facet.Corners[(i + 1) % 3];
                        double da = a.Z - level, db = b.Z - level;
                        if (da == 0)
                            points.Add(new Point3d(a.X, a.Y, level));
                        else if (da * db < 0)
                            points.Add(new Point3d(a.X + da / (da - db) * (b.X - a.X), a.Y + da / (da - db) * (b.Y - a.Y), level));
                    }
                    if (points.Count == 2)
                        lines.Add(new Line(points[0], points[1]));
                }
            }
            return lines;
        }
    }
}
