/*
 * Extension helpers for the LISP functions: opening objects by OpenMode, checking the count and
 * types of AutoLISP arguments with a message for each failure, handing entity names back in a
 * ResultBuffer, and setting the annotative state of entities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Exception = System.Exception;

namespace C3dSurfaceLispExtension_v6.Extensions
{
    public static partial class CadExtensions
    {
        /// <summary>
        /// Returns null when the id is not valid, the object can't be opened or is not a T.
        /// </summary>
        public static T SafeOpen<T>(this ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer) where T : DBObject
        {
            // An invalid id gives null at once, without trying Open.
            if (!id.IsValid)
                return null;
            DBObject obj;
            try
            {
                obj = id.Open(mode, openErased, forceOpenOnLockedLayer);
            }
            catch (Exception)
            {
                // Any failure of Open, such as an erased object opened without openErased, becomes
                // null rather than an exception.
                return null;
            }
            if (obj is T result)
                return result;
            // An object of the wrong type is disposed before null is returned, so only a returned
            // object is left for the caller to dispose.
            obj.Dispose();
            return null;
        }

        /// <summary>
        /// Both bounds are inclusive. With expected 5 and max 6, a count of 4 shows FewArguments, 7
        /// shows ManyArguments, and only one message is ever shown.
        /// </summary>
        public static bool CheckArgumentsCount(this int count, int expectedAmount, int extendedMax)
        {
            if (count < expectedAmount)
            {
                Messages.FewArguments.ShowErrorMsg();
                return false;
            }
            if (count > extendedMax)
            {
                Messages.ManyArguments.ShowErrorMsg();
                return false;
            }
            return true;
        }

        public static bool TryGetString(this TypedValue value, out string result)
        {
            // The result is filled from Value whatever the type code is, so a caller may rely on
            // it only when the method returns true.
            result = value.Value as string;
            return value.CheckType(LispDataType.Text, Messages.BadStringTemplate);
        }

        public static bool TryGetObjectId(this TypedValue value, out ObjectId id)
        {
            bool isObjectId = value.CheckType(LispDataType.ObjectId, Messages.BadEntityTemplate);
            // On failure the id stays ObjectId.Null. The cast assumes that a value coded ObjectId
            // carries an ObjectId.
            id = isObjectId ? (ObjectId)value.Value : ObjectId.Null;
            return isObjectId;
        }

        public static bool CheckEntityFor<T>(this ObjectId id, string message) where T : RXObject
        {
            if (id.CheckObjectIdFor<T>())
                return true;
            message.ShowErrorMsg();
            return false;
        }

        public static bool CheckForListBegin(this TypedValue value) =>
            value.CheckType(LispDataType.ListBegin, Messages.BadListTemplate);

        /// <summary>
        /// Reading stops at the first value that is not an entity name, after CheckType has shown
        /// its message. The ids read before it stay in the list, and empty input gives true with an
        /// empty list.
        /// </summary>
        public static bool TryGetEntityList(this IEnumerable<TypedValue> values, out List<ObjectId> ids)
        {
            ids = new List<ObjectId>();
            foreach (var value in values)
            {
                if (!value.TryGetObjectId(out ObjectId id))
                    return false;
                ids.Add(id);
            }
            return true;
        }

        /// <summary>
        /// An id that can't be opened as a Curve counts as not closed and gets the same message.
        /// </summary>
        public static bool CheckCurveForClosed(this ObjectId id)
        {
            using (var curve = id.SafeOpen<Curve>())
            {
                if (curve != null && curve.Closed)
                    return true;
            }
            Messages.BorderCurveNotClosed.ShowErrorMsg();
            return false;
        }

        /// <summary>
        /// Each id becomes one ObjectId-coded value in a flat buffer with no list markers; an empty
        /// sequence gives an empty buffer.
        /// </summary>
        public static ResultBuffer ToResultBuffer(this IEnumerable<ObjectId> ids) =>
            new ResultBuffer(ids.Select(id => new TypedValue((int)LispDataType.ObjectId, id)).ToArray());

        /// <summary>
        /// The arguments are entity names, one by one or in one list. Nothing is changed unless
        /// every one is a valid entity.
        /// </summary>
        public static bool SetAnnotation(this ResultBuffer resBuf, bool annotative)
        {
            // A null buffer, which is what a call with no arguments delivers, becomes an empty
            // array and so ends in UnknownArgsError.
            TypedValue[] args = resBuf?.AsArray() ?? Array.Empty<TypedValue>();
            // Only one outer list is stripped, and only when both ends are markers: (A B) becomes
            // A B, and ( ) alone becomes empty. A list nested inside fails later, at its
            // ListBegin.
            if (args.Length > 1 && args[0].TypeCode == (int)LispDataType.ListBegin && args[args.Length - 1].TypeCode == (int)LispDataType.ListEnd)
                args = args.Skip(1).Take(args.Length - 2).ToArray();
            if (args.Length == 0)
            {
                Messages.UnknownArgsError.ShowErrorMsg();
                return false;
            }
            // Every id is checked before any entity is written, so one bad name leaves all
            // unchanged. All stops at the first failure, so only one message appears.
            if (!(args.TryGetEntityList(out List<ObjectId> ids)
                  && ids.All(id => id.CheckEntityFor<Entity>(Messages.BadEntityTemplate)))) return false;
            foreach (var id in ids)
            {
                using (var entity = id.SafeOpen<Entity>(forWrite: true))
                {
                    entity.Annotative = annotative ? AnnotativeStates.True : AnnotativeStates.False;
                }
            }
            return true;
        }

        // The template is filled with the value and its LispDataType.
        private static bool CheckType(this TypedValue value, LispDataType type, string template)
        {
            if (value.TypeCode == (int)type)
                return true;
            // A type code outside LispDataType is cast anyway and prints as its number.
            string.Format(template, value.Value, (LispDataType)value.TypeCode).ShowErrorMsg();
            return false;
        }
    }
}
