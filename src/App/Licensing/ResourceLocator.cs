/*
 * Describes a resource by path, name, base path and alias, and tests whether a string refers to it
 * by alias, path or base-joined full path.
 */
using System;

namespace App.Licensing
{
    internal sealed class ResourceLocator
    {
        public string Path;
        public string Name;
        public string BasePath;
        public string Alias;

        public ResourceLocator()
        {
            Path = "";
            Name = "";
            BasePath = "";
            Alias = "";
        }

        /// <summary>
        /// Alias defaults to the path itself.
        /// </summary>
        public ResourceLocator(string path)
        {
            Path = path;
            Name = "";
            BasePath = "";
            Alias = path;
        }

        public ResourceLocator(string name, string path, string basePath, string alias)
        {
            Path = path;
            Name = name;
            BasePath = basePath;
            Alias = alias;
        }

        public string GetFullPath()
        {
            string fullPath = Path;

            // A slash is added only between a non-empty base lacking one and the path: "lib" with
            // "a.dll" gives "lib/a.dll"; an empty base leaves the path as is.
            if (BasePath.Length > 0 && !BasePath.EndsWith("/"))
            {
                fullPath = '/' + fullPath;
            }

            fullPath = BasePath + fullPath;

            return (fullPath);
        }

        public bool Matches(string value)
        {
            return PathHelper.IsSamePath(this.Alias, value) || PathHelper.IsSamePath(Path, value) || PathHelper.IsSamePath(value, GetFullPath());
        }
    }
}
