/*
 * Prunes and adjusts a parsed UI configuration tree according to register-mapping access levels
 * and the user level held in CurrentUserLevel. A collection pass walks the tree recursively and
 * fills shared static lists: controls whose names start with "VA_", categories starting with
 * "Cat_", buttons and text under the valve widget, and elements of type MenuItem. The Modify
 * methods then match register-mapping entries to those lists by name and hide, remove, disable or
 * reconfigure the matching elements, while GetMenuNamesToHide returns a comma-separated string of
 * menu names instead of changing the tree. The collection pass has to run first, because each
 * Modify method does nothing while its list is still null.
 */
namespace SOLRELIO.Client
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SOLRELIO.Common;
    using SOLRELIO.Configuration;
    using SOLRELIO.RTSACP.XML;

    /// <summary>
    /// Adjusts the UI configuration elements according to the register mapping and the current user level.
    /// </summary>
    internal static class ModifyUIXml
    {
        /// <summary>
        /// Shared results of the last collection pass, read by every later method; a new pass
        /// replaces what an earlier one found. Elements removed from the tree later on stay in
        /// these lists.
        /// </summary>
        private static List<IConfigurationElement> UIControlList;
        private static List<IConfigurationElement> MenuItemList;
        private static List<IConfigurationElement> ParameterCategoryList;
        private static List<IConfigurationElement> ButtonControlList;

        private const string DetailedSetUpWidget = "DetailedSetUpWidget";
        private const string StatusMonitorWidget = "StatusMonitorWidget";
        private const string ValveControlWidget = "ValveControlWidget";
        private const string MenuGroupTypeName = "MenuGroup";
        /// <summary>
        /// Name prefixes that pick out variable controls and parameter categories during the
        /// recursive walks.
        /// </summary>
        private const string VariableNameIdentifier = "VA_";
        private const string ParameterCategoryNameIdentifier = "Cat_";
        private const string MenuItem = "MenuItem";
        private const string TableRow = "TableRow";
        private const string VariableType = "Variable";
        private const string floatType = "Float";
        private const string Float2Byte = "Float2Byte";
        private const string UInt32BigEndian = "UInt32BigEndian";
        /// <summary>
        /// Equals the number of entries in each of the two register lists below, so the
        /// BackupAndRestore menu is hidden only once ten such commands are all out of the user's
        /// reach.
        /// </summary>
        private const int TotalBackupAndRestoreCmd = 10;
        private const string BackupAndRestore = "BackupAndRestore";
        private const string FactorySettingsWidget = "FactorySettingWidget";

        /// <summary>
        /// A command whose RegisterNumber is in either list is counted toward
        /// BackupRestoreCmdCounter instead of being matched to a menu item by name.
        /// </summary>
        private static List<ushort> RTSACPBackupAndRestoreList = new List<ushort>() { 8526, 8527, 8528, 8529, 8530, 8531, 8532, 8533, 8534, 8536 };
        private static List<ushort> ModbusBackupAndRestoreList = new List<ushort>() { 9526, 9527, 9528, 9529, 9530, 9531, 9532, 9533, 9534, 9536 };
        /// <summary>
        /// Reset only by AddMenuItemsToList, so counts from repeated GetMenuNamesToHide calls
        /// without a new menu pass add up.
        /// </summary>
        private static int BackupRestoreCmdCounter = 0;

        /// <summary>
        /// The level of the currently logged in user.
        /// </summary>
        public static int CurrentUserLevel = 0;

        /// <summary>
        /// Collects from DetailedSetUpWidget children into the control and category lists and from
        /// ValveControlWidget children into the button list; only direct children are checked by
        /// widget name, and their descendants are walked recursively. A null element leaves the
        /// previous lists untouched.
        /// </summary>
        public static void FindAllUIControls(IConfigurationElement widgetElement)
        {
            if (widgetElement != null)
            {
                // The three lists are recreated here because the Add methods only append;
                // MenuItemList is not touched.
                UIControlList = new List<IConfigurationElement>();
                ParameterCategoryList = new List<IConfigurationElement>();
                ButtonControlList = new List<IConfigurationElement>();
                foreach (IConfigurationElement child in widgetElement.Children)
                {
                    if (child.Name.Equals(DetailedSetUpWidget))
                    {
                        AddControlToList(child);
                    }
                    if (child.Name.Equals(ValveControlWidget))
                    {
                        AddButtonToList(child);
                    }
                }
            }
        }

        /// <summary>
        /// Works like FindAllUIControls but also takes FactorySettingWidget children and collects
        /// no buttons, so ButtonControlList ends up empty and ModifyButtonAttribute then does
        /// nothing.
        /// </summary>
        public static void AddAllConfigurableControlsToList(IConfigurationElement widgetElement)
        {
            if (widgetElement != null)
            {
                UIControlList = new List<IConfigurationElement>();
                ParameterCategoryList = new List<IConfigurationElement>();
                ButtonControlList = new List<IConfigurationElement>();
                foreach (IConfigurationElement child in widgetElement.Children)
                {
                    if (child.Name.Equals(DetailedSetUpWidget) || child.Name.Equals(FactorySettingsWidget))
                    {
                        AddControlToList(child);
                    }
                }
            }
        }

        /// <summary>
        /// Collects every element of type MenuItem below the direct MenuGroup children and resets
        /// the backup-and-restore counter, so it has to run before GetMenuNamesToHide.
        /// </summary>
        public static void AddMenuItemsToList(IConfigurationElement NavigationSection)
        {
            if (NavigationSection != null)
            {
                BackupRestoreCmdCounter = 0;
                MenuItemList = new List<IConfigurationElement>();
                foreach (IConfigurationElement child in NavigationSection.Children)
                {
                    if (child.TypeOf.Equals(MenuGroupTypeName))
                    {
                        AddToMenuItemList(child);
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first walk that appends to UIControlList and ParameterCategoryList, which must
        /// already exist; a "VA_" element that has children is both added and walked into.
        /// </summary>
        public static void AddControlToList(IConfigurationElement element)
        {
            foreach (IConfigurationElement child in element.Children)
            {
                if (child.Name != null && child.Name.StartsWith(VariableNameIdentifier))
                {
                    UIControlList.Add(child);
                }
                // Only elements with children can count as categories, so an empty "Cat_" element
                // is never collected.
                if (child.Children.Count > 0)
                {
                    if (child.Name != null && child.Name.StartsWith(ParameterCategoryNameIdentifier))
                    {
                        ParameterCategoryList.Add(child);
                    }
                    AddControlToList(child);
                }
            }
        }

        /// <summary>
        /// Appends every descendant of type MenuItem at any depth, including menu items nested
        /// inside other menu items.
        /// </summary>
        public static void AddToMenuItemList(IConfigurationElement element)
        {
            foreach (IConfigurationElement child in element.Children)
            {
                if (child.TypeOf.Equals(MenuItem))
                {
                    MenuItemList.Add(child);
                }
                if (child.Children.Count > 0)
                {
                    AddToMenuItemList(child);
                }
            }
        }

        /// <summary>
        /// Depth-first walk keeping only ButtonDefinition and TextDefinition elements with the
        /// "VA_" prefix; other elements with that prefix are passed over but still walked into.
        /// </summary>
        public static void AddButtonToList(IConfigurationElement element)
        {
            foreach (IConfigurationElement child in element.Children)
            {
                if (child.Name != null && child is ButtonDefinition && child.Name.StartsWith(VariableNameIdentifier))
                {
                    ButtonControlList.Add(child);
                }
                else if (child.Name != null && child is TextDefinition && child.Name.StartsWith(VariableNameIdentifier))
                {
                    ButtonControlList.Add(child);
                }
                if (child.Children.Count > 0)
                {
                    AddButtonToList(child);
                }
            }
        }

        /// <summary>
        /// Returns the nearest ancestor, starting from the parent, whose TypeOf equals TypeToFind,
        /// climbing one level per recursive call, or null once the chain of parents ends.
        /// </summary>
        private static IConfigurationElement FindParent(IConfigurationElement ChildElement, string TypeToFind)
        {
            if (ChildElement.Parent != null && !string.IsNullOrEmpty(ChildElement.Parent.TypeOf) && ChildElement.Parent.TypeOf.Equals(TypeToFind))
            {
                return ChildElement.Parent;
            }
            if (ChildElement != null && ChildElement.Parent != null)
            {
                return FindParent(ChildElement.Parent, TypeToFind);
            }
            return null;
        }

        /// <summary>
        /// Applies each parameter's access levels and value settings to every collected control of
        /// the same name, matched case-sensitively; a parameter without a matching control has no
        /// effect. VA_ActuatorVariant is exempt from both level checks, so it is neither hidden nor
        /// disabled here.
        /// </summary>
        public static void ModifyUIAttribute(RegisterMappingParameter[] ParameterArray)
        {
            if (UIControlList != null && UIControlList.Count() > 0)
            {
                foreach (RegisterMappingParameter parameter in ParameterArray)
                {
                    List<IConfigurationElement> matchingControls = UIControlList.Where(x => x.Name.Equals(parameter.Name)).ToList();
                    foreach (ConfigurationElement element in matchingControls)
                    {
                        ControlDefinition control = (ControlDefinition)(element as ElementDefinition);
                        if (control != null)
                        {
                            if (!parameter.Name.Equals("VA_ActuatorVariant"))
                            {
                                // A read level of 0 hides the control from every user; otherwise
                                // the control stays when CurrentUserLevel reaches the read level,
                                // e.g. read level 3 needs user level 3 or more. A hidden control
                                // is also removed from its parent.
                                if (parameter.ReadUserLevel == 0 || CurrentUserLevel < parameter.ReadUserLevel)
                                {
                                    control.Visible = false;
                                    ConfigurationElement parent = control.Parent as ConfigurationElement;
                                    if (parent != null)
                                    {
                                        parent.RemoveElement(control);
                                    }
                                }
                            }
                            // Hidden controls skip all settings below, so only controls the user
                            // can see get limits and can be disabled.
                            if (control != null && control.Visible)
                            {
                                // KKSNumber parameters, and those whose VariableType is not
                                // Variable, keep their current limits and formatting; only the
                                // write-level check below applies to them.
                                if (string.IsNullOrEmpty(parameter.DataType) || !parameter.DataType.Equals("KKSNumber"))
                                {
                                    if (parameter.VariableType.Equals(VariableType))
                                    {
                                        if (!string.IsNullOrEmpty(parameter.MinValue))
                                        {
                                            control.Minimum = parameter.MinValue;
                                        }
                                        if (!string.IsNullOrEmpty(parameter.MaxValue))
                                        {
                                            control.Maximum = parameter.MaxValue;
                                        }
                                        control.FormatString = parameter.FormatString;
                                        control.Formatter = parameter.Formatter;
                                        if (string.IsNullOrEmpty(parameter.Unit))
                                        {
                                            control.ShowUnit = false;
                                        }
                                        else
                                        {
                                            control.ShowUnit = true;
                                        }
                                        if (!string.IsNullOrEmpty(parameter.IncrementBy))
                                        {
                                            control.Interval = parameter.IncrementBy;
                                        }
                                        if (!string.IsNullOrEmpty(parameter.DataType))
                                        {
                                            control.DataType = parameter.DataType;
                                            // For these types the input length is that of the
                                            // largest value plus one step: MaxValue "100" and
                                            // IncrementBy "0.5" give "100.5", so MaxLength 5, and
                                            // a negative MinValue adds one for the sign, giving 6.
                                            // If either value fails to parse, MaxLength keeps its
                                            // former value before that extra one is added.
                                            if (parameter.DataType.Equals(floatType) || parameter.DataType.Equals(Float2Byte) || parameter.DataType.Equals(UInt32BigEndian))
                                            {
                                                double maxValue, increment;
                                                if (double.TryParse(parameter.MaxValue, out maxValue) && double.TryParse(parameter.IncrementBy, out increment))
                                                {
                                                    control.MaxLength = Convert.ToString(maxValue + increment).Length;
                                                }
                                                double minValue;
                                                if (double.TryParse(parameter.MinValue, out minValue) && minValue < 0d)
                                                {
                                                    control.MaxLength += 1;
                                                }
                                            }
                                            else
                                            {
                                                // Other data types use the length of the MaxValue
                                                // text as written, e.g. "255" gives 3, or 4 when
                                                // MinValue parses to a negative integer such as
                                                // "-10".
                                                int minValue = 0;
                                                if (int.TryParse(parameter.MinValue, out minValue) && minValue < 0)
                                                {
                                                    control.MaxLength = Convert.ToString(parameter.MaxValue).Length + 1;
                                                }
                                                else
                                                {
                                                    control.MaxLength = Convert.ToString(parameter.MaxValue).Length;
                                                }
                                            }
                                        }
                                    }
                                }
                                if (!parameter.Name.Equals("VA_ActuatorVariant"))
                                {
                                    // A write level of 0 disables the control for every user;
                                    // otherwise it stays as it was once CurrentUserLevel reaches
                                    // the write level. This step never enables a control.
                                    if (parameter.WriteUserLevel == 0 || parameter.WriteUserLevel > CurrentUserLevel)
                                    {
                                        control.Enabled = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the names to hide as one string in which every name ends with a comma, e.g.
        /// "X,BackupAndRestore,RTSActuatorType,", or an empty string. A command hides a menu item
        /// when its write level is 0 or above CurrentUserLevel, and several menu items of the same
        /// name each add that name again. The actuator variant check runs even when no menu items
        /// were collected.
        /// </summary>
        public static string GetMenuNamesToHide(RegisterMapping ObjRegisterMap)
        {
            string menuNames = string.Empty;
            if (MenuItemList != null && MenuItemList.Count > 0 && ObjRegisterMap.Commands != null)
            {
                foreach (RegisterMappingCommand CommandAttribute in ObjRegisterMap.Commands)
                {
                    // Backup-and-restore commands are counted instead of matched by name, and the
                    // BackupAndRestore entry is added only when the count reaches exactly ten, so
                    // it appears at most once per counter reset.
                    if (RTSACPBackupAndRestoreList.Contains(CommandAttribute.RegisterNumber) || ModbusBackupAndRestoreList.Contains(CommandAttribute.RegisterNumber))
                    {
                        if (CurrentUserLevel < CommandAttribute.WriteUserLevel || CommandAttribute.WriteUserLevel == 0)
                        {
                            BackupRestoreCmdCounter++;
                            if (BackupRestoreCmdCounter == TotalBackupAndRestoreCmd)
                            {
                                menuNames += "BackupAndRestore,";
                            }
                        }
                    }
                    else
                    {
                        List<IConfigurationElement> matchingMenuItems = MenuItemList.Where(x => x.Name.Equals(CommandAttribute.Name)).ToList();
                        foreach (ConfigurationElement menuItem in matchingMenuItems)
                        {
                            if (CurrentUserLevel < CommandAttribute.WriteUserLevel || CommandAttribute.WriteUserLevel == 0)
                            {
                                menuNames = menuNames + menuItem.Name + ",";
                            }
                        }
                    }
                }
            }
            // The RTSActuatorType menu follows the read level of VA_ActuatorVariant, the parameter
            // ModifyUIAttribute leaves visible regardless of level; only the first parameter of
            // that name is checked.
            if (ObjRegisterMap.Parameters != null)
            {
                RegisterMappingParameter actuatorVariant = ObjRegisterMap.Parameters.Where(p => p.Name.Equals("VA_ActuatorVariant")).FirstOrDefault();
                if (actuatorVariant != null)
                {
                    if (CurrentUserLevel < actuatorVariant.ReadUserLevel || actuatorVariant.ReadUserLevel == 0)
                    {
                        menuNames += "RTSActuatorType,";
                    }
                }
            }
            return menuNames;
        }

        /// <summary>
        /// Disables collected buttons and text elements whose command write level is 0 or above
        /// CurrentUserLevel, matched by name; it never re-enables them, and after
        /// AddAllConfigurableControlsToList the empty list makes it do nothing.
        /// </summary>
        internal static void ModifyButtonAttribute(RegisterMappingCommand[] CommandMappingArray)
        {
            if (ButtonControlList != null && ButtonControlList.Count > 0)
            {
                foreach (RegisterMappingCommand CommandAttribute in CommandMappingArray)
                {
                    List<IConfigurationElement> matchingButtons = ButtonControlList.Where(x => x.Name.Equals(CommandAttribute.Name)).ToList();
                    foreach (ConfigurationElement element in matchingButtons)
                    {
                        if (CurrentUserLevel < CommandAttribute.WriteUserLevel || CommandAttribute.WriteUserLevel == 0)
                        {
                            if (element is ButtonDefinition)
                            {
                                (element as ButtonDefinition).Enabled = false;
                            }
                            else if (element is TextDefinition)
                            {
                                (element as TextDefinition).Enabled = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes collected categories the user may not see. If CategoryVisibility is 0 or above
        /// CurrentUserLevel, the category is removed and an emptied parent is cleaned up through
        /// RemoveTabItem; otherwise, if ParametersVisibility is 0 or above that level, the category
        /// is removed too, but its parent stays even when left empty.
        /// </summary>
        public static void ModifyParameterCategoryAttribute(RegisterMappingParameterCategory[] ParameterCategories)
        {
            if (ParameterCategoryList != null && ParameterCategoryList.Count > 0)
            {
                foreach (RegisterMappingParameterCategory ParameterCategoryAttribute in ParameterCategories)
                {
                    List<IConfigurationElement> matchingCategories = ParameterCategoryList.Where(x => x.Name.Equals(ParameterCategoryAttribute.Name)).ToList();
                    foreach (ConfigurationElement category in matchingCategories)
                    {
                        if (ParameterCategoryAttribute.CategoryVisibility == 0 || ParameterCategoryAttribute.CategoryVisibility > CurrentUserLevel)
                        {
                            IConfigurationElement parent = category.Parent;
                            (parent as ConfigurationElement).RemoveElement(category);
                            if (parent.Children.Count == 0)
                            {
                                RemoveTabItem(parent);
                            }
                        }
                        else if (ParameterCategoryAttribute.ParametersVisibility == 0 || ParameterCategoryAttribute.ParametersVisibility > CurrentUserLevel)
                        {
                            IConfigurationElement parent = category.Parent;
                            (parent as ConfigurationElement).RemoveElement(category);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Climbs from an element whose child was just removed, deleting containers that are empty
        /// or show only hidden children, until it removes a tab item or reaches an element with
        /// something visible. Example: for tab, group and category, removing the category empties
        /// the group, which is removed from the tab; the tab is then empty and removed from its own
        /// parent.
        /// </summary>
        private static void RemoveTabItem(IConfigurationElement ParentElement)
        {
            if (ParentElement is TabItemDefinition && ParentElement.Children.Count == 0)
            {
                TabItemDefinition tabItem = ParentElement as TabItemDefinition;
                tabItem.Parent.RemoveElement(tabItem);
                return;
            }
            if (ParentElement.Children.Count > 0)
            {
                // Each child is cast to ControlDefinition to read Visible; when all of them are
                // hidden, the element is removed and the climb continues from its parent.
                int hiddenCount = ParentElement.Children.Where(chilElement => !((ControlDefinition)chilElement).Visible).Count();
                if (ParentElement.Children.Count == hiddenCount)
                {
                    IConfigurationElement grandParent = ParentElement.Parent;
                    grandParent.RemoveElement(ParentElement);
                    RemoveTabItem(grandParent);
                }
                return;
            }
            // An empty element that is not a tab item is removed from its parent, and the same
            // check repeats one level up.
            if (ParentElement.Children.Count == 0)
            {
                IConfigurationElement grandParent = ParentElement.Parent;
                grandParent.RemoveElement(ParentElement);
                RemoveTabItem(grandParent);
            }
        }

        /// <summary>
        /// Returns the nearest ancestor of type T, walking up the Parent chain from the parent, or
        /// default(T), which is null for a reference type, when none matches.
        /// </summary>
        private static T FindParentElement<T>(IConfigurationElement Element) where T : IConfigurationElement
        {
            T parentElement = default(T);
            for (IConfigurationElement current = Element.Parent; current != null; current = current.Parent)
            {
                if (current is T)
                {
                    parentElement = (T)current;
                    break;
                }
            }
            return parentElement;
        }

        /// <summary>
        /// Sets each collected control's Enabled from the given level alone: a level at least
        /// AccessToUserLevel enables, otherwise disables, so unlike the parameter overload this can
        /// re-enable controls. Controls already removed from the tree are still in the list and are
        /// updated as well.
        /// </summary>
        public static void ModifyUIAttribute(int loggedInUserLevel, bool IsBLE = false)
        {
            if (UIControlList != null && UIControlList.Count() > 0)
            {
                foreach (ConfigurationElement element in UIControlList)
                {
                    ControlDefinition control = (ControlDefinition)(element as ElementDefinition);
                    if (control != null)
                    {
                        if (loggedInUserLevel >= control.AccessToUserLevel)
                        {
                            control.Enabled = true;
                        }
                        else
                        {
                            control.Enabled = false;
                        }
                    }
                }
                // Without BLE the first control named VA_BLENameFormat is removed from its parent,
                // though it remains in UIControlList.
                if (!IsBLE)
                {
                    ControlDefinition bleNameControl = UIControlList.Where(UIEle => UIEle.Name.Equals("VA_BLENameFormat")).FirstOrDefault() as ControlDefinition;
                    if (bleNameControl != null && bleNameControl.Parent != null)
                    {
                        bleNameControl.Parent.RemoveElement(bleNameControl);
                        bleNameControl = null;
                    }
                }
            }
        }
    }
}
