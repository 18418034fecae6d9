/*
 * Serializable record holding an inventory id, its parent id, a user name, a password and a
 * template string.
 */
using System;

namespace GarsaNex.DataAccess
{
    [Serializable]
    public class ProfileInventoryEntry
    {
        public String InventoryId { get; set; }
        public String ParentId { get; set; }

        public String UserName { get; set; }
        public String Password { get; set; }
        public String Template { get; set; }

        public ProfileInventoryEntry()
        { }
    }
}
