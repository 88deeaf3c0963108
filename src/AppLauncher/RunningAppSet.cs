/*
 * Stores named sets of apps in the current user's registry as XML strings, one string value per
 * set under an AppLauncher\AppSets subkey. Saving, lookup, renaming and removal reopen that subkey
 * through AppSetsRegKey, and name matching trims and lower-cases both sides. The colour and icon
 * are mirrored into a text property and PNG bytes so the XmlSerializer can round-trip them. Sets
 * read back have their apps' status refreshed through RunningApp.RefreshAppsStatus before they are
 * returned. A comparer and extension methods treat apps with the same path and documents as
 * duplicates, and flatten sets for refreshing.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace AppLauncher
{
    [Serializable]
    public class RunningAppSet
    {
        #region constant
        private const string AppLauncher = "AppLauncher";
        private const string AppSets = "AppSets";
        #endregion

        #region property
        public string Name { get; set; }
        public DateTime CreatedDate { get; set; }
        public string Description { get; set; }
        public List<RunningApp> AppsSet { get; set; }
        /// <summary>
        /// The colour itself is not serialized. FontColorData carries it as text and rebuilds it on
        /// load.
        /// </summary>
        [XmlIgnore]
        public Color FontColor { get; set; }
        public string FontColorData
        {
            // A known colour such as Color.Red becomes its name, and the setter parses that text
            // back into FontColor.
            get { return new ColorConverter().ConvertToInvariantString(FontColor); }
            set { FontColor = (Color)new ColorConverter().ConvertFromInvariantString(value); }
        }

        private Image _IconofSet;
        [XmlIgnore]
        public Image IconofSet
        {
            get { return _IconofSet; }
            // Encoding to PNG here keeps IconofSetData in step, so the serializer writes the
            // bytes; null clears both fields.
            set
            {
                _IconofSet = value;
                if (value == null)
                    _IconofSetData = null;
                else
                {
                    var stream = new MemoryStream();
                    value.Save(stream, ImageFormat.Png);
                    _IconofSetData = stream.ToArray();
                }

            }
        }

        private byte[] _IconofSetData;
        public byte[] IconofSetData
        {
            get { return _IconofSetData; }
            set
            {
                _IconofSetData = value;
                // The MemoryStream is left open because GDI+ needs the source stream for as long
                // as the Image lives.
                _IconofSet = value == null ? null : Image.FromStream(new MemoryStream(value));
            }
        }
        #endregion

        #region statics
        public static RegistryKey AppRegKey
        {
            // CreateSubKey opens the key or creates it if absent, so the first read of this
            // property creates it; every read returns a new handle.
            get { return Registry.CurrentUser.CreateSubKey(AppLauncher); }
        }
        public static RegistryKey AppSetsRegKey
        {
            // The parent key is opened once and closed here; the caller owns the returned key.
            get { using (var appRegKey = AppRegKey) return appRegKey == null ? null : appRegKey.CreateSubKey(AppSets); }
        }
        #endregion

        public RunningAppSet()
        {
        }

        /// <summary>
        /// Registry text is parsed with DTDs prohibited and no resolver, so a value carrying a DTD
        /// throws instead of being expanded.
        /// </summary>
        private static XmlReader CreateSafeReader(string xml)
        {
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            return XmlReader.Create(new StringReader(xml), settings);
        }

        /// <summary>
        /// Passing false skips the duplicate-name check, which lets an existing set be overwritten
        /// under its own name.
        /// </summary>
        public void SaveToReg(bool NewOne = true)
        {
            if (NewOne && Exist(Name))
            {
                throw new Exception("The name you trying to use is already exist");
            }

            using (var sww = new StringWriter())
            {
                // Each mention of AppSetsRegKey opens a separate handle, so the null check and the
                // SetValue below use different handles.
                if (AppSetsRegKey == null) return;
                XmlSerializer serializer = new XmlSerializer(typeof(RunningAppSet));
                serializer.Serialize(sww, this);
                var str = sww.ToString();

                AppSetsRegKey.SetValue(Name, str, RegistryValueKind.String);
            }
        }

        /// <summary>
        /// Returns null only when the subkey cannot be opened, and an empty list when it has no
        /// values; empty or non-string values are skipped, and a deserialization error propagates.
        /// </summary>
        public static List<RunningAppSet> GetSavedApps()
        {
            List<RunningAppSet> resutl = new List<RunningAppSet>();
            var regKey = AppSetsRegKey;
            if (regKey == null) return null;
            foreach (var Key in regKey.GetValueNames())
            {
                var xml = regKey.GetValue(Key, null) as string;
                if (xml != null && xml.Length > 0)
                {
                    XmlSerializer deserializer = new XmlSerializer(typeof(RunningAppSet));
                    var app = (RunningAppSet)deserializer.Deserialize(CreateSafeReader(xml));
                    resutl.Add(app);
                }

            }
            // The apps of every loaded set are refreshed together in one call.
            resutl.RefreshAppsStatus();
            return resutl;
        }

        public static void RemoveAppSet(RunningAppSet app)
        {
            var regKey = AppSetsRegKey;
            if (regKey == null) return;
            foreach (var Key in regKey.GetValueNames())
            {
                // " Work " and "work" both match here, and every matching value is deleted.
                if (Key.Trim().ToLower() == app.Name.Trim().ToLower())
                {
                    regKey.DeleteValue(Key);
                }
            }
        }

        public static bool Exist(string AppSetName)
        {
            var regKey = AppSetsRegKey;
            if (regKey == null) return false;
            foreach (var Key in regKey.GetValueNames())
            {
                if (Key.Trim().ToLower() == AppSetName.Trim().ToLower())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The first match with a non-empty value wins; a match holding an empty value is passed
        /// over and the search goes on.
        /// </summary>
        public static RunningAppSet GetAppSetByName(string AppSetName)
        {
            var regKey = AppSetsRegKey;
            if (regKey == null) return null;
            foreach (var Key in regKey.GetValueNames())
            {
                if (Key.Trim().ToLower() == AppSetName.Trim().ToLower())
                {
                    var xml = regKey.GetValue(Key, null);
                    if (xml != null && xml.ToString().Length > 0)
                    {
                        XmlSerializer deserializer = new XmlSerializer(typeof(RunningAppSet));
                        var item = (RunningAppSet)deserializer.Deserialize(CreateSafeReader((string)xml));
                        item.RefreshAppsStatus();
                        return item;
                    }
                }
            }
            return null;
        }

        public static void RenameAppSet(RunningAppSet app, string NewName)
        {
            // Renaming "Work" to "work" throws, because Exist finds the set's own current name
            // under the trimmed, lower-cased comparison.
            if (Exist(NewName))
            {
                throw new Exception("The name you trying to use is already exist");
            }
            var regKey = AppSetsRegKey;
            if (regKey == null) return;
            foreach (var Key in regKey.GetValueNames())
            {
                if (Key.Trim().ToLower() == app.Name.Trim().ToLower())
                {
                    // The old value is deleted before the new one is written, and app.Name is
                    // changed on the caller's object.
                    regKey.DeleteValue(Key);
                    app.Name = NewName;
                    using (var sww = new StringWriter())
                    {
                        if (AppSetsRegKey == null) break;
                        XmlSerializer serializer = new XmlSerializer(typeof(RunningAppSet));
                        serializer.Serialize(sww, app);
                        var str = sww.ToString();

                        AppSetsRegKey.SetValue(NewName, str, RegistryValueKind.String);
                    }


                }
            }
        }
    }

    /// <summary>
    /// Two apps are equal when their paths match ignoring case and surrounding whitespace, and
    /// every document path of x is also present in y; y may hold extra documents.
    /// </summary>
    public class AppEqualityComparer : IEqualityComparer<RunningApp>
    {
        public bool Equals(RunningApp x, RunningApp y)
        {
            if ((x.FullPath ?? "").ToLower().Trim() != (y.FullPath ?? "").ToLower().Trim())
            {
                return false;
            }

            return x.DocumentPaths.TrueForAll(dx => y.DocumentPaths.Exists(dy => dx.Path == dy.Path));
        }

        public int GetHashCode(RunningApp obj)
        {
            // A constant hash puts every app in one bucket, so Distinct decides duplicates by
            // calling Equals alone.
            return 0;
        }
    }

    public static class ExtentionsMethods
    {
        public static IEnumerable<RunningApp> DistinctApps(this List<RunningApp> Apps)
        {
            // A null or empty list is returned unchanged rather than wrapped.
            if (Apps == null || Apps.Count < 1) return Apps;
            return Apps.Distinct(new AppEqualityComparer());
        }

        public static void RefreshAppsStatus(this List<RunningAppSet> Apps)
        {
            if (Apps == null || Apps.Count < 1) return;
            List<RunningApp> apps = new List<RunningApp>();
            // The apps of all sets are gathered into one list so the status refresh runs once.
            Apps.ForEach(r => apps.AddRange(r.AppsSet));
            RunningApp.RefreshAppsStatus(apps);
        }

        public static void RefreshAppsStatus(this RunningAppSet Apps)
        {
            RunningApp.RefreshAppsStatus(Apps.AppsSet);
        }
    }
}
