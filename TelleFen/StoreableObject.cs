/*
 * Holds an object's settings as invariant-culture strings keyed by name and flattens them as
 * "name#key:value,key:value". Objects given both a name and a collection register with FileHandler
 * when built and unregister on Dispose. Subclasses override PrepareForStorage to clear and refill
 * the settings and RecoverFromRestore to read them back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace TelleFen
{
    public class StoreableObject
    {
        #region Constants

        public const char NameSettingsSeparator = '#';
        public const char SettingsPairSeparator = ',';
        public const char KeyValueSeparator = ':';
        
        #endregion

        #region Fields

        string _ObjectName;
        string _CollectionName;
        /// <summary>
        /// Created only when both names are non-empty.
        /// </summary>
        protected Dictionary<string, string> _Settings;

        #endregion

        #region Properties

        public string ObjectName { get { return _ObjectName; } }
        public string StorageString
        {
            get
            {
                // Name "Ship" with settings X=3 and Visible=True gives "Ship#X:3,Visible:True";
                // the Trim removes the trailing comma.
                string str = _ObjectName + NameSettingsSeparator;

                foreach (KeyValuePair<string, string> kvp in _Settings)
                    str += kvp.Key + KeyValueSeparator + kvp.Value + SettingsPairSeparator;

                return str.Trim(SettingsPairSeparator);
            }
        }

        #endregion

        #region Constructors

        public StoreableObject(string ObjectName, string CollectionName)
        {
            if ((!String.IsNullOrEmpty(ObjectName)) && (!String.IsNullOrEmpty(CollectionName)))
            {
                _ObjectName = ObjectName;
                _CollectionName = CollectionName;
                _Settings = new Dictionary<string, string>();
                FileHandler.AddObjectToCollection(CollectionName, this);
            }
            else
            {
                _ObjectName = null;
                _CollectionName = null;
            }
        }

        #endregion

        #region Methods

        public virtual void PrepareForStorage()
        {
            _Settings.Clear();
        }
        
        public virtual void RecoverFromRestore()
        {
        }

        /// <summary>
        /// Invariant culture writes "1.5" whatever the locale, matching the parse in
        /// GetStoredSetting.
        /// </summary>
        public void AddStoredSetting(string Key, object Value)
        {
            if (_Settings.ContainsKey(Key))
                _Settings[Key] = Convert.ToString(Value, CultureInfo.InvariantCulture);
            else
                _Settings.Add(Key, Convert.ToString(Value, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// A missing key gives default(T), such as 0 or false; a stored string that does not parse
        /// as T makes Convert.ChangeType throw.
        /// </summary>
        public T GetStoredSetting<T>(string Key)
        {
            if (_Settings.ContainsKey(Key))
                return (T)Convert.ChangeType(_Settings[Key], typeof(T), CultureInfo.InvariantCulture);
            else
                return default(T);
        }

        public void Dispose()
        {
            if ((!String.IsNullOrEmpty(_ObjectName)) && (!String.IsNullOrEmpty(_CollectionName)))
                FileHandler.RemoveObjectFromCollection(_CollectionName, this);
        }

        public static void DisposeOfList(StoreableObject[] ListToDispose)
        {
            for (int i = 0; i < ListToDispose.Length; i++)
                ListToDispose[i].Dispose();
        }

        #endregion
    }
}
