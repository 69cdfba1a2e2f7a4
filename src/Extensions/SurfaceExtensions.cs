/*
 * Civil surface helpers look up styles, add data-clip boundaries, copy a TIN surface from its
 * vertices, set a volume surface's style and layer, pick an unused name and extract zero-elevation
 * contours. Contour extraction chains the private helpers: the elevation range gives a contour
 * interval, a temporary style shows only major contours at that spacing, the surface is exploded
 * under that style, and the style is then removed by its GUID name. The returned curves belong to
 * no database, so the caller appends them, e.g. with AddToCurrentSpace, or disposes them.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using C3dSurfaceLispExtension_v6.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace C3dSurfaceLispExtension_v6.Extensions
{
    public static class SurfaceExtensions
    {
        /// <summary>
        /// Returns ObjectId.Null when no style has that name; SetStyleAndLayer then leaves the
        /// style unchanged, because a null id is not valid.
        /// </summary>
        public static ObjectId GetSurfaceStyleId(this CivilDocument civilDocument, string styleName)
        {
            var styleId = ObjectId.Null;
            var styles = civilDocument.Styles.SurfaceStyles;
            if (styles.Contains(styleName))
                styleId = styles[styleName];
            return styleId;
        }

        public static void AddBorders(this ObjectId surfaceId, IEnumerable<ObjectId> borderIds)
        {
            using (var surface = surfaceId.SafeOpen<TinSurface>(forWrite: true))
            {
                foreach (var id in borderIds)
                {
                    // Each id goes in its own call, so every entity becomes a separate data-clip
                    // boundary; 1.0 is the mid-ordinate distance used to approximate curved
                    // segments.
                    surface.BoundariesDefinition.AddBoundaries(new ObjectIdCollection(new[] { id }), 1.0, SurfaceBoundaryType.DataClip, true);
                }
            }
        }

        public static void AddBorders(this ObjectId surfaceId, Point3dCollection point3D)
        {
            using (var surface = surfaceId.SafeOpen<TinVolumeSurface>(forWrite: true))
            {
                surface.BoundariesDefinition.AddBoundaries(point3D, 1.0, SurfaceBoundaryType.DataClip, true);
            }
        }

        public static NamedObjectId CopyTinSurface(this ObjectId tinSurfaceId)
        {
            Point3d[] surfPnts;
            ObjectId styleId;
            string surfName;

            // Vertices, style and name are read, and the source is closed, before the copy is
            // created. Only vertex locations carry over, so the copy is triangulated from those
            // points and does not take the source's layer.
            using (var surface = tinSurfaceId.SafeOpen<TinSurface>())
            {
                surfPnts = surface.Vertices.Select(item => item.Location).ToArray();
                styleId = surface.StyleId;
                surfName = surface.Name;
            }


            // The GUID suffix keeps the new name from matching an existing one, e.g. "EG" becomes
            // "EG_" followed by a new GUID.
            var newSurfName = $"{surfName}_{Guid.NewGuid()}";
            var surfId = TinSurface.Create(tinSurfaceId.Database, newSurfName);
            using (var newSurf = surfId.SafeOpen<TinSurface>(forWrite: true))
            {
                newSurf.AddVertices(new Point3dCollection(surfPnts));
                newSurf.StyleId = styleId;
            }

            return new NamedObjectId
            {
                Name = newSurfName,
                Id = surfId,
            };
        }

        public static void SetStyleAndLayer(this ObjectId tinVolumeSurfaceId, ObjectId surfStyleId, ObjectId layerId)
        {
            using (var surfVol = tinVolumeSurfaceId.SafeOpen<TinVolumeSurface>(forWrite: true))
            {
                if (surfVol != null)
                {
                    if (layerId.IsValid)
                        surfVol.LayerId = layerId;
                    if (surfStyleId.IsValid)
                        surfVol.StyleId = surfStyleId;
                }
            }
        }

        public static string GetNewUniqueSurfaceName(this CivilDocument civilDocument, string nameTemplate)
        {
            var surfNames = civilDocument.GetSurfacesNames();
            var index = 0;
            var name = nameTemplate;
            while (surfNames.Contains(name))
            {
                // Indices rise from 1 until a name is unused: with "Vol" and "Vol(1)" taken, it
                // returns "Vol(2)". Only names of TinSurface objects are compared.
                name = string.Format("{0}({1})", nameTemplate, ++index);
            }
            return name;
        }

        public static List<Curve> GetZeroContours(this ObjectId surfId)
        {
            CivilDocument doc = CivilDocument.GetCivilDocument(surfId.Database);
            var interval = GetElevationsIntervalForStyle(surfId);
            var tmpStyleId = CreateTmpSurfaceStyleForZeroElevationShowOnly(doc, interval, out var name);
            var explodedContours = new List<Curve>();
            using (DBObjectCollection blockParts = new DBObjectCollection())
            {
                using (DBObjectCollection entityColl = new DBObjectCollection())
                {
                    using (var surface = surfId.SafeOpen<TinVolumeSurface>(forWrite: true))
                    {
                        var oldStyleId = surface.StyleId;
                        // The temporary style is in place only for the explode, and the previous
                        // style is set back right after, so the surface keeps its own style.
                        surface.StyleId = tmpStyleId;
                        surface.Explode(entityColl);
                        surface.StyleId = oldStyleId;

                        foreach (DBObject dbo in entityColl)
                        {
                            using (dbo)
                            {
                                if (dbo is BlockReference blockRef)
                                {
                                    // The surface explodes into block references; exploding each
                                    // of them gives the contour pieces, and the using disposes
                                    // each first-level object once it is exploded.
                                    blockRef.Explode(blockParts);
                                }
                            }
                        }

                        foreach (DBObject dbo in blockParts)
                        {
                            // Curves are kept for the caller, who then owns them; other pieces are
                            // disposed here.
                            if (dbo is Curve contour)
                                explodedContours.Add(contour);
                            else
                                dbo.Dispose();
                        }
                    }
                }
            }

            doc.Styles.SurfaceStyles.Remove(name);
            return explodedContours;
        }

        private static List<string> GetSurfacesNames(this CivilDocument civilDocument)
        {
            var surfIds = civilDocument.GetSurfaceIds();
            var surfNames = new List<string>();
            foreach (ObjectId id in surfIds)
            {
                using (var tmpObj = id.SafeOpen<DBObject>())
                {
                    if (!(tmpObj is TinSurface surf))
                    {
                        continue;
                    }
                    surfNames.Add(surf.Name);
                }
            }

            return surfNames;
        }

        private static double GetElevationsIntervalForStyle(ObjectId surfId)
        {
            double min, max;
            using (var surf = surfId.SafeOpen<TinVolumeSurface>())
            {
                var surfProperties = surf.GetGeneralProperties();
                min = surfProperties.MinimumElevation;
                max = surfProperties.MaximumElevation;
            }

            // The result is larger than the magnitude of every elevation: min -3.2 and max 7.6
            // give ceil(7.6) + 10 = 18. The +10 keeps it strictly larger even when the extreme
            // elevation is a whole number.
            return Math.Ceiling(Math.Max(Math.Abs(max), Math.Abs(min))) + 10.0;
        }

        private static ObjectId CreateTmpSurfaceStyleForZeroElevationShowOnly(CivilDocument civilDocument, double interval, out string name)
        {
            name = Guid.NewGuid().ToString();
            var styleId = civilDocument.Styles.SurfaceStyles.Add(name);
            using (var surfStyle = styleId.SafeOpen<SurfaceStyle>(forWrite: true))
            {
                // With minor 18 and major 36, zero is the only contour level between -3.2 and 7.6.
                // The style therefore draws just the zero contour, and nothing when the surface
                // never reaches zero.
                surfStyle.ContourStyle.MajorContourInterval = interval * 2;
                surfStyle.ContourStyle.MinorContourInterval = interval;
                foreach (SurfaceDisplayStyleType type in Enum.GetValues(typeof(SurfaceDisplayStyleType)))
                {
                    var displayStyle = surfStyle.GetDisplayStylePlan(type);
                    // Every display component except major contours is hidden, so the explode
                    // yields only the zero contour's geometry.
                    displayStyle.Visible = type == SurfaceDisplayStyleType.MajorContour;
                }
            }
            return styleId;
        }
    }
}
