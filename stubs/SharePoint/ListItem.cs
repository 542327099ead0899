// Stand-in for the SharePoint client library (Microsoft.SharePoint.Client.ListItem): the fields kept
// beside a file in the farm folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using SharePointStandIn;

namespace Microsoft.SharePoint.Client
{
    /// <summary>The fields of a file: the built-in ones and the columns of its library.</summary>
    public sealed class ListItem
    {
        private static readonly string[] BuiltIn = { "Title", "FileLeafRef", "ContentTypeId", "Author", "Editor", Farm.DocIdField };
        private readonly File file;

        internal ListItem(File file)
        {
            string path = Farm.PathOf(file.ServerRelativeUrl);
            if (!System.IO.File.Exists(path))
            {
                throw new FileNotFoundException("File Not Found.", file.ServerRelativeUrl);
            }

            var stored = Farm.ReadFields(path);
            FieldValues = BuiltIn.Concat(Farm.Values(Farm.ListOf(path), "column"))
                .ToDictionary(n => n, n => (object)stored.GetValueOrDefault(n));
            FieldValues["FileLeafRef"] = file.Name;
            this.file = file;
        }

        /// <summary>Gets the values by field name (null when empty).</summary>
        public Dictionary<string, object> FieldValues { get; }

        /// <summary>Gets or sets a field's value; setting a field the item lacks fails.</summary>
        public object this[string fieldName]
        {
            get => FieldValues[fieldName];
            set => FieldValues[fieldName] = FieldValues.ContainsKey(fieldName) ? value : throw new ArgumentException("Column '" + fieldName + "' does not exist.");
        }

        /// <summary>Stores the fields as text; a changed FileLeafRef renames the file.</summary>
        public void Update()
        {
            string name = (string)FieldValues["FileLeafRef"];
            if (name != file.Name)
            {
                file.MoveTo(file.ServerRelativeUrl.Substring(0, file.ServerRelativeUrl.Length - file.Name.Length) + name, 0);
            }

            Farm.WriteFields(Farm.PathOf(file.ServerRelativeUrl), FieldValues.Where(f => f.Key != "FileLeafRef").ToDictionary(
                f => f.Key,
                f => f.Value is User u ? u.LoginName : f.Value is IFormattable v ? v.ToString(null, CultureInfo.InvariantCulture) : f.Value?.ToString()));
        }
    }
}
