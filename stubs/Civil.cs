// Stand-in for the Civil 3D host's API, not the host itself: only the members that the plug-in, the
// example and the tests call. Surfaces work out their triangles in SurfaceGeometry.cs.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using NetTopologySuite.Geometries;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Polyline = Autodesk.AutoCAD.DatabaseServices.Polyline;

namespace Autodesk.Civil
{
    public enum SurfaceBoundaryType
    {
        DataClip
    }
}

namespace Autodesk.Civil.ApplicationServices
{
    public static class CivilApplication
    {
        public static CivilDocument ActiveDocument =>
            CivilDocument.GetCivilDocument(Application.DocumentManager.MdiActiveDocument.Database);
    }

    public class CivilDocument
    {
        private static readonly ConditionalWeakTable<Database, CivilDocument> Documents =
            new ConditionalWeakTable<Database, CivilDocument>();

        private readonly Database _database;

        private CivilDocument(Database database)
        {
            _database = database;
            Styles = new StylesRoot(new SurfaceStyleCollection(database));
        }

        public StylesRoot Styles { get; }

        public static CivilDocument GetCivilDocument(Database database) =>
            Documents.GetValue(database, db => new CivilDocument(db));

        public ObjectIdCollection GetSurfaceIds() => new ObjectIdCollection(
            _database.Objects.OfType<Surface>().Where(s => !s.IsErased).Select(s => s.ObjectId).ToArray());
    }

    public class StylesRoot
    {
        internal StylesRoot(SurfaceStyleCollection surfaceStyles)
        {
            SurfaceStyles = surfaceStyles;
        }

        public SurfaceStyleCollection SurfaceStyles { get; }
    }
}

namespace Autodesk.Civil.DatabaseServices.Styles
{
    public enum SurfaceDisplayStyleType
    {
        MajorContour,
        MinorContour
    }

    public class SurfaceStyleCollection
    {
        private readonly Database _database;

        internal SurfaceStyleCollection(Database database)
        {
            _database = database;
        }

        private IEnumerable<SurfaceStyle> Styles => _database.Objects.OfType<SurfaceStyle>().Where(s => !s.IsErased);

        public int Count => Styles.Count();
        public ObjectId this[string name] => Styles.First(s => s.Name == name).ObjectId;
        public bool Contains(string name) => Styles.Any(s => s.Name == name);
        public ObjectId Add(string name) => _database.Add(new SurfaceStyle { Name = name });
        public void Remove(string name) => Styles.First(s => s.Name == name).Erase(true);
    }

    public class SurfaceStyle : DBObject
    {
        private readonly Dictionary<SurfaceDisplayStyleType, DisplayStyle> _plan =
            new Dictionary<SurfaceDisplayStyleType, DisplayStyle>();

        public string Name { get; set; }
        public ContourStyle ContourStyle { get; } = new ContourStyle();

        public DisplayStyle GetDisplayStylePlan(SurfaceDisplayStyleType type) =>
            _plan.TryGetValue(type, out var style) ? style : _plan[type] = new DisplayStyle();
    }

    public class ContourStyle
    {
        public double MajorContourInterval { get; set; } = 5.0;
        public double MinorContourInterval { get; set; } = 1.0;
    }

    public class DisplayStyle
    {
        public bool Visible { get; set; } = true;
    }
}

namespace Autodesk.Civil.DatabaseServices
{
    public abstract class Surface : Entity
    {
        public string Name { get; set; }
        public ObjectId StyleId { get; set; }
        public SurfaceDefinitionBoundaries BoundariesDefinition { get; } = new SurfaceDefinitionBoundaries();

        // The triangles inside the data-clip boundaries, each vertex's Z its elevation.
        internal List<Facet> Facets => BoundariesDefinition.Clip(ComputeFacets());

        internal abstract List<Facet> ComputeFacets();

        public GeneralSurfaceProperties GetGeneralProperties() => GeneralProperties(Facets);

        private static GeneralSurfaceProperties GeneralProperties(List<Facet> facets)
        {
            var elevations = facets.SelectMany(f => f.Corners).Select(c => c.Z).ToList();
            return new GeneralSurfaceProperties(elevations.Min(), elevations.Max());
        }

        public SurfaceVolumeInfo GetBoundedVolumes(Point3dCollection polygon)
        {
            var volumes = SurfaceGeometry.Volumes(SurfaceGeometry.Clip(Facets, SurfaceGeometry.Polygon(polygon.Select(p => new Coordinate(p.X, p.Y)))));
            return new SurfaceVolumeInfo(volumes.Cut, volumes.Fill);
        }

        public override void Explode(DBObjectCollection entitySet)
        {
            if (!StyleId.IsValid)
                return;
            var style = (SurfaceStyle)StyleId.Open(OpenMode.ForRead, false, false);
            var facets = Facets;
            var properties = GeneralProperties(facets);
            var levels = new List<double>();
            if (style.GetDisplayStylePlan(SurfaceDisplayStyleType.MajorContour).Visible)
                levels.AddRange(SurfaceGeometry.Multiples(style.ContourStyle.MajorContourInterval, properties.MinimumElevation, properties.MaximumElevation));
            if (style.GetDisplayStylePlan(SurfaceDisplayStyleType.MinorContour).Visible)
                levels.AddRange(SurfaceGeometry.Multiples(style.ContourStyle.MinorContourInterval, properties.MinimumElevation, properties.MaximumElevation));
            entitySet.Add(new BlockReference(SurfaceGeometry.Contours(facets, levels.Distinct())));
        }
    }

    public class TinSurface : Surface
    {
        private readonly List<Point3d> _points = new List<Point3d>();

        public IEnumerable<TinSurfaceVertex> Vertices => _points.Select(p => new TinSurfaceVertex(p));

        public static ObjectId Create(Database database, string name) => database.Add(new TinSurface { Name = name });

        public void AddVertices(Point3dCollection points) => _points.AddRange(points);

        internal override List<Facet> ComputeFacets() => SurfaceGeometry.Delaunay(_points);
    }

    public class TinVolumeSurface : Surface
    {
        private ObjectId _baseId, _compareId;

        public static ObjectId Create(string name, ObjectId baseId, ObjectId compareId) =>
            baseId.Database.Add(new TinVolumeSurface { Name = name, _baseId = baseId, _compareId = compareId });

        public VolumeSurfaceProperties GetVolumeProperties()
        {
            var volumes = SurfaceGeometry.Volumes(Facets);
            // Only unadjusted cut and fill are given, worked out from the overlay's triangles on
            // each call.
            return new VolumeSurfaceProperties(volumes.Cut, volumes.Fill);
        }

        // Worked out whenever asked, so the volume surface follows its surfaces.
        internal override List<Facet> ComputeFacets() =>
            SurfaceGeometry.Overlay(Open(_baseId).Facets, Open(_compareId).Facets);

        private static Surface Open(ObjectId id) => (Surface)id.Open(OpenMode.ForRead, false, false);
    }

    public class SurfaceDefinitionBoundaries
    {
        private readonly List<Geometry> _dataClips = new List<Geometry>();

        /// <summary>
        /// The mid-ordinate distance, the boundary type and the breakline flag are all ignored:
        /// every boundary acts as a data clip, whereas Civil 3D applies the given boundary type.
        /// </summary>
        public void AddBoundaries(ObjectIdCollection closedCurves, double midOrdinateDistance, SurfaceBoundaryType boundaryType, bool useNonDestructiveBreakline)
        {
            foreach (var id in closedCurves)
            {
                // Every id is cast to Polyline, so any other closed curve throws here. Only the
                // vertices are read.
                var curve = (Polyline)id.Open(OpenMode.ForRead, false, false);
                _dataClips.Add(SurfaceGeometry.Polygon(curve.Vertices.Select(p => new Coordinate(p.X, p.Y))));
            }
        }

        /// <summary>
        /// As with curves, the boundary type and other settings are ignored and the points always
        /// become a data clip.
        /// </summary>
        public void AddBoundaries(Point3dCollection points, double midOrdinateDistance, SurfaceBoundaryType boundaryType, bool useNonDestructiveBreakline) =>
            _dataClips.Add(SurfaceGeometry.Polygon(points.Select(p => new Coordinate(p.X, p.Y))));

        // A surface with data clips keeps only what lies inside at least one of them.
        internal List<Facet> Clip(List<Facet> facets) =>
            _dataClips.Count == 0 ? facets : SurfaceGeometry.Clip(facets, NetTopologySuite.Operation.Union.UnaryUnionOp.Union(_dataClips));
    }

    public sealed record GeneralSurfaceProperties(double MinimumElevation, double MaximumElevation);

    public sealed record SurfaceVolumeInfo(double Cut, double Fill)
    {
        public double Net => Fill - Cut;
    }

    public sealed record VolumeSurfaceProperties(double UnadjustedCutVolume, double UnadjustedFillVolume)
    {
        public double UnadjustedNetVolume => UnadjustedFillVolume - UnadjustedCutVolume;
    }

    public sealed record TinSurfaceVertex(Point3d Location);
}
