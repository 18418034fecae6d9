/*
 * Keeps a per-server, per-user profile in a binary file: one connection server name, user name,
 * password and domain string, followed by a dictionary of inventory entries keyed by inventory id.
 * SaveProfile writes the values currently held by BraneZa.Instance together with the entries
 * collected through AddProfileEntry. LoadProfile reads a file back in the same order into the
 * public fields and the dictionary. After loading, GetRootProfile and GetEntityProfile look up
 * saved credentials and templates by id, falling back to parent ids or to the loaded login values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using GarsaNex.Common;
using GarsaNex.Model.AnalyzeModel;

namespace GarsaNex.DataAccess
{
    public class ProfileManager
    {
        /// <summary>
        /// Set only by LoadProfile, from the first four values read from the file; they stay null
        /// until a profile is loaded.
        /// </summary>
        public string _connectionServer;
        public string _userName;
        public string _password;
        public string _domain;
        public string ProfileFolder { get; private set; }
        /// <summary>
        /// Returns the live dictionary rather than a copy, so callers' changes affect what
        /// SaveProfile writes.
        /// </summary>
        public Dictionary<string, ProfileInventoryEntry> InventoryProfile { get { return inventoryProfile; } }
        public string ConnectionServer { get { return _connectionServer; } }
        public string UserName { get { return _userName; } }
        public string Password { get { return _password; } }
        public string Domain { get { return _domain; } }
        #region Member Variables
        private string _profileFolder = string.Empty;
        private Dictionary<string, ProfileInventoryEntry> inventoryProfile = new Dictionary<string, ProfileInventoryEntry>();
        #endregion

        #region Constructor
        public ProfileManager()
        {
            // The folder is named "Profiles" and sits under the application's base directory;
            // neither this constructor nor GetProfileCollection creates it, only SaveProfile does.
            _profileFolder = AppDomain.CurrentDomain.BaseDirectory + "Profiles";
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns full file paths, not bare profile names: an empty array when the folder has no
        /// files, and null when the folder does not exist.
        /// </summary>
        public string[] GetProfileCollection()
        {
            List<string> CSList = new List<string>();
            if (Directory.Exists(_profileFolder))
            {
                string[] fileNames = Directory.GetFiles(_profileFolder);

                foreach (string element in fileNames)
                {
                    CSList.Add(element);
                }

                return CSList.ToArray();
            }

            return null;
        }

        public void AddProfileEntry(ProfileInventoryEntry profileDetails)
        {
            // An entry whose id is already present is ignored, so the first entry added for an id
            // is the one kept.
            if (!inventoryProfile.ContainsKey(profileDetails.InventoryId))
            {
                inventoryProfile.Add(profileDetails.InventoryId, profileDetails);
            }
        }

        public bool SaveProfile()
        {
            try
            {
                if (!Directory.Exists(_profileFolder))
                {
                    Directory.CreateDirectory(_profileFolder);
                }

                string sanitizedUserName = BraneZa.Instance.CSUserName;
                int indexOfBackSlash = sanitizedUserName.IndexOf('\\');
                if (indexOfBackSlash >= 0)
                {
                    sanitizedUserName = sanitizedUserName.Substring(indexOfBackSlash + 1);
                }
                // FileMode.Create replaces an existing profile for the same server and user.
                string profilePath = string.Format(_profileFolder + "\\{0}@{1}.osl", BraneZa.Instance.CSName, sanitizedUserName);
                Stream binaryStream = File.Open(profilePath, FileMode.Create);
                BinaryFormatter bf = new BinaryFormatter();

                // LoadProfile reads values back purely by position, so this order of four strings
                // and then the dictionary must match its reads.
                bf.Serialize(binaryStream, BraneZa.Instance.CSName);
                bf.Serialize(binaryStream, BraneZa.Instance.CSUserName);
                bf.Serialize(binaryStream, BraneZa.Instance.CSPassword);
                bf.Serialize(binaryStream, BraneZa.Instance.CSDomainName);
                if (inventoryProfile != null)
                    bf.Serialize(binaryStream, inventoryProfile);

                binaryStream.Close();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Failed to save profile. [System Error]:" + ex.Message);
                return false;
            }

            System.Windows.MessageBox.Show("Profile saved successfully.");
            return true;
        }

        /// <summary>
        /// The user name must already be in the form used for the file name, without the domain
        /// part, or the file is not found; any open or read failure shows an error box and returns
        /// false.
        /// </summary>
        public bool LoadProfile(string serverName, string userName)
        {
            try
            {
                string profilePath = string.Format(_profileFolder + "\\{0}@{1}.osl", serverName, userName);
                Stream binaryStream = File.Open(profilePath, FileMode.Open);
                if (binaryStream != null)
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Binder = new CommonHelper.RestrictedTypeBinder();

                    _connectionServer = (string)bf.Deserialize(binaryStream);
                    _userName = (string)bf.Deserialize(binaryStream);
                    _password = (string)bf.Deserialize(binaryStream);
                    _domain = (string)bf.Deserialize(binaryStream);
                    // The result replaces the whole dictionary, so entries added before loading
                    // are dropped.
                    inventoryProfile = (Dictionary<string, ProfileInventoryEntry>)bf.Deserialize(binaryStream);

                    binaryStream.Close();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Failed to load profile, login aborted. [System Error]:" + ex.Message, "Login Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// On a miss, entry is given a new object holding the loaded user name and password with
        /// template "Windows 7", and the method still returns false.
        /// </summary>
        public bool GetRootProfile(string Id, ref ProfileInventoryEntry entry)
        {
            ProfileInventoryEntry inventoryProfile = null;
            if (this.inventoryProfile.TryGetValue(Id, out inventoryProfile))
            {
                entry = inventoryProfile;
                return true;
            }

            entry = new ProfileInventoryEntry();
            entry.UserName = _userName;
            entry.Password = _password;
            entry.Template = "Windows 7";
            return false;
        }

        /// <summary>
        /// Lookup order is the entity's own entry, then the parent's, then the parent id cut off at
        /// the container suffix; only the entity's own entry sets IsChecked to false, while
        /// inherited ones set it to true.
        /// </summary>
        public bool GetEntityProfile(string Id, string parentId, InventoryBaseModel model)
        {
            ProfileInventoryEntry inventoryProfile = null;
            if (this.inventoryProfile.TryGetValue(Id, out inventoryProfile))
            {
                // The parent ids are compared case-insensitively; if the entity has an entry under
                // a different parent, the parent lookups in the else branch are skipped and the
                // method returns false.
                if (parentId.ToLower().Equals(inventoryProfile.ParentId.ToLower()))
                {
                    model.UserName = inventoryProfile.UserName;
                    model.Password = inventoryProfile.Password;
                    model.Template = inventoryProfile.Template;
                    model.IsChecked = false;
                    return true;
                }
            }
            else
            {
                ProfileInventoryEntry parentProfile = null;
                if (this.inventoryProfile.TryGetValue(parentId, out parentProfile))
                {
                    model.UserName = parentProfile.UserName;
                    model.Password = parentProfile.Password;
                    model.Template = parentProfile.Template;
                    model.IsChecked = true;
                    return true;
                }
                else
                {
                    int hasContainerSuffix = parentId.IndexOf(BraneZa.Instance.VMContainerSuffix);
                    if(hasContainerSuffix != -1)
                    {
                        // Keeps only the text before the first occurrence of the suffix, e.g.
                        // "host1" followed by the suffix is looked up as "host1".
                        string trimmedParentId = parentId.Substring(0, hasContainerSuffix);
                        ProfileInventoryEntry trimmedparentProfile = null;
                        if (this.inventoryProfile.TryGetValue(trimmedParentId, out trimmedparentProfile))
                        {
                            model.UserName = trimmedparentProfile.UserName;
                            model.Password = trimmedparentProfile.Password;
                            model.Template = trimmedparentProfile.Template;
                            model.IsChecked = true;
                            return true;
                        }
                    }
                }
            }

            return false;
        }
        #endregion
    }
}
