// Stands in for Microsoft SQL Server: the server's databases are the SQLite files of one folder,
// each named after its database (<name>.db, .sqlite or .sqlite3).
using System;
using System.Collections.Generic;
using System.IO;

namespace SqlServerStandIn
{
  internal sealed class Catalog
  {
    private static readonly string[] Extensions = { ".db", ".sqlite", ".sqlite3" };

    public Catalog(string folder)
    {
      Folder = folder;
    }

    public string Folder { get; private set; }

    /// <summary>Database names, master first (it always exists), then the files by name.</summary>
    public List<string> DatabaseNames()
    {
      var names = new List<string> { "master" };
      var files = new List<string>();
      if (Directory.Exists(Folder))
        foreach (string file in Directory.GetFiles(Folder))
          if (Array.IndexOf(Extensions, Path.GetExtension(file).ToLowerInvariant()) >= 0)
            files.Add(Path.GetFileNameWithoutExtension(file));
      files.Sort(StringComparer.OrdinalIgnoreCase);
      foreach (string name in files)
        if (!names.Exists(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)))
          names.Add(name);
      return names;
    }

    /// <summary>The file of a database (names compare without case, as SQL Server's do), or
    /// null when there is none; master without a file is an empty database.</summary>
    public string FileOf(string database)
    {
      if (!Directory.Exists(Folder) || string.IsNullOrEmpty(database))
        return null;
      foreach (string file in Directory.GetFiles(Folder))
        if (Array.IndexOf(Extensions, Path.GetExtension(file).ToLowerInvariant()) >= 0 &&
            string.Equals(Path.GetFileNameWithoutExtension(file), database, StringComparison.OrdinalIgnoreCase))
          return file;
      return null;
    }

    public bool Exists(string database)
    {
      return string.Equals(database, "master", StringComparison.OrdinalIgnoreCase) || FileOf(database) != null;
    }

    /// <summary>The name as the catalog spells it.</summary>
    public string Canonical(string database)
    {
      foreach (string name in DatabaseNames())
        if (string.Equals(name, database, StringComparison.OrdinalIgnoreCase))
          return name;
      return database;
    }
  }
}
