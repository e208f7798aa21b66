// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): reading and writing drawing files in the stand-in's own format.
//
// File format (UTF-8 JSON, written by Newtonsoft.Json):
// { "Format": "Valrolio.Quavirel stand-in drawing", "Version": 1, "NextHandle": n,
//   "Roots": { table and dictionary ids as handles }, "Header": { header values },
//   "Objects": [ { "Handle": h, "Type": "<full class name>, <assembly>", "State": { "<Class>.<field>": value, ... } }, ... ] }
// Object ids are written as handles (0 = null). The state of each object is its fields (see DBObject.cs).
// Erased objects (and what they own) are not written. A file written and read back has the same objects and handles.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Valrolio.Quavirel.Runtime;

namespace Valrolio.Quavirel.DatabaseServices
{
    public sealed partial class Database
    {
        internal const string FileFormatName = "Valrolio.Quavirel stand-in drawing";

        private string _filename = string.Empty;

        /// <summary>Full path of the file the database was read from or last saved to ("" for a new one).</summary>
        public string Filename => _filename;

        public string OriginalFileName => _filename;

        public DwgVersion OriginalFileVersion => Header.LastSavedAsVersion;

        public bool IsPartiallyOpened => false;

        public void ReadDwgFile(string fileName, FileShare fileSharing, bool allowCPConversion, string password)
        {
            Read(fileName);
        }

        public void ReadDwgFile(string fileName, FileShare fileSharing, bool allowCPConversion, string password, bool extra)
        {
            Read(fileName);
        }

        public void ReadDwgFile(string fileName, FileOpenMode mode, bool allowCPConversion, string password)
        {
            Read(fileName);
        }

        /// <summary>The whole file is read at once: nothing is left to read or to release.</summary>
        public void CloseInput(bool closeFile) { }

        public void Save()
        {
            if (string.IsNullOrEmpty(_filename))
                throw new Runtime.Exception(ErrorStatus.FileNotFound, "the database has no file name");
            Write(_filename, DwgVersion.Current);
        }

        public void SaveAs(string fileName, DwgVersion version)
        {
            Write(fileName, version);
        }

        public void SaveAs(string fileName, DwgVersion version, bool saveThumbnail)
        {
            Write(fileName, version);
        }

        public void SaveAs(string fileName, bool bBakAndRename, DwgVersion version, object security)
        {
            if (bBakAndRename && File.Exists(fileName))
                File.Copy(fileName, Path.ChangeExtension(fileName, ".bak"), true);
            Write(fileName, version);
        }

        /// <summary>Path for file access (backslashes as the platform's separator).</summary>
        private static string FullPath(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                throw new Runtime.Exception(ErrorStatus.FileNotFound, "no file name");
            return MatchCase(Path.GetFullPath(fileName.Replace('\\', Path.DirectorySeparatorChar)));
        }

        /// <summary>The path as the host's file system finds it: a name missing in this spelling matches one that differs in case only.</summary>
        private static string MatchCase(string path)
        {
            if (File.Exists(path) || Directory.Exists(path))
                return path;
            string dir = Path.GetDirectoryName(path);
            if (string.IsNullOrEmpty(dir))
                return path;
            dir = MatchCase(dir);
            string name = Path.GetFileName(path);
            if (!Directory.Exists(dir))
                return Path.Combine(dir, name);
            string found = Directory.EnumerateFileSystemEntries(dir).FirstOrDefault(e => string.Equals(Path.GetFileName(e), name, StringComparison.OrdinalIgnoreCase));
            return found ?? Path.Combine(dir, name);
        }

        /// <summary>The name the database keeps: the caller's own spelling when it is a full path.</summary>
        private static string KeptName(string fileName, string fullPath)
        {
            return Path.IsPathRooted(fileName.Replace('\\', Path.DirectorySeparatorChar)) ? fileName : fullPath;
        }

        private void Write(string fileName, DwgVersion version)
        {
            var path = FullPath(fileName);
            BeginSave?.Invoke(this, new DatabaseIOEventArgs(KeptName(fileName, path)));
            if (version != DwgVersion.Current && version != DwgVersion.MC0To0 && version != DwgVersion.Unknown)
                Header.LastSavedAsVersion = version;
            else
                Header.LastSavedAsVersion = DwgVersion.Current;

            var ctx = new IdContext { WriteDatabase = this, ReadDatabase = this };
            var ser = DwgJson.CreateSerializer(ctx);
            var objects = new JArray();
            foreach (var obj in LiveObjects())
            {
                objects.Add(new JObject
                {
                    ["Handle"] = obj._handle,
                    ["Type"] = DwgJson.TypeName(obj.GetType()),
                    ["State"] = DwgJson.SaveState(obj, ser),
                });
            }
            var root = new JObject
            {
                ["Format"] = FileFormatName,
                ["Version"] = 1,
                ["NextHandle"] = _nextHandle,
                ["Roots"] = JObject.FromObject(Roots, ser),
                ["Header"] = JObject.FromObject(Header, ser),
                ["Objects"] = objects,
            };
            var dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            var tmp = path + ".tmp" + Guid.NewGuid().ToString("N");
            File.WriteAllText(tmp, root.ToString(Formatting.Indented), new UTF8Encoding(false));
            if (File.Exists(path))
                File.Delete(path);
            File.Move(tmp, path);
            _filename = KeptName(fileName, path);
            SaveComplete?.Invoke(this, new DatabaseIOEventArgs(_filename));
        }

        private void Read(string fileName)
        {
            var path = FullPath(fileName);
            if (!File.Exists(path))
                throw new Runtime.Exception(ErrorStatus.FileNotFound, path);
            JObject root;
            try
            {
                using (var reader = new JsonTextReader(new StreamReader(path, Encoding.UTF8)))
                {
                    reader.DateParseHandling = DateParseHandling.None;
                    root = JObject.Load(reader);
                }
            }
            catch (JsonException ex)
            {
                throw new Runtime.Exception(ErrorStatus.FilerError, path + ": not a drawing of the stand-in (" + ex.Message + ")");
            }
            if ((string)root["Format"] != FileFormatName)
                throw new Runtime.Exception(ErrorStatus.FilerError, path + ": not a drawing of the stand-in");
            Load(root);
            _filename = KeptName(fileName, path);
        }

        /// <summary>Replaces the contents of the database with those of a file's JSON.</summary>
        internal void Load(JObject root)
        {
            foreach (var obj in _objects.Values)
            {
                obj._database = null;
                obj._createdBy = null;
            }
            _objects.Clear();
            _takenOut.Clear();
            var ctx = new IdContext { ReadDatabase = this };
            var ser = DwgJson.CreateSerializer(ctx);
            Roots = root["Roots"]?.ToObject<DatabaseRoots>(ser) ?? new DatabaseRoots();
            Header = root["Header"]?.ToObject<DatabaseHeader>(ser) ?? new DatabaseHeader();
            var created = new List<KeyValuePair<DBObject, JObject>>();
            foreach (JObject entry in (JArray)root["Objects"] ?? new JArray())
            {
                var typeName = (string)entry["Type"];
                var type = DwgJson.ResolveType(typeName);
                if (type == null || !typeof(DBObject).IsAssignableFrom(type))
                    throw new Runtime.Exception(ErrorStatus.FilerError, "unknown object class " + typeName);
                var obj = DwgJson.NewInstance(type);
                Register(obj, (long)entry["Handle"]);
                created.Add(new KeyValuePair<DBObject, JObject>(obj, (JObject)entry["State"]));
            }
            foreach (var pair in created)
                DwgJson.Populate(pair.Key, pair.Value, ser);
            var next = (long?)root["NextHandle"] ?? 1;
            if (next > _nextHandle)
                _nextHandle = next;
        }
    }
}
