/*
 * Base for inventory nodes that carry an Id, a template name, credentials and selection flags,
 * with a comparer that treats nodes with the same Id as duplicates.
 */
using System;
using System.Collections.Generic;

namespace GarsaNex.Model.AnalyzeModel
{
    [Serializable]
    public class InventoryBaseModel
    {
        /// <summary>
        /// Copies Id, Template, UserName, Password and IsChecked from obj; IsValidTemplate and
        /// IsMachineChecked keep their default of false. obj must not be null.
        /// </summary>
        public InventoryBaseModel(InventoryBaseModel obj)
        {
            Id = obj.Id;
            Template = obj.Template;
            UserName = obj.UserName;
            Password = obj.Password;
            IsChecked = obj.IsChecked;
        }

        public InventoryBaseModel()
        {
        }

        public InventoryBaseModel(string id)
        {
            Id = id;
        }

        public string Id { get; set; }
        public string Template { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool IsChecked { get; set; }
        public bool IsValidTemplate { get; set; }
        private bool _isMachineChecked = false;
        public bool IsMachineChecked
        {
          get { return _isMachineChecked; }
          set
            {
                if (_isMachineChecked != value)
                {
                    _isMachineChecked = value;
                }
            }
        }
        /// <summary>
        /// Equality is an ordinal match of the Id strings; the hash is the Id's hash times 397, or
        /// 0 when Id is null, so equal Ids always share a hash.
        /// </summary>
        [Serializable]
        public class EqualityComparer : IEqualityComparer<InventoryBaseModel>
            {
                public bool Equals(InventoryBaseModel lhs, InventoryBaseModel rhs)
                {
                    return string.Equals(lhs.Id, rhs.Id);
                }

                public int GetHashCode(InventoryBaseModel host)
                {
                    return (host.Id != null ? host.Id.GetHashCode() : 0) * 397;
                }
            }
        }

}
