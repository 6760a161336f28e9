/*
 * Keeps data that must outlive the app session in the application's isolated storage. Whole
 * objects are stored as JSON text in files, and single values go in the application settings
 * dictionary. GetXbmcConnections reads the connections list through LoadFile and turns a missing
 * file into an empty list. SaveFile writes objects in the same JSON form, so a saved list reads
 * back as the same type. The setting methods add or overwrite a key, and each save persists the
 * whole dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;

using Newtonsoft.Json;
using Microsoft.Phone.Shell;

namespace XBMCRemote7.Utilities
{
    public class PersistentDataStorage
    {
        //Collection constants
        public const string ConnectionsFileName = @"connections.dat";
        
        #region File Operations

        /// <summary>
        /// Only a missing file is caught here. A file whose JSON does not match the list type lets
        /// the serializer's exception reach the caller.
        /// </summary>
        public static List<XbmcConnection> GetXbmcConnections()
        {
            try
            {
                return LoadFile<List<XbmcConnection>>(ConnectionsFileName);
            }
            catch(FileNotFoundException)
            {
                //Return Empty Collection
                return new List<XbmcConnection>();
            }
        }

        public static TFileType LoadFile<TFileType>(string filePath) where TFileType :  class 
        {   
            // The store is disposed however the method leaves, whether by a return or by the throw
            // below.
            using (var isoStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                //Check if file exists at path
                if (isoStore.FileExists(filePath))
                {
                    using (var fileStream = new IsolatedStorageFileStream(filePath, FileMode.Open, isoStore))
                    {
                        var sr = new StreamReader(fileStream);
                        var collectionString = sr.ReadToEnd();
                        sr.Close();

                        var deserializedObjects =
                            JsonConvert.DeserializeObject<TFileType>(collectionString);

                        return deserializedObjects;
                    }
                }
                
                //No valid file at path
                throw new FileNotFoundException(string.Format("Unable to Load File at path: {0}", filePath));
            }
        }

        public static void SaveFile<T>(T file, string destinationPath)
        {
            using (var isoStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // FileMode.Create truncates an existing file, so each save replaces the whole
                // content rather than appending to it.
                using (var fileStream = new IsolatedStorageFileStream(destinationPath, FileMode.Create, isoStore))
                {
                    var serializedCollection = JsonConvert.SerializeObject(file);

                    var sw = new StreamWriter(fileStream);

                    sw.Write(serializedCollection);
                    sw.Flush();
                    sw.Close();
                }
            }
        }

        #endregion
        
        /// <summary>
        /// A missing key yields default(T), such as false for bool, so an unset flag reads as off.
        /// A stored value of another type makes the cast throw.
        /// </summary>
        public static T LoadSetting<T>(string key)
        {
            var settings = IsolatedStorageSettings.ApplicationSettings;

            if (settings.Contains(key))
            {
                return (T)settings[key];
            }

            return default(T);
        }

        public static void SaveSetting<T>(string key, T value)
        {
            var settings = IsolatedStorageSettings.ApplicationSettings;

            if (settings.Contains(key))
            {
                settings[key] = value;
            }
            else
            {
                settings.Add(key, value);
            }

            // Persists the settings dictionary on every call instead of leaving it in memory only.
            settings.Save();
        }
    }
}
