// Stand-in for the AutoCAD host's API, not the host itself: only the members that the plug-in, the
// example and the tests call, working on a drawing held in memory.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.Runtime
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class LispFunctionAttribute : Attribute
    {
        public LispFunctionAttribute(string globalName)
        {
            GlobalName = globalName;
        }

        public string GlobalName { get; }
    }

    public enum LispDataType
    {
        Double = 5001,
        Int16 = 5003,
        Text = 5005,
        ObjectId = 5006,
        Point3d = 5009,
        ListBegin = 5016,
        ListEnd = 5017
    }

    public sealed class RXClass
    {
        private readonly Type _type;

        internal RXClass(Type type)
        {
            _type = type;
        }

        public bool IsDerivedFrom(RXClass other) => other._type.IsAssignableFrom(_type);
    }

    public class RXObject
    {
        private static readonly ConcurrentDictionary<Type, RXClass> Classes = new ConcurrentDictionary<Type, RXClass>();

        public static RXClass GetClass(Type type) => Classes.GetOrAdd(type, t => new RXClass(t));
    }
}

namespace Autodesk.AutoCAD.Geometry
{
    public readonly record struct Point2d(double X, double Y);

    public readonly record struct Point3d(double X, double Y, double Z)
    {
        public bool IsEqualTo(Point3d other) =>
            Math.Abs(X - other.X) <= 1e-10 && Math.Abs(Y - other.Y) <= 1e-10 && Math.Abs(Z - other.Z) <= 1e-10;
    }

    public class Point3dCollection : List<Point3d>
    {
        public Point3dCollection()
        {
        }

        public Point3dCollection(Point3d[] points) : base(points)
        {
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public class Document
    {
        public Document(Database database)
        {
            Database = database;
        }

        public Database Database { get; }
        public Editor Editor { get; } = new Editor();
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; set; }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static Autodesk.AutoCAD.ApplicationServices.DocumentCollection DocumentManager { get; } =
            new Autodesk.AutoCAD.ApplicationServices.DocumentCollection();
    }
}

namespace Autodesk.AutoCAD.EditorInput
{
    public class Editor
    {
        // The host's command line is standard output here.
        public void WriteMessage(string message, params object[] parameter) =>
            Console.Write(parameter.Length == 0 ? message : string.Format(message, parameter));
    }
}

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode
    {
        ForRead,
        ForWrite
    }

    public enum AnnotativeStates
    {
        True,
        False,
        NotApplicable
    }

    public class Database
    {
        internal readonly List<DBObject> Objects = new List<DBObject>();

        public Database()
        {
            var layers = new LayerTable();
            LayerTableId = Add(layers);
            layers.Add(new LayerTableRecord { Name = "0" });
            CurrentSpaceId = Add(new BlockTableRecord());
        }

        public ObjectId LayerTableId { get; }
        public ObjectId CurrentSpaceId { get; }

        internal ObjectId Add(DBObject obj)
        {
            Objects.Add(obj);
            obj.Database = this;
            obj.Handle = Objects.Count;
            return obj.ObjectId;
        }
    }

    public struct ObjectId
    {
        private readonly DBObject _object;

        internal ObjectId(DBObject obj)
        {
            _object = obj;
        }

        public static ObjectId Null => default;
        public bool IsNull => _object == null;
        public bool IsValid => _object != null;
        public bool IsErased => _object != null && _object.IsErased;
        public bool IsEffectivelyErased => IsErased;
        public RXClass ObjectClass => RXObject.GetClass(_object.GetType());
        public Database Database => _object?.Database;

        public DBObject Open(OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            if (!IsValid || (IsErased && !openErased))
                throw new InvalidOperationException($"Object {this} can't be opened.");
            // Mode and the locked-layer flag are ignored, and the same object comes back on every
            // open. AutoCAD, by contrast, throws when an object already open for write is opened
            // again.
            return _object;
        }

        public override string ToString() => IsNull ? "0" : _object.Handle.ToString("X");
    }

    public class ObjectIdCollection : List<ObjectId>
    {
        public ObjectIdCollection(ObjectId[] ids) : base(ids)
        {
        }
    }

    public class DBObject : RXObject, IDisposable
    {
        internal int Handle;

        public Database Database { get; internal set; }
        public ObjectId ObjectId => Database == null ? ObjectId.Null : new ObjectId(this);
        public bool IsErased { get; private set; }
        public AnnotativeStates Annotative { get; set; } = AnnotativeStates.False;

        public void Erase(bool erasing) => IsErased = erasing;

        // Closes the object; one in a database stays there.
        public void Dispose()
        {
        }
    }

    public class Entity : DBObject
    {
        public ObjectId LayerId { get; set; }

        public virtual void Explode(DBObjectCollection entitySet)
        {
        }
    }

    public class Curve : Entity
    {
        public virtual bool Closed { get; set; }
    }

    public class Line : Curve
    {
        public Line(Point3d startPoint, Point3d endPoint)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
        }

        public Point3d StartPoint { get; }
        public Point3d EndPoint { get; }
    }

    public class Polyline : Curve
    {
        internal readonly List<Point2d> Vertices = new List<Point2d>();

        // Straight segments only: bulge and widths are not kept.
        public void AddVertexAt(int index, Point2d point, double bulge, double startWidth, double endWidth) =>
            Vertices.Insert(index, point);
    }

    public class BlockReference : Entity
    {
        private readonly List<Entity> _entities;

        internal BlockReference(IEnumerable<Entity> entities)
        {
            _entities = entities.ToList();
        }

        public override void Explode(DBObjectCollection entitySet) => entitySet.AddRange(_entities);
    }

    public class BlockTableRecord : DBObject
    {
        /// <summary>
        /// An entity already in a database is simply added again here, whereas AutoCAD throws when
        /// asked to append an entity that is already in a database.
        /// </summary>
        public ObjectId AppendEntity(Entity entity) => Database.Add(entity);
    }

    public class LayerTable : DBObject
    {
        private readonly Dictionary<string, ObjectId> _layers = new Dictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);

        public bool Has(string name) => _layers.ContainsKey(name);
        public ObjectId this[string name] => _layers[name];
        /// <summary>
        /// A name already present is silently replaced by the new record, whereas AutoCAD's
        /// LayerTable throws on a duplicate record name.
        /// </summary>
        public ObjectId Add(LayerTableRecord record) => _layers[record.Name] = Database.Add(record);
    }

    public class LayerTableRecord : DBObject
    {
        public string Name { get; set; }
    }

    public class DBObjectCollection : List<DBObject>, IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class ResultBuffer : List<TypedValue>, IDisposable
    {
        public ResultBuffer(params TypedValue[] values) : base(values)
        {
        }

        public TypedValue[] AsArray() => ToArray();

        public void Dispose()
        {
        }
    }

    public readonly record struct TypedValue(int TypeCode, object Value = null);
}
