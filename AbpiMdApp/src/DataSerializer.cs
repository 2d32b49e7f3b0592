using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AbpiMdApp.GDT;
using ProtoBuf;

namespace AbpiMdApp
{
    /// <summary>
    /// Stores objects with protobuf-net, one file per object, named "Type_id.garridor" ("Type.garridor"
    /// without an id). Measurements are kept in the measurements folder, reports in its "v2 AIO"
    /// subfolder, everything else (settings and state) in the user's application-data folder. A user
    /// name puts the file into that user's subfolder; without one, a file of that name already stored
    /// in any user's subfolder is the one read, written or removed.
    /// </summary>
    public static class DataSerializer
    {
        private static readonly string AppDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GARRIDOR", "AbpiApp");

        public static T LoadFileOrDefault<T>(string name = null, bool silent = false)
        {
            return Load<T>(FindFile<T>(name, null, null), silent);
        }

        /// <summary>
        /// The path is relative to the program's folder.
        /// </summary>
        public static T LoadRelativeFileOrDefault<T>(string relativePath, string userName = null, bool silent = false)
        {
            return Load<T>(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), userName ?? "", relativePath), silent);
        }

        /// <summary>
        /// Loads every stored T of the folder (the type's own folder when null), or only the one named.
        /// Files that cannot be read are left out.
        /// </summary>
        public static IEnumerable<T> LoadFiles<T>(string name, string folder, string userName)
        {
            string path = Path.Combine(folder ?? FolderOf<T>(), userName ?? "");
            if (!Directory.Exists(path))
                return Enumerable.Empty<T>();
            return Directory.GetFiles(path, FileName<T>(name ?? "*")).Select(f => Load<T>(f, false)).Where(o => o != null).ToList();
        }

        public static void SaveObject<T>(T obj, object id = null, string userName = null, string folder = null)
        {
            string path = FindFile<T>(id, userName, folder);
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (FileStream file = File.Create(path))
                {
                    Serializer.Serialize(file, obj);
                }
            }
            catch (Exception ex)
            {
                App.Log.Error("Error saving " + path, ex);
            }
        }

        /// <summary>
        /// obj only names the type.
        /// </summary>
        public static void RemoveObject<T>(T obj, object id, string userName)
        {
            RemoveObject<T>(id?.ToString(), userName);
        }

        public static void RemoveObject<T>(string id, string userName = null)
        {
            string path = FindFile<T>(id, userName, null);
            if (File.Exists(path))
                File.Delete(path);
        }

        public static MainWindow.OnlineSettingsModel ConvertOnlineSettings()
        {
            return ConvertFile<MainWindow.OnlineSettingsModel>();
        }

        public static InstitutionData ConvertInstitution()
        {
            return ConvertFile<InstitutionData>();
        }

        public static GDTSettingsViewModel ConvertGDTSettings()
        {
            return ConvertFile<GDTSettingsViewModel>();
        }

        /// <summary>
        /// Older versions stored a settings object in the application-data folder under its type name
        /// alone. Such a file is read once, saved in the present form and removed.
        /// </summary>
        private static T ConvertFile<T>() where T : class
        {
            string oldPath = Path.Combine(AppDataFolder, typeof(T).Name);
            if (!File.Exists(oldPath))
                return null;
            T obj = Load<T>(oldPath, false);
            if (obj != null)
                SaveObject(obj);
            File.Delete(oldPath);
            return obj;
        }

        private static T Load<T>(string path, bool silent)
        {
            try
            {
                using (FileStream file = File.OpenRead(path))
                {
                    return Serializer.Deserialize<T>(file);
                }
            }
            catch (Exception ex)
            {
                if (!silent)
                    App.Log.Warn("Error loading " + path, ex);
                return default(T);
            }
        }

        private static string FolderOf<T>()
        {
            if (typeof(MeasurementData).IsAssignableFrom(typeof(T)))
                return Settings.GlobalAppSettings.MeasurementsFolderPath;
            if (typeof(T) == typeof(ReportData) || typeof(T) == typeof(Report.Interfaces.ReportMetadataViewModel))
                return Path.Combine(Settings.GlobalAppSettings.MeasurementsFolderPath, "v2 AIO");
            return AppDataFolder;
        }

        private static string FileName<T>(object id)
        {
            return typeof(T).Name + (id == null ? "" : "_" + id) + ".garridor";
        }

        private static string FindFile<T>(object id, string userName, string folder)
        {
            string root = folder ?? FolderOf<T>();
            if (string.IsNullOrEmpty(userName) && Directory.Exists(root))
                return Directory.GetFiles(root, FileName<T>(id), SearchOption.AllDirectories).FirstOrDefault() ?? Path.Combine(root, FileName<T>(id));
            return Path.Combine(root, userName ?? "", FileName<T>(id));
        }
    }
}
