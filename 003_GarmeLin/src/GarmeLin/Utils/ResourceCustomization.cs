/*
 * Finds XAML resource files named "<prefix>_<key>.xaml" in a folder, indexes them by key, and
 * keeps at most one of them merged into a target ResourceDictionary, swapping it when another key
 * is selected. The folder is scanned once, in the constructor, so files added later are not seen.
 * The other members read a key's file into a separate dictionary without merging it, to get its
 * culture or all its texts, or return the newest write time of the indexed files. The static
 * helper merges a single named file that is not tracked by key.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Markup;

namespace GarmeLin.Utils
{
    public class ResourceCustomization
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private ResourceDictionary _resourceToCustomize;
        private string _custFolder;
        private string _custPrefix;
        public string CurrentKey { get; private set; }

        /// <summary>
        /// Maps each key (the file name after its last underscore) to the file's full path; lookups
        /// use the default case-sensitive comparer.
        /// </summary>
        private Dictionary<string, string> _customizationFiles = new Dictionary<string, string>();

        public ResourceCustomization(ResourceDictionary resourceToCustomize, string custFolder, string custPrefix)
        {
            _resourceToCustomize = resourceToCustomize;
            _custFolder = custFolder;
            _custPrefix = custPrefix;
            SearchResourceFiles();
        }

        public IList<string> GetKeys()
        {
            return _customizationFiles.Keys.ToList();
        }

        /// <summary>
        /// Re-selecting the current key returns early without reloading. An unknown key or a
        /// missing file changes nothing.
        /// </summary>
        public void SelectKey(string key)
        {
            if (key == null || String.Equals(key, CurrentKey))
            {
                return;
            }
            string filename;
            if (_customizationFiles.TryGetValue(key, out filename))
            {
                if (File.Exists(filename))
                {
                    try
                    {
                        var resourceDict = new ResourceDictionary
                        {
                            Source = new Uri(filename, UriKind.Absolute)
                        };
                        // The new dictionary is built before the old one is removed, so if loading
                        // throws, the current customization stays merged and CurrentKey is
                        // unchanged.
                        RemoveCustomizationKey(CurrentKey);
                        _resourceToCustomize.MergedDictionaries.Add(resourceDict);
                        CurrentKey = key;
                    }
                    catch (Exception ex)
                    {
                        Log.Warn("Cannot load customization file: " + filename);
                        Log.Warn("EXCEPTION: " + ex.GetType().Name + ": " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the merged dictionary whose Source matches this key's file path. CurrentKey is
        /// left as it is.
        /// </summary>
        public void RemoveCustomizationKey(string key)
        {
            if (String.IsNullOrEmpty(key))
            {
                return;
            }
            string filename;
            if (_customizationFiles.TryGetValue(key, out filename))
            {
                ResourceDictionary resourceDict = _resourceToCustomize.MergedDictionaries.FirstOrDefault(d => Equals(d.Source, filename));
                if (resourceDict != null)
                {
                    _resourceToCustomize.MergedDictionaries.Remove(resourceDict);
                }
            }
        }

        private void SearchResourceFiles()
        {
            // A missing folder makes Directory.EnumerateFiles throw, and the exception escapes the
            // constructor.
            IEnumerable<string> files = Directory.EnumerateFiles(_custFolder, "*.xaml");

            if (files != null)
            {
                foreach (string s in files)
                {
                    string filename = Path.GetFileNameWithoutExtension(s);

                    // The last underscore splits the name: "My_App_de.xaml" gives prefix "My_App"
                    // and key "de". Names without an underscore are skipped.
                    int index = filename.LastIndexOf(StringUtil.CH_UNDERLINE);
                    if (index >= 0)
                    {
                        string prefix = filename.Substring(0, index);
                        if (StringUtil.EqualsWithIgnoreCase(_custPrefix, prefix))
                        {
                            string suffix = filename.Substring(index + 1);
                            // Dictionary.Add throws on a repeated key, so two matching files with
                            // the same suffix make construction fail.
                            _customizationFiles.Add(suffix, s);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A file merged here is not indexed by key, so RemoveCustomizationKey and SelectKey never
        /// remove it. A missing file is skipped silently.
        /// </summary>
        public static void AddCommonResource(ResourceDictionary resourceToCustomize, string custFolder, string custFileName)
        {
            string filename = Path.Combine(custFolder, custFileName);
            if (File.Exists(filename))
            {
                try
                {
                    var resourceDict = new ResourceDictionary
                    {
                        Source = new Uri(filename, UriKind.Absolute)
                    };
                    resourceToCustomize.MergedDictionaries.Add(resourceDict);
                }
                catch (Exception ex)
                {
                    Log.Warn("Cannot load customization file: " + filename);
                    Log.Warn("EXCEPTION: " + ex.GetType().Name + ": " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Falls back to InvariantCulture when the key is null or unknown, the file is missing, the
        /// "CultureInfo" entry is absent, empty or not a string, or loading fails.
        /// </summary>
        public CultureInfo GetCulture(string key)
        {
            CultureInfo currentCulture = CultureInfo.InvariantCulture;
            if (key == null)
            {
                return currentCulture;
            }
            string filename;
            if (_customizationFiles.TryGetValue(key, out filename) && File.Exists(filename))
            {
                try
                {
                    var optionDir = new ResourceDictionary() { Source = new Uri(filename, UriKind.Absolute) };
                    string cultureString = optionDir["CultureInfo"] as string;
                    if (!String.IsNullOrEmpty(cultureString))
                    {
                        // An unknown culture name throws CultureNotFoundException here, which the
                        // catch below turns into the invariant fallback.
                        currentCulture = CultureInfo.GetCultureInfo(cultureString);
                    }
                }
                catch (Exception)
                {
                    Log.Warn("Cannot get CultureInfo from: " + filename);
                }
            }
            return currentCulture;
        }

        /// <summary>
        /// Returns the newest LastWriteTimeUtc among indexed files that still exist, or
        /// DateTime.MinValue if none exist.
        /// </summary>
        public DateTime GetCustomizationVersion()
        {
            DateTime lastUpdated = DateTime.MinValue;
            foreach (string filename in _customizationFiles.Values)
            {
                if (File.Exists(filename))
                {
                    var fileInfo = new FileInfo(filename);
                    if (lastUpdated.CompareTo(fileInfo.LastWriteTimeUtc) < 0)
                    {
                        lastUpdated = fileInfo.LastWriteTimeUtc;
                    }
                }
            }
            return lastUpdated;
        }

        public Dictionary<string, string> GetAllTexts(string key)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            if (key == null)
            {
                return result;
            }
            string filename;
            if (_customizationFiles.TryGetValue(key, out filename) && File.Exists(filename))
            {
                try
                {
                    var optionDir = new ResourceDictionary { Source = new Uri(filename, UriKind.Absolute) };
                    // Every key and value is cast to string. One non-string entry throws before
                    // result is assigned, so the catch leaves result as the empty dictionary.
                    result = optionDir.Keys.Cast<string>().ToDictionary(x => x, x => (string)optionDir[x]);
                }
                catch (Exception)
                {
                    Log.Warn("Cannot get texts from: " + filename);
                }
            }
            return result;
        }
    }
}
