/*
 * Builds a Civil 3D TIN volume surface from a base and a compare TIN surface named in a LISP
 * argument buffer. CreateTinVolumeSurfaceGeneral first validates the arguments. In the bordered
 * mode it then copies both TINs and puts the closed border curves on the copies. Create picks a
 * unique name and makes the volume surface, after which its style and layer are set. Results leave
 * through three NamedObjectId values, which stay default when unused or after an early failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using C3dSurfaceLispExtension_v6.Extensions;
using C3dSurfaceLispExtension_v6.Models;

namespace C3dSurfaceLispExtension_v6.Services
{
    /// <summary>
    /// Создает объекты TinVolumeSurface
    /// </summary>
    public static class TinVolumeSurfaceCreator
    {
        /// <summary>
        /// Обобщенная функция для создания объемных поверхностей
        /// </summary>
        /// <param name="resBuf"></param>
        /// <param name="useBorders"></param>
        /// <param name="volumeTinData"></param>
        /// <param name="baseTmpTinData"></param>
        /// <param name="compareTmpTinData"></param>
        /// <returns></returns>
        public static bool CreateTinVolumeSurfaceGeneral(ResultBuffer resBuf, bool useBorders, out NamedObjectId volumeTinData, out NamedObjectId baseTmpTinData, out NamedObjectId compareTmpTinData)
        {
            // All out values start as default, so a caller testing IsValid after an early return
            // sees false.
            compareTmpTinData = volumeTinData = baseTmpTinData = default;
            if (resBuf is null)
            {
                CadExtensions.ShowErrorMsg(Messages.UnknownArgsError);
                return false;
            }
            var args = resBuf.AsArray();
            int count = args.Length;
            // The bordered mode needs at least six items and sets no upper bound, because any
            // number of curves may follow. The plain mode needs exactly five: name, layer, style,
            // base TIN, compare TIN.
            int min = useBorders ? 6 : 5;
            int max = useBorders ? int.MaxValue : 5;
            if (!(count.CheckArgumentsCount(expectedAmount: min, extendedMax: max)
                  && args[0].TryGetString(out string name)
                  && args[1].TryGetString(out string layerName)
                  && args[2].TryGetString(out string styleName)
                  && args[3].TryGetObjectId(out ObjectId baseTin)
                  && baseTin.CheckEntityFor<TinSurface>(Messages.BadBaseTinEntity)
                  && args[4].TryGetObjectId(out ObjectId compareTin)
                  && compareTin.CheckEntityFor<TinSurface>(Messages.BadCompareTinEntity)))
                return false;
            var borderCurves = new List<ObjectId>();
            if (useBorders)
            {
                if (!args[5].CheckForListBegin()) return false;
                // Collects the items after the ListBegin at index 5, up to the first ListEnd.
                List<TypedValue> list = args.Skip(6).TakeWhile(x => x.TypeCode != (int)LispDataType.ListEnd).ToList();
                // With 3 curves the list has 3 items and the buffer may hold at most 6 + 3 + 1 =
                // 10 items; anything past the closing ListEnd counts as too many arguments.
                if (args.Length > 6 + list.Count + 1)
                {
                    CadExtensions.ShowErrorMsg(Messages.ManyArguments);
                    return false;
                }
                // Every item must resolve to an entity id, and each entity must be a closed Curve;
                // the first failure stops the checks.
                if (!(list.TryGetEntityList(out borderCurves)
                    && borderCurves.All(x => x.CheckEntityFor<Curve>(Messages.BadBorderCurveEntity))
                    && borderCurves.All(x => x.CheckCurveForClosed()))) return false;
            }

            var civilDoc = CivilApplication.ActiveDocument;
            ObjectId layerId = baseTin.Database.GetLayerId(layerName);
            ObjectId styleId = civilDoc.GetSurfaceStyleId(styleName);
            ObjectId usedBaseTinId, usedCompTinId;
            if (useBorders)
            {
                // The borders go on copies, so the original TIN surfaces are not bounded by this
                // call.
                baseTmpTinData = baseTin.CopyTinSurface();
                compareTmpTinData = compareTin.CopyTinSurface();
                baseTmpTinData.Id.AddBorders(borderCurves);
                compareTmpTinData.Id.AddBorders(borderCurves);
                usedBaseTinId = baseTmpTinData.Id;
                usedCompTinId = compareTmpTinData.Id;
            }
            else
            {
                usedBaseTinId = baseTin;
                usedCompTinId = compareTin;
            }
            volumeTinData = Create(civilDoc, name, usedBaseTinId, usedCompTinId);
            if (volumeTinData.IsValid)
            {
                volumeTinData.Id.SetStyleAndLayer(styleId, layerId);
                return true;
            }

            // When creation fails in the bordered mode, the two temporary copies are erased so
            // they do not stay in the drawing.
            if (borderCurves.Count > 0)
            {
                baseTmpTinData.Id.Erase();
                compareTmpTinData.Id.Erase();
            }

            return false;
        }

        private static NamedObjectId Create(CivilDocument civilDocument, string nameTemplate, ObjectId usedBaseTinId, ObjectId usedCompTinId)
        {
            // The caller's name serves only as a template, so the stored name may differ from it,
            // and that stored name is the one returned.
            string name = civilDocument.GetNewUniqueSurfaceName(nameTemplate);
            return new NamedObjectId
            {
                Name = name,
                Id = TinVolumeSurface.Create(name, usedBaseTinId, usedCompTinId),
            };
        }
    }
}
