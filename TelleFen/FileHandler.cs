/*
 * Persists named collections of StoreableObject instances to the application's isolated storage
 * and restores them, and also reads and writes plain pipe-delimited string files and reads text
 * files through TitleContainer. Objects are registered under a collection name with
 * AddObjectToCollection, and StoreCollectionAsFile asks each one to PrepareForStorage before
 * joining their StorageString values with '|'. RestoreCollectionFromFile first runs
 * LoadCollectionSettings, which parses the file into a name-to-settings map kept in
 * _LastLoadedSettings. RestoreCollectionSettings then hands each object whose name is in that map
 * its settings. The registry and the loaded map are shared static state, so a collection must be
 * registered before it is restored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.IsolatedStorage;
using Microsoft.Xna;
using Microsoft.Xna.Framework;

namespace TelleFen
{
    public static class FileHandler
    {
        public enum FileOpenResult
        {
            /// <summary>
            ///  this is used to initialise the result value and will
            ///  cause problems if returned
            /// </summary>
            None = 0,
            /// <summary>
            ///  everything is ok, data has been loaded correctly
            /// </summary>
            DataLoaded = 1,
            /// <summary>
            ///  unable to find a file to load
            /// </summary>
            FileNotFound = 2,
            /// <summary>
            ///  file could not be read
            /// </summary>
            UnableToOpen = 3,
            /// <summary>
            ///  there's crud in the file that would break the line splitting
            /// </summary>
            DataCorrupted = 4,
            /// <summary>
            ///  some of the settings failed data check
            /// </summary>
            DataDamaged = 5,
            /// <summary>
            ///  the file exists but is empty
            /// </summary>
            NoData = 6,
            /// <summary>
            ///  the storeable objects for the specified collection do not exist
            /// </summary>
            InvalidCollection = 7,
            /// <summary>
            ///  the collection has no objects
            /// </summary>
            EmptyCollection = 8
        }

        /// <summary>
        ///  this is used to ensure that reads and writes to the
        ///  storage device are not done all at the same time
        /// </summary>
        public static object _LockController = new object();

        /// <summary>
        /// Files are read in chunks of this many bytes, and the read loop ends as soon as a read
        /// returns fewer bytes than this.
        /// </summary>
        private const int BufferSize = 256;
        /// <summary>
        /// Separates one object's stored string from the next, so a StorageString that itself
        /// contains '|' will be split into extra entries on load.
        /// </summary>
        private const char ObjectSeparator = '|';

        /// <summary>
        /// Builds a new list on every call from the keys of the most recent load, so changing it
        /// does not affect the stored map; it is empty if nothing has been loaded yet.
        /// </summary>
        public static List<string> LastLoadedObjectNames
        {
            get
            {
                List<string> Names = new List<string>();

                if (_LastLoadedSettings.IsNotNull())
                {
                    foreach (KeyValuePair<string, string> Entry in _LastLoadedSettings)
                    {
                        Names.Add(Entry.Key);
                    }
                }
                return Names;
            }
        }

        /// <summary>
        /// Registry keyed by collection name; it is created on the first add, and each list keeps
        /// objects in the order they were added.
        /// </summary>
        private static Dictionary<string, List<StoreableObject>> _StoreableCollection;
        /// <summary>
        /// Maps an object name to the raw settings text that followed its '#' in the file; it is
        /// cleared at the start of every LoadCollectionSettings call.
        /// </summary>
        private static Dictionary<string, string> _LastLoadedSettings;

        public static bool FileExists(string FileName)
        {
            // A fresh user store is opened for each check and disposed by the using block.
            using (IsolatedStorageFile Store = IsolatedStorageFile.GetUserStoreForApplication())
                return Store.FileExists(FileName);
        }

        public static void DeleteFile(string FileName)
        {
            lock (_LockController)
            {
                // DeleteFile is also called from inside SavePipeDelimitedFile's lock; Monitor
                // locks are reentrant on the same thread, so taking the lock again here does not
                // deadlock.
                if (FileExists(FileName))
                {
                    using (IsolatedStorageFile Store = IsolatedStorageFile.GetUserStoreForApplication())
                        Store.DeleteFile(FileName);
                }
            }
        }

        public static void AddObjectToCollection(string CollectionName, StoreableObject ToAdd)
        {
            if (_StoreableCollection.IsNull())
            {
                _StoreableCollection = new Dictionary<string, List<StoreableObject>>();
            }

            if (!_StoreableCollection.ContainsKey(CollectionName))
            {
                _StoreableCollection.Add(CollectionName, new List<StoreableObject>());
            }

            // List.Add does not reject duplicates, so adding the same object twice makes it be
            // written twice on store.
            _StoreableCollection[CollectionName].Add(ToAdd);
        }

        public static void RemoveObjectFromCollection(string CollectionName, StoreableObject ToRemove)
        {
            if (_StoreableCollection.IsNotNull() && _StoreableCollection.ContainsKey(CollectionName))
            {
                // List.Remove drops only the first matching entry, and an unknown collection name
                // is ignored without error.
                _StoreableCollection[CollectionName].Remove(ToRemove);
            }
        }

        /// <summary>
        ///  if the filename has a homeless path it is stored in the application folder
        /// </summary>
        /// <param name="CollectionName"></param>
        /// <param name="FileNameAndPath"></param>
        /// <returns></returns>
        public static bool StoreCollectionAsFile(string CollectionName, string FileNameAndPath)
        {
            string CumulativeString = "";
            bool Saved = false;

            // A missing or empty collection returns false without touching any existing file.
            if (_StoreableCollection.IsNotNull() && _StoreableCollection.ContainsKey(CollectionName) &&
                _StoreableCollection[CollectionName].Count > 0)
            {
                // fill out the cumulative string
                foreach (StoreableObject SO in _StoreableCollection[CollectionName])
                {
                    // PrepareForStorage is called before StorageString is read so that each object
                    // can refresh that string first.
                    SO.PrepareForStorage();
                    CumulativeString += SO.StorageString + ObjectSeparator;
                }

                // clean up the end of the cumulative string
                CumulativeString = CumulativeString.Trim(ObjectSeparator);
                // store the file
                DeleteFile(FileNameAndPath);
                // The old file is deleted first because OpenOrCreate writes from the start of an
                // existing file, and a shorter new content would otherwise leave the tail of the
                // old bytes behind.
                IsolatedStorageFileStream FileStream = IsolatedStorageFile.GetUserStoreForApplication().OpenFile(FileNameAndPath, System.IO.FileMode.OpenOrCreate);

                if (FileStream.IsNotNull())
                {
                    byte[] Data = System.Text.Encoding.UTF8.GetBytes(CumulativeString);
                    FileStream.Write(Data, 0, Data.Length);
                    FileStream.Close();
                    Saved = true;
                }
            }

            // Saved is set to true only after the bytes have been written and the stream closed.
            return Saved;
        }
        
        public static FileOpenResult RestoreCollectionFromFile(string CollectionName, string FileNameAndPath)
        {
            // Whatever the load returns is passed straight through unless it is DataLoaded.
            FileOpenResult Result = LoadCollectionSettings(FileNameAndPath);

            // The file's settings stay in _LastLoadedSettings even when this downgrades the result
            // to InvalidCollection because the collection was never registered.
            if (Result == FileOpenResult.DataLoaded && (_StoreableCollection.IsNull() || !_StoreableCollection.ContainsKey(CollectionName)))
            {
                Result = FileOpenResult.InvalidCollection;
            }
            if (Result == FileOpenResult.DataLoaded)
            {
                RestoreCollectionSettings(CollectionName);
            }
            return Result;
        }

        public static FileOpenResult LoadCollectionSettings(string FileNameAndPath)
        {
            // None marks "not decided yet"; every path below replaces it before returning.
            FileOpenResult Results = FileOpenResult.None;
            if (!FileExists(FileNameAndPath))
            {
                Results = FileOpenResult.FileNotFound;
            }

            if (Results == FileOpenResult.None)
            {
                lock (_LockController)
                {
                    if (_LastLoadedSettings.IsNull())
                    {
                        _LastLoadedSettings = new Dictionary<string, string>();
                    }
                    // Clearing before the read means a failed or empty load leaves an empty map
                    // rather than the previous file's settings.
                    _LastLoadedSettings.Clear();

                    IsolatedStorageFileStream FileStream = null;

                    try
                    {
                        FileStream = IsolatedStorageFile.GetUserStoreForApplication().OpenFile(FileNameAndPath, System.IO.FileMode.Open);

                        if (FileStream.IsNotNull())
                        {
                            byte[] Buffer = new byte[BufferSize];
                            List<byte> FileData = new List<byte>();
                            int Size = BufferSize;
                            string SettingsLine = "";

                            // The loop runs while each read fills the whole buffer; a 600-byte
                            // file reads 256, 256 and 88 bytes and stops, and a 512-byte file
                            // needs a third read that returns 0.
                            while (Size == BufferSize)
                            {
                                Size = FileStream.Read(Buffer, 0, BufferSize);

                                if (Size > 0)
                                {
                                    for (int Idx = 0; Idx < Size; Idx++)
                                    {
                                        FileData.Add(Buffer[Idx]);
                                    }
                                }
                            }
                            FileStream.Close();
                            // All bytes are gathered before decoding so a multi-byte UTF-8
                            // character split across two chunks still decodes correctly; Trim then
                            // strips surrounding whitespace.
                            SettingsLine = System.Text.Encoding.UTF8.GetString(FileData.ToArray(), 0, FileData.Count).Trim();

                            if (SettingsLine.Length > 0)
                            {
                                string[] Objects = SettingsLine.Split(ObjectSeparator);

                                foreach (string ObjectSettings in Objects)
                                {
                                    // IndexOf greater than zero requires a non-empty name before
                                    // the first '#', so entries with no '#' or starting with '#'
                                    // are skipped; "Player#x:1,y:2" gives key "Player" and value
                                    // "x:1,y:2", and any text after a second '#' is dropped.
                                    if (ObjectSettings.IndexOf('#') > 0)
                                    {
                                        // If a name appears twice in the file, the later entry's
                                        // value replaces the earlier one.
                                        if (_LastLoadedSettings.ContainsKey(ObjectSettings.Split('#')[0]))
                                        {
                                            _LastLoadedSettings[ObjectSettings.Split('#')[0]] = ObjectSettings.Split('#')[1];
                                        }
                                        else
                                        {
                                            _LastLoadedSettings.Add(ObjectSettings.Split('#')[0], ObjectSettings.Split('#')[1]);
                                        }
                                    }
                                }

                                // DataLoaded is returned whenever the trimmed text is non-empty,
                                // even if no entry passed the '#' check.
                                Results = FileOpenResult.DataLoaded;
                            }
                            else
                            {
                                Results = FileOpenResult.NoData;
                            }
                            FileStream.Dispose();
                        }
                        else
                        {
                            Results = FileOpenResult.UnableToOpen;
                        }
                    }
                    catch
                    {
                        // Any exception while opening or reading is reported as UnableToOpen
                        // rather than thrown to the caller.
                        Results = FileOpenResult.UnableToOpen;
                    }
                }
            }
            return Results;
        }

        public static void RestoreCollectionSettings(string CollectionName)
        {
            if (_LastLoadedSettings.IsNull())
            {
                _LastLoadedSettings = new Dictionary<string, string>();
            }

            // The collection is indexed directly, so the caller must make sure it exists, as
            // RestoreCollectionFromFile does before calling.
            for (int Idx = 0; Idx < _StoreableCollection[CollectionName].Count; Idx++)
            {
                if (_LastLoadedSettings.ContainsKey(_StoreableCollection[CollectionName][Idx].ObjectName))
                {
                    // The stored value is a comma list of name:value pairs; "x:1,y:2" leads to
                    // AddStoredSetting("x","1") then AddStoredSetting("y","2"), and every pair
                    // must contain a ':'.
                    string[] Settings = _LastLoadedSettings[_StoreableCollection[CollectionName][Idx].ObjectName].Split(',');

                    foreach (string SingleEntry in Settings)
                    {
                        _StoreableCollection[CollectionName][Idx].AddStoredSetting(SingleEntry.Split(':')[0], SingleEntry.Split(':')[1]);
                    }

                    // RecoverFromRestore runs only after all of the object's settings are added,
                    // and only for objects whose name was found in the file.
                    _StoreableCollection[CollectionName][Idx].RecoverFromRestore();
                }
            }
        }

        public static List<string> LoadLocalTextFile(string FileNameAndPath)
        {
            List<string> Contents = new List<string>();

            // TitleContainer reads files packaged with the application rather than isolated
            // storage, so this method does not take the storage lock.
            System.IO.Stream TextStream = TitleContainer.OpenStream(FileNameAndPath);
            System.IO.StreamReader TextReader = new System.IO.StreamReader(TextStream);
            string FileLine = "";

            // ReadLine returns null at the end of the stream, which ends the loop; line breaks are
            // not kept in the returned strings.
            while ((FileLine = TextReader.ReadLine()).IsNotNull())
            {
                Contents.Add(FileLine);
            }

            TextReader.Close();
            TextStream.Close();
            return Contents;
        }

        /// <summary>
        ///  the strings passed in do NOT have the pipe character between them, that is added 
        ///  automatically in this method
        /// </summary>
        /// <param name="FileNameAndPath"></param>
        /// <param name="Entries"></param>
        /// <param name="OverwriteOK"></param>
        /// <returns></returns>
        public static bool SavePipeDelimitedFile(string FileNameAndPath, string[] Entries,
            bool OverwriteOK)
        {
            // When the file exists and overwriting is not allowed, nothing is written and false is
            // returned.
            if (!FileExists(FileNameAndPath) || OverwriteOK)
            {
                lock (_LockController)
                {
                    // Deleting first stops leftover bytes from an older, longer file from
                    // remaining after the OpenOrCreate write.
                    DeleteFile(FileNameAndPath);
                    IsolatedStorageFileStream FileStream =
                        IsolatedStorageFile.GetUserStoreForApplication().OpenFile(FileNameAndPath, System.IO.FileMode.OpenOrCreate);

                    if (FileStream.IsNotNull())
                    {
                        string StoreString = "";

                        foreach (string Entry in Entries)
                        {
                            StoreString += Entry + '|';
                        }
                        // Trim strips every leading and trailing '|', so {"a","",""} is stored as
                        // "a" while {"a","","b"} keeps its middle gap as "a||b".
                        StoreString = StoreString.Trim('|');
                        byte[] Data = System.Text.Encoding.UTF8.GetBytes(StoreString);
                        FileStream.Write(Data, 0, Data.Length);
                        FileStream.Close();
                        FileStream.Dispose();
                        return true;
                    }
                    FileStream.Dispose();
                }
            }
            return false;
        }

        /// <summary>
        ///  this returns null if the file could not be opened, so please check for that instead of count == 0
        /// </summary>
        /// <param name="FileNameAndPath"></param>
        /// <returns></returns>
        public static List<string> LoadPipeDelimitedFile(string FileNameAndPath)
        {
            // Null, not an empty list, signals a missing file; exceptions from OpenFile are not
            // caught here.
            List<string> Entries = null;
            if (!FileExists(FileNameAndPath))
            {
                return Entries;
            }
            lock (_LockController)
            {
                IsolatedStorageFileStream FileStream =
                    IsolatedStorageFile.GetUserStoreForApplication().OpenFile(FileNameAndPath, System.IO.FileMode.Open);
                
                if (FileStream.IsNotNull())
                {
                    Entries = new List<string>();
                    byte[] Buffer = new byte[BufferSize];
                    List<byte> FileData = new List<byte>();
                    int Size = BufferSize;
                    string SettingsLine = "";

                    while (Size == BufferSize)
                    {
                        Size = FileStream.Read(Buffer, 0, BufferSize);

                        if (Size > 0)
                        {
                            for (int Idx = 0; Idx < Size; Idx++)
                            {
                                FileData.Add(Buffer[Idx]);
                            }
                        }
                    }
                    FileStream.Close();
                    SettingsLine = System.Text.Encoding.UTF8.GetString(FileData.ToArray(), 0, FileData.Count).Trim();

                    // Splitting an empty file's text yields one empty string, so an empty file
                    // returns a list with a single "" entry rather than an empty list.
                    foreach (string SingleEntry in SettingsLine.Split('|'))
                    {
                        Entries.Add(SingleEntry);
                    }
                }
                FileStream.Dispose();
            }
            return Entries;
        }
    }
}
