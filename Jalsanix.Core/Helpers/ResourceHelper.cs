/*
 * Locates resources embedded in loaded assemblies, either in an assembly's compiled WPF resource
 * set named after the assembly with a ".g" suffix or among its plain manifest resources.
 * GetResourcePaths lists the resource-set keys and underlies the existence check and both name
 * searches. The searches walk every assembly in the current AppDomain, keep only those whose file
 * version info reports one fixed company name, and take the first path ending with the lower-cased
 * search string. UriForResourceNamed turns that hit into a pack URI, while StreamForResourceNamed
 * opens it directly and falls back to manifest resources.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Jalsanix.Core.Helpers
{
    public static class ResourceHelper
    {
        /// <summary>
        /// Checks to see if the supplied resource exists in the executing assembly.
        /// </summary>
        /// <param name="resourcePath">The Resource path.</param>
        public static bool ResourceExists(string resourcePath)
        {
            // Uses the assembly that contains ResourceHelper itself, not the caller's assembly.
            return ResourceExists(Assembly.GetExecutingAssembly(), resourcePath);
        }

        /// <summary>
        /// Checks to see if the supplied resource exists in the supplied assembly.
        /// </summary>
        /// <param name="assembly">Assembly to search</param>
        /// <param name="resourcePath">The resource path.</param>
        public static bool ResourceExists(Assembly assembly, string resourcePath)
        {
            var resourcePaths = GetResourcePaths(assembly);

            // A null path list yields false. Only the search string is lower-cased, so a key
            // stored with upper-case letters never matches, and a null resourcePath throws.
            return resourcePaths != null && resourcePaths.Contains(resourcePath.ToLowerInvariant());
        }

        /// <summary>
        /// Returns a list of all the resource paths in the supplied assembly. Non-breaking spaces replaced with empty spaces.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        public static IEnumerable<object> GetResourcePaths(Assembly assembly)
        {
            System.Globalization.CultureInfo currentCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Resources.ResourceManager manager = new System.Resources.ResourceManager(assembly.GetName().Name + ".g", assembly);
            var resourcePaths = new List<object>();

            // Any failure, such as an assembly with no ".g" resource set, makes the method return
            // null rather than an empty sequence, so every caller must null-check.
            try
            {
                // With tryParents true the lookup falls back from the current thread culture
                // through its parent cultures to the neutral set.
                foreach (System.Collections.DictionaryEntry entry in manager.GetResourceSet(currentCulture, true, true))
                {
                    resourcePaths.Add(entry.Key);
                }
            }
            catch (Exception) { return null; }
            finally
            {
                // Runs on both the success and the exception path, freeing the sets the manager
                // loaded.
                manager.ReleaseAllResources();
            }

            // Keys come from DictionaryEntry typed as object, which is why the sequence is of
            // object rather than string.
            return resourcePaths.Distinct();
        }

        private static IEnumerable<string> GetManifestResourcePaths(Assembly assembly)
        {
            var resourcePaths = new List<string>();

            try
            {
                // Names ending in ".resources" are compiled resource sets such as the ".g" one, so
                // only loose embedded files remain.
                var resourceNames = assembly.GetManifestResourceNames().Where(r => !r.EndsWith(".resources"));
                // No match leaves the list empty; null is returned only when an exception occurs.
                if (resourceNames.Count() > 0)
                {
                    resourcePaths.AddRange(resourceNames);
                }
            }
            catch (Exception) { return null; }

            return resourcePaths;
        }

        /// <summary>
        /// Iterates through all the assemblies in the current application domain and returns the resource path of an embedded resource
        /// that ends in the supplied string. The AssemblyName is returned as an out parameter.
        /// 
        /// *This does not encode non-breaking spaces as empty spaces*
        /// </summary>
        /// <param name="resourceName">Resource to look for</param>
        /// <param name="assemblyName">Assembly Name in which it was found</param>
        public static string FindResourceNamed(string resourceName, out string assemblyName)
        {
            // Set before the loop so the out value is empty when nothing is found.
            assemblyName = string.Empty;

            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    // The empty branch lets matching assemblies through; any other company name,
                    // or an assembly whose location or version info cannot be read, is skipped.
                    if ((FileVersionInfo.GetVersionInfo(assembly.Location).CompanyName ?? string.Empty).Equals("Jalsanix Development, Inc"))
                    {
                    }
                    else
                    {
                        continue;
                    }
                }
                catch (Exception) { continue; }

                // Suffix match: searching "logo.png" hits "images/logo.png" but also
                // "images/biglogo.png"; the first hit in assembly order wins, and a null path list
                // skips the assembly.
                var resourcePath = GetResourcePaths(assembly)?.Where(path => path.ToString().EndsWith(resourceName.ToLower())).FirstOrDefault();

                if (resourcePath != null)
                {
                    assemblyName = assembly.GetName().Name;
                    return resourcePath.ToString();
                }
            }

            return null;
        }

        /// <summary>
        /// Iterates through all the assemblies in the current application domain and attempts to find a resource that ends in the supplied
        /// string.  If found, a pack URI will be returned containing the assembly name, version, public key token and resource path. If not
        /// a null object will be returned.
        /// 
        /// *This does encode non-breaking spaces as empty spaces*
        /// </summary>
        /// <param name="resourceName">The resource to search for</param>
        public static Uri UriForResourceNamed(string resourceName)
        {
            string assemblyName = string.Empty;
            string resource = FindResourceNamed(resourceName, out assemblyName);

            if (string.IsNullOrEmpty(resource))
                return null;

            return new Uri($"pack://application:,,,/{assemblyName};component/{resource}", UriKind.Absolute);
        }

        /// <summary>
        /// Iterates through all the assemblies in the current application domain and attempts to find a resource that ends in the supplied
        /// string. If found a Stream is returned. If not a null object will be returned.
        /// 
        /// *This does encode non-breaking spaces as empty spaces*
        /// </summary>
        /// <param name="resourceName">The resource to search for</param>
        public static Stream StreamForResourceNamed(string resourceName)
        {
            // Same company filter as FindResourceNamed; each accepted assembly is tried for a
            // resource-set entry, then for a manifest resource, and the first stream found ends
            // the search.
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    if ((FileVersionInfo.GetVersionInfo(assembly.Location).CompanyName ?? string.Empty).Equals("Jalsanix Development, Inc"))
                    {
                    }
                    else
                    {
                        continue;
                    }
                }
                catch (Exception) { continue; }

                // First try to find it in the WPF resources.

                string resourcePath = string.Empty;
                // The variable first holds the matched resource path, then the pack URI built from
                // it, and later a manifest resource name.
                resourcePath = (GetResourcePaths(assembly)?.Where(path => path.ToString().EndsWith(resourceName.ToLower())).FirstOrDefault() ?? string.Empty).ToString();

                // Project resource?
                if (!string.IsNullOrEmpty(resourcePath))
                {
                    resourcePath = $"pack://application:,,,/{assembly.GetName().Name};component/{resourcePath}";

                    // A null result falls through to the manifest search in the same assembly.
                    var stream = Application.GetResourceStream(new Uri(resourcePath));

                    if (null != stream)
                        return stream.Stream;
                }

                // Then try the manifest resources.
                resourcePath = GetManifestResourcePaths(assembly)?.Where(path => path.ToLower().EndsWith(resourceName.ToLower())).FirstOrDefault();

                // The manifest search lower-cases both sides, so names match case-insensitively,
                // unlike the resource-set search above.
                if (!string.IsNullOrEmpty(resourcePath))
                {
                    return assembly.GetManifestResourceStream(resourcePath);
                }

            }

            return null;
        }
    }
}
