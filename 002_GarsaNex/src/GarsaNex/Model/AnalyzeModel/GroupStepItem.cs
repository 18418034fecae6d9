/*
 * Holds an XML-serialized tree of groups and steps and the selection, visibility and icon state
 * that a view binds to through property-change events. Each StepItem compares the expected and
 * actual values of its action's collection to decide whether the step still needs optimizing, and
 * picks a status icon from that and its category. GroupItem owns nested subgroups and steps, and
 * its static helpers walk the tree recursively to filter steps, set or read selection, expand
 * groups and flatten the tree. Steps are keyed by the owning group's name joined directly to the
 * step name, both in InitFlatStepDict and in the dictionaries that the selection methods update.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using OSOT.CollectorMechanism;

namespace GarsaNex.Model.AnalyzeModel
{
    public class StepItem : INotifyPropertyChanged
    {
        private bool _defaultSelected;
        private bool _isShouldOptimize;
        private bool _isVisible = true;

        [XmlAttribute("description")]
        public string Description { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlElement(ElementName = "action")]
        public ActionNode Action { get; set; }

        [XmlAttribute("defaultSelected")]
        public bool DefaultSelected
        {
            get => _defaultSelected;
            set { _defaultSelected = value; OnPropertyChanged("DefaultSelected"); }
        }

        [XmlAttribute("category")]
        public string Category { get; set; }

        public bool IsVisible { get => _isVisible; set { _isVisible = value; OnPropertyChanged("IsVisible"); } }

        /// <summary>
        /// The getter ignores the stored field and recomputes from Action every time; each path
        /// that returns false also clears DefaultSelected, so reading this property can change
        /// selection. Action, Collection and ActualValue must be non-null. Example: expected "on",
        /// actual "ON" gives false; expected "1", actual "10" also gives false through Contains;
        /// actual "N.A" gives true unless the command is DELETEVALUE. The "N.A" tests are
        /// case-sensitive, while the value comparisons ignore case.
        /// </summary>
        public bool IsShouldOptimize
        {
            get
            {
                if ("DELETEVALUE".Equals(Action.Command) && "N.A".Equals(Action.Collection.ActualValue)) { DefaultSelected = false; return false; }
                if (!"N.A".Equals(Action.Collection.ActualValue) && (Action.Collection.ActualValue.ToLower().Equals(Action.Collection.ExpectedValue.ToLower()))) { DefaultSelected = false; return false; }
                if (!"N.A".Equals(Action.Collection.ActualValue) && !string.IsNullOrEmpty(Action.Collection.ExpectedValue) && (Action.Collection.ActualValue.ToLower().Contains(Action.Collection.ExpectedValue.ToLower()))) { DefaultSelected = false; return false; }
                return true;
            }
            set
            {
                _isShouldOptimize = value;
            }
        }

        public string Result { get; set; }

        public string Opterrorcode { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// ExpectedValue, ActualValue and Category must be non-null here. Reading IsShouldOptimize
        /// can clear DefaultSelected as a side effect.
        /// </summary>
        public string Icon
        {
            get
            {
                string cvalue = Action.Collection.ExpectedValue.ToLower();
                string rvalue = Action.Collection.ActualValue.ToLower();
                if (!IsShouldOptimize) return "/Images/st_normal_16.png";
                else if (cvalue.Equals("n.a") && rvalue.Equals("n.a")) return "/Images/st_info_16.png";
                else
                {
                    // Matching values only get this far when ActualValue is exactly "N.A", because
                    // IsShouldOptimize returns false for every other match. Example: expected "n"
                    // against actual "N.A" matches through Contains.
                    if (cvalue.Equals(rvalue) || (!string.IsNullOrEmpty(cvalue) && rvalue.Contains(cvalue)))
                    {
                        // A matching step shows its category icon only when the collection
                        // reported the failure code. Otherwise it shows the normal icon.
                        if (Action.Collection.Error != null && Convert.ToInt32(CollectionErrorCodes.COLLECTION_FAIL) == Action.Collection.Error.ErrorCode)
                        {
                            switch (Category.ToLower())
                            {
                                case "mandatory":
                                    return "/Images/st_critical_16.png";
                                case "recommended":
                                    return "/Images/st_warning_16.png";
                                case "optional":
                                    return "/Images/st_info_16.png";
                                case "error":
                                    return "/Images/st_critical_16.png";
                                default:
                                    return "/Images/st_normal_16.png";
                            }
                        }
                        else
                        {
                            return "/Images/st_normal_16.png";
                        }
                    }
                    // Here "default" is a literal category name, not a switch fallback. Any
                    // category that is not listed leaves the switch and gets the normal icon from
                    // the last return.
                    switch (Category.ToLower())
                    {
                        case "mandatory":
                            return "/Images/st_critical_16.png";
                        case "recommended":
                            return "/Images/st_warning_16.png";
                        case "optional":
                            return "/Images/st_info_16.png";
                        case "error":
                            return "/Images/st_critical_16.png";
                        case "default":
                            return "/Images/st_normal_16.png";
                    }
                }
                return "/Images/st_normal_16.png";
            }
        }
    }

    [XmlRoot(ElementName = "group", IsNullable = true)]
    public class GroupItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Commands are compared exactly and with case, so only "LOAD" and "UNLOAD" in upper case
        /// are removed.
        /// </summary>
        public static readonly string[] ExcludedType = new string[] { "LOAD", "UNLOAD" };
        /// <summary>
        /// FindEmptyGroup sets this to true when the group holds a selected step that still needs
        /// optimizing. Nothing in this class clears it again.
        /// </summary>
        public bool CancelCascadeSelection { get; set; }
        private bool _selected;
        private bool _expanded;

        public bool Selected
        {
            get => _selected;
            set { _selected = value; OnPropertyChanged("Selected"); }
        }

        [XmlAttribute("description")]
        public string Description { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("expanded")]
        public bool Expanded
        {
            get => _expanded;
            set { _expanded = value; OnPropertyChanged("Expanded"); }
        }

        [XmlElement(ElementName = "group")]
        public List<GroupItem> SubGroups { get; set; }

        [XmlElement(ElementName = "step")]
        public List<StepItem> Steps { get; set; }

        private bool _isVisible = true;

        public bool IsVisible { get => _isVisible; set { _isVisible = value; OnPropertyChanged("IsVisible"); } }

        /// <summary>
        /// Counts this group's steps plus the steps of all descendant groups. Example: 2 steps
        /// here, a subgroup with 3 and a nested subgroup with 1 gives 6.
        /// </summary>
        public int SubStepItemCount => Steps.Count + CountSubSteps(SubGroups);

        /// <summary>
        /// Removes LOAD and UNLOAD steps from this group and from every descendant group, changing
        /// the lists in place.
        /// </summary>
        public static void ExcludeStepByStepType(GroupItem group)
        {
            group.Steps.RemoveAll(CheckExcludType);
            foreach (var sg in group.SubGroups)
            {
                ExcludeStepByStepType(sg);
            }
        }

        private static bool CheckExcludType(StepItem step)
        {
            foreach (string str in ExcludedType)
            {
                if (str.Equals(step.Action.Command))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool CheckStepIsSelected(List<StepItem> Steps)
        {
            foreach (var step in Steps)
            {
                if (step.DefaultSelected)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Top-level steps are keyed with the groupName argument, while subgroup steps are keyed
        /// with their own group's Name. Every such key must already exist in dict, or the indexer
        /// throws. Only subgroups get Selected updated here; this group's own Selected is left
        /// unchanged.
        /// </summary>
        public void SetSelectionToAllItems(bool selected, string groupName, Dictionary<string, AnalyzeCollectionModel> dict)
        {
            foreach (StepItem step in Steps)
            {
                step.DefaultSelected = selected;
                dict[groupName + step.Name].ValueChildIsChecked = selected;
            }
            SetSubGroupSelection(SubGroups, selected, dict);
        }

        private void SetSubGroupSelection(List<GroupItem> SubGroups, bool value, Dictionary<string, AnalyzeCollectionModel> dict)
        {
            foreach (GroupItem group in SubGroups)
            {
                group.Selected = value;
                foreach (StepItem step in group.Steps)
                {
                    step.DefaultSelected = value;
                    dict[group.Name + step.Name].ValueChildIsChecked = value;
                }
                SetSubGroupSelection(group.SubGroups, value, dict);
            }
        }

        /// <summary>
        /// Skips a null SubGroups list at nested levels. The list passed in at the top must be
        /// non-null.
        /// </summary>
        private int CountSubSteps(List<GroupItem> list)
        {
            int count = 0;
            foreach (GroupItem item in list)
            {
                count += item.Steps.Count;
                if (item.SubGroups != null)
                {
                    count += CountSubSteps(item.SubGroups);
                }
            }
            return count;
        }

        /// <summary>
        /// Builds a new collection on each read, with subgroups first and then steps. Adding to it
        /// does not change SubGroups or Steps.
        /// </summary>
        public ObservableCollection<object> Items
        {
            get
            {
                var items = new ObservableCollection<object>();
                foreach (var group in SubGroups)
                {
                    items.Add(group);
                }

                foreach (var step in Steps)
                {
                    items.Add(step);
                }
                return items;
            }
        }

        /// <summary>
        /// Starts both lists empty so the recursive helpers can loop over them without null checks.
        /// </summary>
        public GroupItem()
        {
            SubGroups = new List<GroupItem>();
            Steps = new List<StepItem>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        /// <summary>
        /// Only ever sets Selected to true, never false. A group is selected if it has no steps but
        /// has subgroups, or if any of its own steps is DefaultSelected. The same rule is then
        /// applied to each descendant group.
        /// </summary>
        public static void InitGroupSelection(GroupItem group)
        {
            if (group == null)
            {
                return;
            }

            if (group.Steps.Count == 0 && group.SubGroups.Count > 0)
            {
                group.Selected = true;
            }


            if (CheckStepIsSelected(group.Steps))
            {
                group.Selected = true;
            }

            foreach (GroupItem subGroup in group.SubGroups)
            {
                InitGroupSelection(subGroup);
            }
        }

        /// <summary>
        /// Returns null as soon as a step both needs optimizing and is selected, marks that group
        /// as selected and cascade-cancelled, and does not visit its subgroups. Otherwise only leaf
        /// groups add their names. Example: a root with leaf A (no such step) and leaf B (one such
        /// step) returns ["A"] and selects B. Steps checked before a hit may lose DefaultSelected
        /// through IsShouldOptimize.
        /// </summary>
        public static List<string> FindEmptyGroup(GroupItem group)
        {
            List<string> result = new List<string>();
            foreach (StepItem step in group.Steps)
            {
                if (step.IsShouldOptimize && step.DefaultSelected)
                {
                    group.CancelCascadeSelection = true;
                    group.Selected = true;
                    return null;
                }
            }
            if (group.SubGroups == null || group.SubGroups.Count == 0)
            {
                result.Add(group.Name);
            }

            foreach (GroupItem next in group.SubGroups)
            {
                List<string> temp = FindEmptyGroup(next);
                if (temp != null)
                {
                    result.AddRange(temp);
                }
            }
            return result;
        }

        /// <summary>
        /// Stops descending below a group whose name matches, but keeps searching sibling branches.
        /// Each matching group that has no matching ancestor is updated.
        /// </summary>
        public static void ChangeGroupSelection(GroupItem group, string groupName, bool selected)
        {
            if (groupName.Equals(group.Name))
            {
                group.Selected = selected;
                return;
            }
            foreach (GroupItem next in group.SubGroups)
            {
                ChangeGroupSelection(next, groupName, selected);
            }
        }

        /// <summary>
        /// Sets Expanded and IsVisible together, so collapsing also hides the starting group
        /// itself. The instance overload further down changes only Expanded.
        /// </summary>
        public static void ExpandAllGroup(GroupItem group, bool expanded)
        {
            group.Expanded = expanded;
            group.IsVisible = expanded;
            foreach (GroupItem next in group.SubGroups)
            {
                ExpandAllGroup(next, expanded);
            }
        }

        /// <summary>
        /// Walks the whole tree. A key that repeats is overwritten, so the last step visited wins.
        /// </summary>
        public static void InitFlatStepDict(GroupItem group, Dictionary<string, StepItem> stepList)
        {
            foreach (var item in group.Steps)
            {
                stepList[group.Name + item.Name] = item;
            }

            foreach (var next in group.SubGroups)
            {
                InitFlatStepDict(next, stepList);
            }

        }

        /// <summary>
        /// Adds descendants in pre-order, each parent before its children. The starting group
        /// itself is not added.
        /// </summary>
        public static void InitFlatGroupList(GroupItem group, List<GroupItem> groupList)
        {
            foreach (GroupItem next in group.SubGroups)
            {
                groupList.Add(next);
                InitFlatGroupList(next, groupList);
            }
        }

        /// <summary>
        /// Looks only at this group's steps and its direct subgroups' steps, not at deeper levels.
        /// </summary>
        public bool CheckSubGroup()
        {
            if (CheckStepIsSelected(Steps))
            {
                return true;
            }

            foreach (var group in SubGroups)
            {
                if (CheckStepIsSelected(group.Steps))
                {
                    return true;
                }
            }
            return false;
        }

        public void ExpandAllGroup(bool expaneded)
        {
            Expanded = expaneded;
            foreach (GroupItem group in SubGroups)
            {
                group.ExpandAllGroup(expaneded);
            }
        }
    }
}
