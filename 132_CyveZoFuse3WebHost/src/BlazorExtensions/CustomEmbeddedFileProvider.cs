/*
 * Serves the manifest resources of one assembly as files by turning a URL-style path into a dotted
 * resource name under a base namespace. GetFileInfo decodes and normalizes one path into that name
 * and looks it up. GetDirectoryContents answers only for the root and lists every resource under
 * the namespace as a flat set. Watching never signals a change, and every file reports one
 * timestamp taken from the assembly file when the provider is built.
 */
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.FileProviders.Embedded;
using Microsoft.Extensions.Primitives;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Text;
using System.Web;

namespace CyveZo.Fuse3.WebHost.BlazorExtensions
{
    public class CustomEmbeddedFileProvider : IFileProvider
    {
        /// <summary>
        /// These are the characters invalid in a file name, minus the two separators, so a path is
        /// not rejected just for its slashes.
        /// </summary>
        private static readonly char[] _invalidFileNameChars = Path.GetInvalidFileNameChars()
                                                                    .Where(c => c != '/' && c != '\\')
                                                                    .ToArray();

        private readonly Assembly _assembly;
        private readonly string _baseNamespace;
        /// <summary>
        /// One timestamp shared by every file this provider returns.
        /// </summary>
        private readonly DateTimeOffset _lastModified;

        /// <summary>
        /// Creates a case sensitive <see cref="CustomEmbeddedFileProvider"/> for all embedded resources defined in the
        /// provided assembly.
        /// </summary>
        /// <param name="assembly">The <see cref="Assembly"/> that contains embedded resources.</param>
        public CustomEmbeddedFileProvider(Assembly assembly)
            : this(assembly, assembly?.GetName()?.Name)
        {
        }

        /// <summary>
        /// Creates a case sensitive <see cref="CustomEmbeddedFileProvider"/> for embedded resources in the provided assembly
        /// that are under the given base namespace.
        /// </summary>
        /// <param name="assembly">The <see cref="Assembly"/> that contains embedded resources.</param>
        /// <param name="baseNamespace">The base namespace that contains the embedded resources.</param>
        public CustomEmbeddedFileProvider(Assembly assembly, string baseNamespace)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException(nameof(assembly));
            }

            // A non-empty namespace gets a trailing dot so it can be put directly in front of a
            // dotted path, e.g. "App.wwwroot" becomes "App.wwwroot.".
            _baseNamespace = string.IsNullOrEmpty(baseNamespace)
                ? string.Empty
                : baseNamespace + ".";

            _assembly = assembly;

            // Current UTC time is the fallback when the assembly has no location or its write time
            // can't be read. The two caught exceptions leave this value in place.
            _lastModified = DateTimeOffset.UtcNow;
            if (!string.IsNullOrEmpty(_assembly.Location))
            {
                try
                {
                    _lastModified = System.IO.File.GetLastWriteTimeUtc(_assembly.Location);
                }
                catch (PathTooLongException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        /// <inheritdoc />
        public IFileInfo GetFileInfo(string subpath)
        {
            if (string.IsNullOrEmpty(subpath))
            {
                return new NotFoundFileInfo(subpath);
            }
            // The path arrives URL encoded, e.g. "css/my%20app.css". Decoding it first lets a name
            // with a space match.
            subpath = HttpUtility.UrlDecode(subpath);
            subpath = subpath.TrimStart('/');
            string directoryName = Path.GetDirectoryName(subpath);
            string fileName = Path.GetFileName(subpath);
            // Only the directory part has whitespace and hyphens replaced by underscores, and the
            // file name keeps its characters. For example, "my-dir/sub dir/a-b.js" becomes
            // "my_dir/sub_dir/a-b.js". A path with no directory gives an empty directory part and
            // stays the bare file name.
            subpath = Path.Combine(Regex.Replace(directoryName, @"[\s\-]", "_"), fileName);

            var builder = new StringBuilder(_baseNamespace.Length + subpath.Length);
            builder.Append(_baseNamespace);
            builder.Append(subpath);
            // Both separator kinds become dots. With base "App.wwwroot." and path "css/site.css",
            // the resource name is "App.wwwroot.css.site.css".
            var resourcePath = Regex.Replace(builder.ToString(), @"[/\\]", ".");

            // The check runs after mapping, so any character invalid in a file name gives a
            // not-found result instead of reaching the assembly lookup.
            if (HasInvalidPathChars(resourcePath))
            {
                return new NotFoundFileInfo(resourcePath);
            }

            // The lookup uses the exact resource name. A null result means there is no such
            // resource.
            var info = _assembly.GetManifestResourceInfo(resourcePath);
            if (info == null)
            {
                return new NotFoundFileInfo(fileName);
            }
            
            // The file's Name is the bare file name, while the dotted resource name is used to
            // open its stream.
            return new EmbeddedResourceFileInfo(_assembly, resourcePath, fileName, _lastModified);
        }

        /// <inheritdoc />
        public IDirectoryContents GetDirectoryContents(string subpath)
        {
            if (subpath == null)
            {
                return NotFoundDirectoryContents.Singleton;
            }

            // The base path of an embedded resource is a period, similar to how namespaces are formed
            if (subpath.Length != 0 && !string.Equals(subpath, "/", StringComparison.Ordinal))
            {
                // Any path other than "" or "/" is not found, because resource names have no
                // directory levels to list.
                return NotFoundDirectoryContents.Singleton;
            }

            var entries = new List<IFileInfo>();
            var resourceNames = _assembly.GetManifestResourceNames();
            // Each resource under the base namespace becomes an entry named by its dotted
            // remainder. For example, "App.wwwroot.css.site.css" is listed as "css.site.css".
            foreach (var name in resourceNames)
            {
                if (name.StartsWith(_baseNamespace, StringComparison.Ordinal))
                {
                    var relativePath = name.Substring(_baseNamespace.Length);
                    entries.Add(new EmbeddedResourceFileInfo(_assembly, name, relativePath, _lastModified));
                }
            }

            return new CustomEnumerableDirectoryContents(entries);
        }

        /// <inheritdoc />
        public IChangeToken Watch(string pattern)
        {
            // Callers get a token that never fires, so no change to an embedded file is ever
            // reported.
            return NullChangeToken.Singleton;
        }

        private static bool HasInvalidPathChars(string path)
        {
            return path.IndexOfAny(_invalidFileNameChars) != -1;
        }
    }
}
