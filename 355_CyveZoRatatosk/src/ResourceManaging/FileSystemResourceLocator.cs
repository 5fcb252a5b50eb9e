/*
 * Searches the file system for a resource by file name. It looks in every registered resource
 * location, then in the current directory, and recurses into all subdirectories. A name with an
 * extension is matched exactly, while a name without one matches any extension, and the
 * prioritized extensions choose among the candidates. If nothing is found, it throws
 * FileNotFoundException listing every directory it searched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CyveZo.Ratatosk.ResourceManaging
{
	internal static class FileSystemResourceLocator
	{
		internal static string ResolvePathName(string path, ICollection<string> prioritizedExtensions)
		{
			// ToList makes a copy, so the search and the error message use a snapshot of the
			// locations.
			var resourceLocations = ResourceManager.ResourceLocations.ToList();
			// A &) Check all resource locations found in resourcemanager: 
			var fullpath = GetPrioritizedFileFromDirectories(path, resourceLocations, prioritizedExtensions);
			if (!string.IsNullOrEmpty(fullpath)) return fullpath;

			// B) Check current directory:
			fullpath = GetPrioritizedFileFromDirectories(path, new[] { Directory.GetCurrentDirectory() }, prioritizedExtensions);
			if (!string.IsNullOrEmpty(fullpath)) return fullpath;
			
            var paths = new[] { Directory.GetCurrentDirectory() }.Concat(resourceLocations);
            throw new FileNotFoundException("Cannot locate resource=" + path + " in directories=" + string.Join(",", paths));
		}

		internal static string ResolvePathName(string path)
		{
			return ResolvePathName(path, Array.Empty<string>());
		}

		private static string GetPrioritizedFileFromDirectories(string name, IEnumerable<string> directories, ICollection<string> prioritizedExtensions)
		{
			var founds = directories.Select(location => FindResource(location, name, prioritizedExtensions)
			).Where(candidate => candidate != null).ToList();

			if (founds.Any())
			{
				// One hit is returned directly. With several hits and no prioritized extensions,
				// the earliest location in list order wins.
				if (founds.Count == 1) return founds.First();
				return GetFirstPrioritizedFile(founds, prioritizedExtensions);
			}
			return null;
		}

		private static string FindResource(string path, string filePath, ICollection<string> prioritizedExtensions)
		{
			string[] found;
			if (Path.HasExtension(filePath))
			{ // Perform exact matching of file name that was desired
				var fileNameOnly = Path.GetFileName(filePath);
				// Only the file name is used and any directory part is dropped. For example,
				// "sub/Foo.xml" matches the first Foo.xml anywhere under the location.
				found = Directory.GetFiles(path, fileNameOnly, SearchOption.AllDirectories);
				if (!found.IsNullOrEmpty()) return found.FirstOrDefault();
				return null;
			}
			// Perform file search based on file name without extension
			found = Directory.GetFiles(path, Path.GetFileNameWithoutExtension(filePath) + ".*", SearchOption.AllDirectories);
			if (!found.IsNullOrEmpty()) return GetFirstPrioritizedFile(found, prioritizedExtensions);
			return null;
		}

		private static string GetFirstPrioritizedFile(IEnumerable<string> files, ICollection<string> prioritizedExtensions)
		{
			if (prioritizedExtensions == null || !prioritizedExtensions.Any()) return files.FirstOrDefault();
			// The order of the extensions decides the result. With extensions {".xml", ".json"}
			// and files Foo.json and Foo.xml, Foo.xml is returned. If no file ends with any listed
			// extension, the result is null even when files were found.
			return prioritizedExtensions.Select(extension => files.FirstOrDefault(x => x.EndsWith(extension)))
				.FirstOrDefault(path => path != null);
		}
	}
}
