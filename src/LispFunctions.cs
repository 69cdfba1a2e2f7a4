/*
 * Exposes Civil 3D surface operations to AutoLISP as functions registered with LispFunction. Each
 * function reads its ResultBuffer, checks the argument count and types, and returns nil on
 * failure, sometimes after printing a message. The volume-creation functions hand the buffer to
 * TinVolumeSurfaceCreator and differ only in what they return to LISP. The two volume-query
 * functions share one argument layout: an object id, then a list of points that is closed into a
 * polygon before cut, fill and net volumes are read. The annotation functions pass their buffer to
 * the SetAnnotation extension with a flag.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using C3dSurfaceLispExtension_v6.Extensions;
using C3dSurfaceLispExtension_v6.Models;
using C3dSurfaceLispExtension_v6.Services;
using Document = Autodesk.AutoCAD.ApplicationServices.Document;
using Exception = System.Exception;
using Surface = Autodesk.Civil.DatabaseServices.Surface;

namespace C3dSurfaceLispExtension_v6
{
    public class LispFunctions
    {
        /// <summary>
        /// Внешняя функция AutoLISP для создания объемных поверхностей Tin-Tin (C3D).
        /// Если нужного стиля и слоя нет до вызова функции, то будут созданы новые.
        /// Имя поверхности учитывает все существующие либо при создании добавляются порядковые номера.
        /// </summary>
        /// <param name="rbArgs">Аргументы:
        /// "CreateTinVolumeSurface"
        /// "Имя поверхности"
        /// "Имя слоя"
        /// "Имя стиля поверхности"
        /// Имя базовой поверхности
        /// Имя поверхности сравнения
        /// </param>
        /// <returns>
        /// Имя созданной поверхности, если поверхность не создана - Nil.
        /// </returns>
        [LispFunction("CreateTinVolumeSurface")]
        public object CreateTinVolumeSurface(ResultBuffer rbArgs)
        {
            // Without borders the argument list must hold exactly five items. On success the name
            // actually assigned is returned as a LISP string, so a numbered name chosen to avoid
            // clashes reaches the caller.
            if (TinVolumeSurfaceCreator.CreateTinVolumeSurfaceGeneral(rbArgs,false, out NamedObjectId volTin, out _, out _)) return volTin.Name;
            return null;
        }

        [LispFunction("C3DSurface_CreateTinVolumeSurface")]
        public object C3DSurface_CreateTinVolumeSurface(ResultBuffer rbArgs)
        {
            // Takes the same creation path as CreateTinVolumeSurface but returns the new surface's
            // ObjectId instead of its name.
            if (TinVolumeSurfaceCreator.CreateTinVolumeSurfaceGeneral(rbArgs, false, out NamedObjectId volTin, out _, out _)) return volTin.Id;
            return null;
        }

        /// <summary>
        /// Сложная функция - создает объемную поверхность из Tin-Tin поверхностей.
        /// При этом накладывает на них границы.
        /// </summary>
        /// <param name="rbArgs"> аргументы
        /// (C3dSurface_CreateBorderedTinVolumeSurface
        ///  name4NewTin
        ///  newTinLayer
        ///  newTinStyle
        ///  baseTinSurface
        ///  compareTinSurface
        /// (borderCurveEntities...))
        /// </param>
        /// <returns>
        /// * ObjectId подповерхности-объема с границами
        /// * ObjectId Временной поверхности 1 (baseTinSubSurface)
        /// * ObjectId Временной поверхности 2 (compareTinSubSurface)
        /// при неудаче - NIL.
        /// </returns>
        [LispFunction("C3DSurface_CreateBorderedTinVolumeSurface")]
        public object C3DSurface_CreateBorderedTinVolumeSurface(ResultBuffer rbArgs)
        {
            NamedObjectId volTin, baseTmp, compTmp;
            // Both bordered copies must also be valid. In the borders path they are the real
            // inputs of the volume surface, and they are handed back to the caller.
            if (TinVolumeSurfaceCreator.CreateTinVolumeSurfaceGeneral(rbArgs,true, out volTin, out baseTmp, out compTmp)
                && baseTmp.IsValid && compTmp.IsValid)
            {
                // Builds a LISP list of three entity ids in a fixed order: the volume surface, the
                // bordered base copy and the bordered compare copy.
                return new ResultBuffer(
                    new TypedValue((int)LispDataType.ListBegin),            // 5016
                    new TypedValue((int)LispDataType.ObjectId, volTin.Id),
                    new TypedValue((int)LispDataType.ObjectId, baseTmp.Id),
                    new TypedValue((int)LispDataType.ObjectId, compTmp.Id),
                    new TypedValue((int)LispDataType.ListEnd)
                );
            }
            return null;
        }

        /// <summary>
        /// Функция определяет контур нулевых отметок поверхности.
        /// </summary>
        /// <param name="resBuf">Объемная поверхность (Аргумент)</param>
        /// <returns>Список кривых</returns>
        [LispFunction("C3DSurface_GetTinVolumeSurfaceZeroContour")]
        public object C3DSurface_GetTinVolumeSurfaceZeroContour(ResultBuffer resBuf)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database dwg = doc.Database;
            TypedValue[] args = resBuf.AsArray();
            int count = args.Length;
            // Both count bounds are 1, and the single argument must be the id of a
            // TinVolumeSurface. Any failed check ends the call with nil.
            if (!(count.CheckArgumentsCount(expectedAmount: 1, extendedMax: 1) 
                  && args[0].TryGetObjectId(out ObjectId tinVolId) 
                  && tinVolId.CheckEntityFor<TinVolumeSurface>(Messages.BadTinVolumeSurface))) return null;
            // The curves from GetZeroContours are added to the current space here. Their resulting
            // ids go back to LISP as a list.
            List<Curve> curves = tinVolId.GetZeroContours();
            List<ObjectId> curveIds = dwg.AddToCurrentSpace(curves);
            return curveIds.ToResultBuffer();
        }

        [LispFunction("C3DSurface_GetBorderedVolumes")]
        public object C3DSurface_GetBorderedVolumes(ResultBuffer rbArgs)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor edt = doc.Editor;
            // A LISP call with no arguments arrives as a null buffer, so that case is caught
            // before AsArray.
            if (rbArgs is null)
            {
                edt.WriteMessage("\nNo arguments!");
                return null;
            }

            TypedValue[] arrArgs = rbArgs.AsArray();
            // The expected layout is id, ListBegin, points, then ListEnd. Six or more items leave
            // at least three slots between the markers; for example, 6 items give points at
            // indices 2, 3 and 4.
            if (!(arrArgs.Length >= 6 && arrArgs[1].TypeCode == (int)LispDataType.ListBegin && arrArgs.Last().TypeCode == (int)LispDataType.ListEnd))
            {
                edt.WriteMessage("\nWrong number or type of arguments!");
                return null;
            }

            var arg0 = arrArgs[0];
            if (arg0.TypeCode != (int)LispDataType.ObjectId)
            {
                edt.WriteMessage("\nFirst argument is not object!");
                return null;
            }
            var volTinId = (ObjectId)arg0.Value;
            // The id must point to a live object whose class is TinVolumeSurface or a class
            // derived from it.
            if (volTinId.IsNull || !volTinId.IsValid || volTinId.IsErased || volTinId.IsEffectivelyErased ||
                !volTinId.ObjectClass.IsDerivedFrom(RXObject.GetClass(typeof(TinVolumeSurface))))
            {
                edt.WriteMessage("\nFirst argument is invalid!");
                return null;
            }

            Point3dCollection borderPoints = new Point3dCollection();
            // Every slot between ListBegin and the final ListEnd must be a 3D point. Any other
            // type, including a nested list marker, ends the call with nil.
            for (int i = 2; i < arrArgs.Length - 1; i++)
            {
                TypedValue item = arrArgs[i];
                if (item.TypeCode != (int)LispDataType.Point3d)
                {
                    edt.WriteMessage("Wrong point!");
                    return null;
                }
                borderPoints.Add((Point3d)item.Value);
            }

            // The polygon is closed explicitly: points A, B, C become A, B, C, A. If the last
            // point already equals the first within the default tolerance, nothing is added.
            if (!borderPoints[0].IsEqualTo(borderPoints[borderPoints.Count - 1]))
            {
                borderPoints.Add(borderPoints[0]);
            }
            // The border goes onto the volume surface itself, not onto a copy, so the volumes read
            // below cover only the bounded area.
            volTinId.AddBorders(borderPoints);
            VolumeSurfaceProperties volProps;
            using (TinVolumeSurface volTin = volTinId.SafeOpen<TinVolumeSurface>(false, false, true))
            {
                try
                {
                    // Any exception from the volume calculation becomes nil with no message.
                    volProps = volTin.GetVolumeProperties();
                }
                catch
                {
                    return null;
                }
            }

            // Returned to LISP as a flat list of three reals: unadjusted cut, fill and net volume,
            // in that order.
            return new ResultBuffer(
                new TypedValue((int)LispDataType.Double, volProps.UnadjustedCutVolume),
                new TypedValue((int)LispDataType.Double, volProps.UnadjustedFillVolume),
                new TypedValue((int)LispDataType.Double, volProps.UnadjustedNetVolume)
            );
        }

        /// <summary>
        /// Uses the same argument layout and checks as C3DSurface_GetBorderedVolumes, but accepts
        /// any Surface. It measures volumes inside the polygon without adding a border to the
        /// surface.
        /// </summary>
        [LispFunction("C3DSurface_GetBoundedVolumes")]
        public object C3DSurface_GetBoundedVolumes(ResultBuffer args)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor edt = doc.Editor;
            if (args is null)
            {
                edt.WriteMessage("\nNo arguments!");
                return null;
            }

            TypedValue[] arrArgs = args.AsArray();
            if (!(arrArgs.Length >= 6 && arrArgs[1].TypeCode == (int)LispDataType.ListBegin && arrArgs.Last().TypeCode == (int)LispDataType.ListEnd))
            {
                edt.WriteMessage("\nWrong number or type of arguments!");
                return null;
            }

            var arg0 = arrArgs[0];
            if (arg0.TypeCode != (int)LispDataType.ObjectId)
            {
                edt.WriteMessage("\nFirst argument is not object!");
                return null;
            }
            var tinId = (ObjectId)arg0.Value;
            if (tinId.IsNull || !tinId.IsValid || tinId.IsErased || tinId.IsEffectivelyErased|| 
                !tinId.ObjectClass.IsDerivedFrom(RXObject.GetClass(typeof(Surface))))
            {
                edt.WriteMessage("\nFirst argument is invalid!");
                return null;
            }

            Point3dCollection boundPoints = new Point3dCollection();
            for (int i = 2; i < arrArgs.Length - 1; i++)
            {
                TypedValue item = arrArgs[i];
                if (item.TypeCode != (int)LispDataType.Point3d)
                {
                    edt.WriteMessage("Wrong point!");
                    return null;
                }
                boundPoints.Add((Point3d)item.Value);
            }

            // Closed the same way as in the bordered variant, so the polygon passed to
            // GetBoundedVolumes ends at its start point.
            if (!boundPoints[0].IsEqualTo(boundPoints[boundPoints.Count -1]))
            {
                boundPoints.Add(boundPoints[0]);
            }
            SurfaceVolumeInfo volInfo;
            using (Surface surf = tinId.SafeOpen<Surface>(false, false, true))
            {
                try
                {
                    volInfo = surf.GetBoundedVolumes(boundPoints);
                }
                catch
                {
                    // A failed calculation returns nil silently, just as in the bordered variant.
                    return null;
                }
            }

            // Cut, fill and net from SurfaceVolumeInfo, returned as three reals in that order.
            return new ResultBuffer(
                new TypedValue((int)LispDataType.Double, volInfo.Cut),
                new TypedValue((int)LispDataType.Double, volInfo.Fill),
                new TypedValue((int)LispDataType.Double, volInfo.Net)
            );
        }

        /// <summary>
        /// Удаляет аннотативность из объектов.
        /// </summary>
        /// <param name="resBuf">Dxf-код 360 - аннотативность, 340 - соответствующий стиль</param>
        /// <returns>Успешно - true. Неуспешно - false</returns>
        [LispFunction("BD_RemoveAnnotation")]
        public bool BD_RemoveAnnotation(ResultBuffer resBuf)
        {
            // The false flag selects removal. The result of SetAnnotation is returned to LISP as T
            // or nil.
            return resBuf.SetAnnotation(false);
        }

        /// <summary>
        /// Добавляет аннотативность в объекты.
        /// </summary>
        /// <param name="resBuf">Dxf-код 360 - аннотативность, 340 - соответствующий стиль</param>
        /// <returns>Успешно - true. Неуспешно - false</returns>
        [LispFunction("BD_AddAnnotation")]
        public bool BD_AddAnnotation(ResultBuffer resBuf)
        {
            // Same path as BD_RemoveAnnotation, with the flag set to add annotation.
            return resBuf.SetAnnotation(true);
        }
    }
}
