/*
 * Extension helpers for the surface commands: editor messages, layer lookup by name, typed
 * object-id checks, and opening, erasing and appending database objects through a SafeOpen
 * overload that takes an OpenMode.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using ADB = Autodesk.AutoCAD.DatabaseServices;

namespace C3dSurfaceLispExtension_v6.Extensions
{
    public static partial class CadExtensions
    {
        public static void ShowErrorMsg(this string msg)
        {
            // When no drawing is active there is no document, and the message is dropped without
            // output.
            Autodesk.AutoCAD.ApplicationServices.Document doc =
               Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (doc != null)
            {
                doc.Editor.WriteMessage("\n" + msg);
            }
        }

        public static void ShowErrorMsg(this string template, object value)
        {
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (doc != null)
            {
                // The value's text fills the template's format items, so "Surface {0}
                // missing".ShowErrorMsg("EG") prints "Surface EG missing" on a new line.
                doc.Editor.WriteMessage("\n" + template, value.ToString());
            }
        }

        /// <summary>
        /// Returns ObjectId.Null for an empty name or a name the layer table lacks, so callers test
        /// IsValid instead of handling a lookup failure.
        /// </summary>
        public static ObjectId GetLayerId(this Database database, string layerName)
        {
            ObjectId layerId = ObjectId.Null;
            if (!string.IsNullOrEmpty(layerName))
            {
                using (var layerTable = database.LayerTableId.SafeOpen<LayerTable>())
                {
                    if (layerTable != null && layerTable.Has(layerName))
                        layerId = layerTable[layerName];
                }
            }
            return layerId;
        }

        public static List<ObjectId> AddToCurrentSpace(this Database db, IEnumerable<Curve> curves)
        {
            List<ObjectId> ids = new List<ObjectId>();
            using (var btr = db.CurrentSpaceId.SafeOpen<BlockTableRecord>(forWrite: true))
            {
                foreach (var curve in curves)
                {
                    // Disposing an appended curve closes it, so callers must use only the returned
                    // ids, which keep the input order, and not the passed curves.
                    using (curve)
                    {
                        ids.Add(btr.AppendEntity(curve));
                    }
                }
            }
            return ids;
        }

        /// <summary>
        /// An id passes if its class is T or derives from T, e.g. a Polyline id passes for T =
        /// Curve; erased ids fail unless allowErased is set.
        /// </summary>
        public static bool CheckObjectIdFor<T>(this ObjectId id, bool allowErased = false) where T : RXObject
        {
            var className = RXObject.GetClass(typeof(T));
            return !id.IsNull && id.IsValid && (allowErased || (!id.IsErased && !id.IsEffectivelyErased)) &&
                   (id.ObjectClass.Equals(className) || id.ObjectClass.IsDerivedFrom(className));
        }
        
        /// <summary>
        /// Entities on locked layers still open for write by default, because
        /// forceOpenOnLockedLayer defaults to true.
        /// </summary>
        public static T SafeOpen<T>(this ObjectId id, bool forWrite = false, bool openErased = false, bool forceOpenOnLockedLayer = true) where T : DBObject
        => id.SafeOpen<T>(forWrite ? OpenMode.ForWrite : OpenMode.ForRead, openErased, forceOpenOnLockedLayer);
        
        public static void Erase(this ObjectId id)
        {
            using (var ent = id.SafeOpen<DBObject>(forWrite: true))
            {
                ent.Erase(true);
            }
        }
    }
}
