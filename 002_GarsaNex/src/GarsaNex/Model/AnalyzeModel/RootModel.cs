/*
 * Top inventory node for a server, holding its desktop pools and a state string.
 */
using System.Collections.Generic;

namespace GarsaNex.Model.AnalyzeModel
{
    public class RootModel : InventoryBaseModel
    {
        /// <summary>
        /// Copies the base fields from obj, stores the state and clears IsMachineChecked.
        /// </summary>
        public RootModel(string state, InventoryBaseModel obj) : base(obj)
        {
            _state = state;
            IsMachineChecked = false;
        }

        public string ServerName { get; set; }

        public bool IsEnabled { get; set; }

        /// <summary>
        /// Static, so a single count is shared by every RootModel instance.
        /// </summary>
        public static int machineSelectionCount = 0;

        private List<DesktopPoolModel> _dpList = new List<DesktopPoolModel>();

        public List<DesktopPoolModel> DesktopPools
        {
            get { return _dpList; }
            set { _dpList = value; }
        }

        public string _state;

        public string State
        {
            get { return _state; }
            set { _state = value; }
        }
    }
}
