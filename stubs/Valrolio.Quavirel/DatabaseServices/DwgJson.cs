// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): the stand-in's way of copying object state (drawing files,
// Clone, deep clone, transaction undo) through Newtonsoft.Json. See the convention at the top of DBObject.cs.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;

namespace Valrolio.Quavirel.DatabaseServices
{
    /// <summary>How object ids are written and read back by one serializer.</summary>
    internal sealed class IdContext
    {
        /// <summary>Database whose ids are written as handles (null: any).</summary>
        public Database WriteDatabase;

        /// <summary>Database the handles read belong to.</summary>
        public Database ReadDatabase;

        /// <summary>Translates a handle read (deep clone); null: the handle in <see cref="ReadDatabase"/>.</summary>
        public Func<long, ObjectId> Resolve;

        /// <summary>When set, every handle written is added here (reference scans).</summary>
        public HashSet<long> Written;
    }

    internal static class DwgJson
    {
        internal static JsonSerializer CreateSerializer(IdContext context)
        {
            var settings = new JsonSerializerSettings
            {
                ContractResolver = StateContractResolver.Instance,
                TypeNameHandling = TypeNameHandling.Auto,
                TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                FloatParseHandling = FloatParseHandling.Double,
                Context = new StreamingContext(StreamingContextStates.All, context),
                Converters = { new ObjectIdConverter(), new TypedValueConverter(), new ResultBufferConverter(), new Point3dConverter() },
            };
            return JsonSerializer.Create(settings);
        }

        internal static IdContext ContextOf(JsonSerializer serializer) => serializer.Context.Context as IdContext;

        /// <summary>The state of an object (its fields) as JSON.</summary>
        internal static JObject SaveState(DBObject obj)
        {
            var ser = CreateSerializer(new IdContext { ReadDatabase = obj.Database });
            return JObject.FromObject(obj, ser);
        }

        internal static JObject SaveState(DBObject obj, JsonSerializer ser) => JObject.FromObject(obj, ser);

        /// <summary>Puts a recorded state back into the object.</summary>
        internal static void RestoreState(DBObject obj, JObject state)
        {
            var ser = CreateSerializer(new IdContext { ReadDatabase = obj.Database });
            using (var reader = state.CreateReader())
                ser.Populate(reader, obj);
        }

        internal static void Populate(DBObject obj, JObject state, JsonSerializer ser)
        {
            using (var reader = state.CreateReader())
                ser.Populate(reader, obj);
        }

        /// <summary>A new instance of the object's class, not in a database.</summary>
        internal static DBObject NewInstance(Type type)
        {
            var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor != null)
                return (DBObject)ctor.Invoke(null);
            return (DBObject)FormatterServices.GetUninitializedObject(type);
        }

        /// <summary>A copy of an object's state in a new instance (ids kept as they are).</summary>
        internal static DBObject CopyObject(DBObject obj)
        {
            var state = SaveState(obj);
            var copy = NewInstance(obj.GetType());
            var ser = CreateSerializer(new IdContext { ReadDatabase = obj.Database });
            Populate(copy, state, ser);
            return copy;
        }

        /// <summary>Copies the state of one object into another (fields of common base classes).</summary>
        internal static void CopyState(DBObject source, DBObject target)
        {
            var state = SaveState(source);
            var ser = CreateSerializer(new IdContext { ReadDatabase = source.Database });
            var targetContract = (JsonObjectContract)StateContractResolver.Instance.ResolveContract(target.GetType());
            foreach (var prop in state.Properties().ToList())
                if (targetContract.Properties.GetClosestMatchProperty(prop.Name) == null)
                    prop.Remove();
            Populate(target, state, ser);
        }

        internal static Type ResolveType(string name)
        {
            var t = typeof(Database).Assembly.GetType(name.Split(',')[0].Trim());
            return t ?? Type.GetType(name);
        }

        internal static string TypeName(Type t) => t.FullName + ", " + t.Assembly.GetName().Name;
    }

    /// <summary>
    /// State contracts: host types (namespace Valrolio.Quavirel.*) are written field by field, every base class included;
    /// identity and live references are skipped (see DBObject.cs).
    /// </summary>
    internal sealed class StateContractResolver : DefaultContractResolver
    {
        internal static readonly StateContractResolver Instance = new StateContractResolver();

        private static bool IsHostType(Type t) =>
            t.Namespace != null && t.Namespace.StartsWith("Valrolio.Quavirel", StringComparison.Ordinal) && !t.IsEnum && !t.IsPrimitive;

        private static bool HasConverter(Type t) =>
            t == typeof(ObjectId) || t == typeof(TypedValue) || t == typeof(ResultBuffer) || t == typeof(Point3d);

        protected override JsonContract CreateContract(Type objectType)
        {
            if (IsHostType(objectType) && !HasConverter(objectType))
                return CreateObjectContract(objectType);
            return base.CreateContract(objectType);
        }

        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            var contract = base.CreateObjectContract(objectType);
            if (!IsHostType(objectType) || HasConverter(objectType))
                return contract;
            contract.Properties.Clear();
            contract.ExtensionDataGetter = null;
            contract.ExtensionDataSetter = null;
            foreach (var field in StateFields(objectType))
            {
                var prop = new JsonProperty
                {
                    PropertyName = field.DeclaringType.Name + "." + CleanName(field.Name),
                    UnderlyingName = field.Name,
                    PropertyType = field.FieldType,
                    DeclaringType = field.DeclaringType,
                    ValueProvider = new ReflectionValueProvider(field),
                    Readable = true,
                    Writable = true,
                };
                contract.Properties.AddProperty(prop);
            }
            if (!objectType.IsValueType
                && objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null
                && !objectType.IsAbstract)
            {
                var t = objectType;
                contract.DefaultCreator = () => FormatterServices.GetUninitializedObject(t);
                contract.DefaultCreatorNonPublic = false;
            }
            else if (!objectType.IsValueType && !objectType.IsAbstract)
            {
                var ctor = objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                contract.DefaultCreator = () => ctor.Invoke(null);
                contract.DefaultCreatorNonPublic = false;
            }
            contract.OverrideCreator = null;
            contract.CreatorParameters.Clear();
            return contract;
        }

        private static string CleanName(string name)
        {
            if (name.StartsWith("<", StringComparison.Ordinal))
            {
                int end = name.IndexOf('>');
                if (end > 1)
                    return name.Substring(1, end - 1);
            }
            return name;
        }

        internal static IEnumerable<FieldInfo> StateFields(Type type)
        {
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                if (t == typeof(DisposableWrapper) || t == typeof(RXObject))
                    break;
                chain.Insert(0, t);
            }
            foreach (var t in chain)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsDefined(typeof(JsonIgnoreAttribute), true))
                        continue;
                    if (IsSkippedType(f.FieldType))
                        continue;
                    // Event backing fields are delegates (skipped above); property-changed style caches are the class's to mark.
                    yield return f;
                }
            }
        }

        private static bool IsSkippedType(Type t)
        {
            if (t.IsPointer || t == typeof(IntPtr) || t == typeof(UIntPtr) || t == typeof(Type))
                return true;
            if (typeof(Delegate).IsAssignableFrom(t))
                return true;
            if (typeof(DBObject).IsAssignableFrom(t) || t == typeof(Database) || t == typeof(Transaction)
                || t == typeof(TransactionManager) || typeof(RXClass).IsAssignableFrom(t))
                return true;
            if (typeof(System.Windows.Forms.Control).IsAssignableFrom(t) || typeof(System.IO.Stream).IsAssignableFrom(t))
                return true;
            return false;
        }
    }

    /// <summary>Object ids are written as their handle (0 for null) and read back through the serializer's IdContext.</summary>
    internal sealed class ObjectIdConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(ObjectId) || objectType == typeof(ObjectId?);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var id = value is ObjectId ? (ObjectId)value : ObjectId.Null;
            var ctx = DwgJson.ContextOf(serializer);
            long h = id.IsNull ? 0 : id.HandleValue;
            if (ctx != null && ctx.WriteDatabase != null && id.Database != ctx.WriteDatabase)
                h = 0;
            if (h != 0 && ctx != null && ctx.Written != null)
                ctx.Written.Add(h);
            writer.WriteValue(h);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return objectType == typeof(ObjectId?) ? (object)null : ObjectId.Null;
            long h = Convert.ToInt64(reader.Value, CultureInfo.InvariantCulture);
            return ReadId(h, serializer);
        }

        internal static ObjectId ReadId(long h, JsonSerializer serializer)
        {
            if (h == 0)
                return ObjectId.Null;
            var ctx = DwgJson.ContextOf(serializer);
            if (ctx == null)
                return ObjectId.Null;
            if (ctx.Resolve != null)
                return ctx.Resolve(h);
            return new ObjectId(ctx.ReadDatabase, h);
        }
    }

    /// <summary>Points are written as [x, y, z].</summary>
    internal sealed class Point3dConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(Point3d);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var p = (Point3d)value;
            writer.WriteStartArray();
            writer.WriteValue(p.X);
            writer.WriteValue(p.Y);
            writer.WriteValue(p.Z);
            writer.WriteEndArray();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var a = JArray.Load(reader);
            return new Point3d((double)a[0], (double)a[1], (double)a[2]);
        }
    }

    /// <summary>Typed values keep the CLR type of their value: [code, kind, value].</summary>
    internal sealed class TypedValueConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(TypedValue);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var tv = (TypedValue)value;
            writer.WriteStartArray();
            writer.WriteValue((int)tv.TypeCode);
            WriteValue(writer, tv.Value, serializer);
            writer.WriteEndArray();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var a = JArray.Load(reader);
            int code = (int)a[0];
            var kind = (string)a[1];
            return new TypedValue(code, ReadValue(kind, a.Count > 2 ? a[2] : null, serializer));
        }

        private static void WriteValue(JsonWriter writer, object v, JsonSerializer serializer)
        {
            switch (v)
            {
                case null: writer.WriteValue("n"); break;
                case string s: writer.WriteValue("s"); writer.WriteValue(s); break;
                case double d: writer.WriteValue("d"); writer.WriteValue(d); break;
                case float f: writer.WriteValue("f"); writer.WriteValue(f); break;
                case int i: writer.WriteValue("i"); writer.WriteValue(i); break;
                case short sh: writer.WriteValue("h"); writer.WriteValue(sh); break;
                case long l: writer.WriteValue("l"); writer.WriteValue(l); break;
                case byte b: writer.WriteValue("y"); writer.WriteValue(b); break;
                case bool bo: writer.WriteValue("b"); writer.WriteValue(bo); break;
                case byte[] bytes: writer.WriteValue("x"); writer.WriteValue(Convert.ToBase64String(bytes)); break;
                case ObjectId id: writer.WriteValue("o"); serializer.Serialize(writer, id); break;
                case Point3d p: writer.WriteValue("p"); serializer.Serialize(writer, p); break;
                default:
                    writer.WriteValue("t:" + DwgJson.TypeName(v.GetType()));
                    serializer.Serialize(writer, v, v.GetType());
                    break;
            }
        }

        private static object ReadValue(string kind, JToken token, JsonSerializer serializer)
        {
            switch (kind)
            {
                case "n": return null;
                case "s": return (string)token;
                case "d": return (double)token;
                case "f": return (float)token;
                case "i": return (int)token;
                case "h": return (short)token;
                case "l": return (long)token;
                case "y": return (byte)token;
                case "b": return (bool)token;
                case "x": return Convert.FromBase64String((string)token);
                case "o": return ObjectIdConverter.ReadId((long)token, serializer);
                case "p": return token.ToObject<Point3d>(serializer);
            }
            if (kind != null && kind.StartsWith("t:", StringComparison.Ordinal))
            {
                var t = DwgJson.ResolveType(kind.Substring(2));
                if (t != null)
                    return token.ToObject(t, serializer);
            }
            return token?.ToObject<object>();
        }
    }

    /// <summary>Result buffers are written as the list of their typed values.</summary>
    internal sealed class ResultBufferConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(ResultBuffer);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, ((ResultBuffer)value).AsArray(), typeof(TypedValue[]));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            var values = serializer.Deserialize<TypedValue[]>(reader);
            return new ResultBuffer(values);
        }
    }
}
