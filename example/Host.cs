/*
 * Plays the host's part for the plug-in: makes the active document with a drawing, registers the
 * [LispFunction] methods of LispFunctions by their global names and calls them the way AutoLISP
 * would, with the arguments in a ResultBuffer (none arrive as null).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using C3dSurfaceLispExtension_v6;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Example
{
    public static class Host
    {
        private static readonly LispFunctions Functions = new LispFunctions();

        private static readonly Dictionary<string, MethodInfo> Registered = typeof(LispFunctions).GetMethods()
            .Where(m => m.GetCustomAttribute<LispFunctionAttribute>() != null)
            .ToDictionary(m => m.GetCustomAttribute<LispFunctionAttribute>().GlobalName, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// A new active drawing: layer "Volumes", surface style "Volume", TIN surfaces EG (flat at
        /// 10) and FG (9.5 + x/10) over the square 0..20, and the closed square 5..15 in model space.
        /// </summary>
        public static Drawing NewDrawing()
        {
            var database = new Database();
            Application.DocumentManager.MdiActiveDocument = new Document(database);
            using (var layers = (LayerTable)database.LayerTableId.Open(OpenMode.ForWrite, false, false))
                layers.Add(new LayerTableRecord { Name = "Volumes" });
            CivilDocument.GetCivilDocument(database).Styles.SurfaceStyles.Add("Volume");
            return new Drawing(database, Tin(database, "EG", 10, 0), Tin(database, "FG", 9.5, 0.1), Rectangle(database, 5, 5, 15, 15, true));
        }

        /// <summary>A TIN surface over the square 0..20 from its corners, elevation z0 + slope * x.</summary>
        public static ObjectId Tin(Database database, string name, double z0, double slope)
        {
            var id = TinSurface.Create(database, name);
            using (var surface = (TinSurface)id.Open(OpenMode.ForWrite, false, false))
                surface.AddVertices(new Point3dCollection(new[] { 0.0, 20.0 }
                    .SelectMany(x => new[] { new Point3d(x, 0, z0 + slope * x), new Point3d(x, 20, z0 + slope * x) }).ToArray()));
            return id;
        }

        public static ObjectId Rectangle(Database database, double x0, double y0, double x1, double y1, bool closed)
        {
            var polyline = new Polyline { Closed = closed };
            var corners = new[] { new Point2d(x0, y0), new Point2d(x1, y0), new Point2d(x1, y1), new Point2d(x0, y1) };
            for (int i = 0; i < corners.Length; i++)
                polyline.AddVertexAt(i, corners[i], 0, 0, 0);
            using (var space = (BlockTableRecord)database.CurrentSpaceId.Open(OpenMode.ForWrite, false, false))
                return space.AppendEntity(polyline);
        }

        public static TypedValue Text(string text) => new TypedValue((int)LispDataType.Text, text);
        public static TypedValue Id(ObjectId id) => new TypedValue((int)LispDataType.ObjectId, id);
        public static TypedValue Point(double x, double y) => new TypedValue((int)LispDataType.Point3d, new Point3d(x, y, 0));
        public static TypedValue List(bool begin) => new TypedValue((int)(begin ? LispDataType.ListBegin : LispDataType.ListEnd));

        public static object Call(string name, params TypedValue[] args) =>
            Registered[name].Invoke(Functions, new object[] { args.Length == 0 ? null : new ResultBuffer(args) });

        /// <summary>Calls the function and prints the call and its result as AutoLISP shows them.</summary>
        public static object Show(string name, params TypedValue[] args)
        {
            Console.WriteLine($"\n({name} {Items(args)})");
            var result = Call(name, args);
            Console.WriteLine("=> " + (result is ResultBuffer list
                ? list.Count == 0 ? "nil" : list.Count == 1 || list[0].TypeCode == (int)LispDataType.ListBegin ? Items(list) : $"({Items(list)})"
                : Atom(result)));
            return result;
        }

        private static string Items(IEnumerable<TypedValue> values) => string.Join(" ", values.Select(v =>
                v.TypeCode == (int)LispDataType.ListBegin ? "(" : v.TypeCode == (int)LispDataType.ListEnd ? ")" : Atom(v.Value)))
            .Replace("( ", "(").Replace(" )", ")");

        private static string Atom(object value) => value switch
        {
            null or false => "nil",
            true => "T",
            string text => $"\"{text}\"",
            ObjectId id => $"<Entity name: {id}>",
            Point3d p => $"({Atom(p.X)} {Atom(p.Y)} {Atom(p.Z)})",
            _ => Convert.ToString(value, CultureInfo.InvariantCulture)
        };
    }

    public sealed record Drawing(Database Database, ObjectId Eg, ObjectId Fg, ObjectId Border)
    {
        /// <summary>Name, layer "Volumes", style "Volume", EG as base and FG as compare, then the rest.</summary>
        public TypedValue[] VolumeArguments(string name, params TypedValue[] rest) =>
            new[] { Host.Text(name), Host.Text("Volumes"), Host.Text("Volume"), Host.Id(Eg), Host.Id(Fg) }.Concat(rest).ToArray();
    }
}
