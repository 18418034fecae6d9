/*
 * Inventory entry for a virtual machine with pool membership, host and address details, plus the
 * XML and the summary of its latest analysis.
 */
using System.Xml;

namespace GarsaNex.Model.AnalyzeModel
{
    public class VMModel : InventoryBaseModel
    {
        private XmlDocument _xmlDoc;
        /// <summary>
        /// Initialized for each instance, so AnalysisResultModelList is non-null until a caller
        /// sets it otherwise.
        /// </summary>
        private AnalysisCollectionModel _AnalysisResultModel = new AnalysisCollectionModel();
        public VMModel()
        {
           
        }
        /// <summary>
        /// Sets the base fields and its own fields one by one instead of chaining to the base copy
        /// constructor, and also copies IsMachineChecked and IsParentImage. XMLDocResult stays null
        /// and AnalysisResultModelList gets a new empty AnalysisCollectionModel, so analysis output
        /// is not carried over.
        /// </summary>
        public VMModel(VMModel obj)
        {
            No = obj.No;
            Id = obj.Id;
            Name = obj.Name;
            Path = obj.Path;
            GuestName = obj.GuestName;
            IpAddress = obj.IpAddress;
            IsInPool = obj.IsInPool;
            PoolId = obj.PoolId;
            IsLinkedClone = obj.IsLinkedClone;
            IsParentImage = obj.IsParentImage;
            IsMachineChecked = obj.IsMachineChecked;
            HostName = obj.HostName;
            UserName = obj.UserName;
            Password = obj.Password;
            Template = obj.Template;
            IsChecked = obj.IsChecked;
        }

        /// <summary>
        /// Takes the base fields from obj, then sets the rest; IsParentImage and IsMachineChecked
        /// stay false. IsInPool and IsLinkedClone arrive as strings and are stored as given.
        /// </summary>
        public VMModel(int no, string id, string name, string path, string guestName, string hostName,
            string ipAddress, string isInPool, string poolId, string isLinkedClone, InventoryBaseModel obj) : base(obj)
        {
            No = no;
            Id = id;
            Name = name;
            Path = path;
            GuestName = guestName;
            HostName = hostName;
            IpAddress = ipAddress;
            IsInPool = isInPool;
            PoolId = poolId;
            IsLinkedClone = isLinkedClone;
        }

        public int No { get; set; }

        public string Name { get; set; }
        public string Path { get; set; }
        public string GuestName { get; set; }
        public string HostName { get; set; }
        public string IpAddress { get; set; }
        public string IsInPool { get; set; }
        public string PoolId { get; set; }
        public string IsLinkedClone { get; set; }
        public bool IsParentImage { get; set; }


         public XmlDocument XMLDocResult
        {
            get
            {
                return _xmlDoc;
            }
            set
            {
                _xmlDoc = value;
            }
        }
        public AnalysisCollectionModel AnalysisResultModelList
        {
            get
            {
                return _AnalysisResultModel;
            }
            set
            {
                _AnalysisResultModel = value;
            }
        }
    }
}
