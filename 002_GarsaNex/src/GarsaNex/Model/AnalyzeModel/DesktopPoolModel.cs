/*
 * Inventory entry for a desktop pool: identity and vCenter details, pool flags and the list of
 * machines it holds, compared by Id alone.
 */
using System.Collections.Generic;

namespace GarsaNex.Model.AnalyzeModel
{
    public class DesktopPoolModel : InventoryBaseModel
    {
        public DesktopPoolModel(string Id)
        {
            this.Id = Id;
        }

        public DesktopPoolModel()
        {
        }

        /// <summary>
        /// Chains to the base copy constructor, so Id, Template, UserName, Password and IsChecked
        /// are first copied from obj; Id is then overwritten by the id argument.
        /// </summary>
        public DesktopPoolModel(int no, string id, string displayName, string vcId, string vcName, string poolType,
            int markedForDelete, InventoryBaseModel obj) : base(obj)
        {
            No = no;
            Id = id;
            DisplayName = displayName;
            VCenterId = vcId;
            VCenterServerName = vcName;
            PoolType = poolType;
            MarkedForDelete = markedForDelete;
        }

        public int No { get; set; }

        public string DisplayName { get; set; }
        public string VCenterId { get; set; }
        public string VCenterServerName { get; set; }
        public string PoolType { get; set; }
        public int MarkedForDelete { get; set; }
        public string ParentVMPath { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsAutomated { get; set; }
        public bool IsLinkedCloneContainer { get; set; }
        /// <summary>
        /// Starts as an empty list, so VirtualMachines is non-null unless a caller sets it to null.
        /// </summary>
        private List<InventoryBaseModel> _vmList = new List<InventoryBaseModel>();

        public List<InventoryBaseModel> VirtualMachines
        {
            get { return _vmList; }
            set { _vmList = value; }
        }

        /// <summary>
        /// Pools with equal Id strings count as equal; for example, two instances with Id "p1"
        /// collapse to one in Distinct. A null Id hashes to 0.
        /// </summary>
        public class EqualityComparer : IEqualityComparer<DesktopPoolModel>
        {
            public bool Equals(DesktopPoolModel lhs, DesktopPoolModel rhs)
            {
                return string.Equals(lhs.Id, rhs.Id);
            }

            public int GetHashCode(DesktopPoolModel host)
            {
                return (host.Id != null ? host.Id.GetHashCode() : 0) * 397;
            }
        }
    }
}
