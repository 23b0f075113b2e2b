/*
 * Reads and rewrites one section of a JSON settings file as an object of type T, finding the
 * section by a path of property names. Text is parsed into a JsonNode tree with lenient document
 * options. FindOrAdd walks that tree to the section, inserting empty objects for missing steps,
 * and all serialization uses one shared set of serializer options.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace HybridStore.API.Settings
{
    public class SettingsLoader<T> where T : class, new()
    {
        public static JsonSerializerOptions CreateSerializerOptions()
        {
            // Fields are serialized as well as properties, enums are written as names, and null
            // members are left out when writing.
            return new JsonSerializerOptions
            {
                WriteIndented = true,
                IncludeFields = true,
                ReadCommentHandling = JsonCommentHandling.Skip,
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
                Converters =
                {
                    new JsonStringEnumConverter()
                }
            };
        }
        private static readonly JsonSerializerOptions options = CreateSerializerOptions();


        public static JsonDocumentOptions CreateDocumentOptions()
        {
            // Accepts comments and trailing commas on read. The serializer options alone would
            // reject trailing commas, but parsing to a node first applies these options.
            return new JsonDocumentOptions
            {
                CommentHandling = JsonCommentHandling.Skip,
                AllowTrailingCommas = true,
                MaxDepth = 50
            };
        }

        private static readonly JsonDocumentOptions docOptions = CreateDocumentOptions();

        public T? LoadSettings(string fullPath, string[] jsonPath)
        {
            var info = new FileInfo(fullPath);
            if (!info.Exists) return null;
            var text = File.ReadAllText(fullPath);

            var document = JsonNode.Parse(text, null, docOptions);
            if (document == null) return null;

            // A missing section is added only to the in-memory tree, so T comes back with its
            // defaults and the file is left untouched.
            var items = FindOrAdd(jsonPath, document);

            return JsonSerializer.Deserialize<T>(items, options);
        }
        private static JsonNode FindOrAdd(string[] jsonPath, JsonNode document)
        {
            JsonNode root = document;
            foreach (var path in jsonPath)
            {
                // Each step indexes the current node as an object: with path ["A","B"] and file
                // {}, this builds {"A":{"B":{}}} and returns the inner object.
                var items = root[path];
                if (items == null)
                {
                    items = new JsonObject();
                    root[path] = items;
                }
                root = items;
            }
            return root;
        }

        public bool ModifySettings(string fullPath, string[] jsonPath, Func<T, bool> change)
        {
            FileInfo info = new FileInfo(fullPath);
            JsonNode document;
            if (!info.Exists)
            {
                document = new JsonObject();
            }
            else
            {
                var text = File.ReadAllText(fullPath);
                document = JsonNode.Parse(text, null, docOptions) ?? new JsonObject();
            }

            var items = FindOrAdd(jsonPath, document);

            var setValue = JsonSerializer.Deserialize<T>(items, options) ?? new T();
            // When change returns false, nothing is written and any existing file stays as it was.
            if (!change(setValue))
                return false;

            var valueNode = JsonSerializer.SerializeToNode(setValue, options);
            // Only an empty jsonPath reaches this throw, because FindOrAdd then returns the
            // document root, which has no parent.
            if (items.Parent == null)
                throw new ArgumentException($"Unable to modify the element, because it has no parent (Path: {fullPath}");

            items.Parent[items.GetPropertyName()] = valueNode;

            // The whole document is written back indented; comments were skipped during parsing,
            // so any comments in the file are lost.
            var outText = document.ToJsonString(options);
            // A read-only file has the flag cleared so that WriteAllText can replace it.
            if (info.Exists && info.IsReadOnly) 
                info.IsReadOnly = false;
            File.WriteAllText(fullPath, outText);

            return true;
        }

    }
}
