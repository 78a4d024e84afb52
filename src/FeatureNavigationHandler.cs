/*
 * Builds the feature navigation, shown both as tool items in a Tools control and as entries in a
 * drop-down menu, and keeps both in step with the plug-in control's feature list. The constructor
 * lifts the menu's existing entries, other than the separator, out of the menu and holds them
 * aside. CreateFeatureNavigationItems must then be called to register select-plug-in commands, add
 * one tool item and one menu item per feature, and re-append the held entries after the separator.
 * Every lookup, sort, enable and visibility change finds items by the Feature stored in their Tag.
 * Device changes drop and re-attach command triggers so each feature's items are bound to at most
 * one plug-in, while event handlers re-sort on order changes, update visibility on feature data
 * changes and select the tool item of the active plug-in.
 */
namespace Nokia.CareSuite.ServiceToolApplicationUI
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows.Forms;

    using Nokia.CareSuite.ApplicationUI;
    using Nokia.CareSuite.ApplicationUI.Controls;
    using Nokia.CareSuite.Framework.Commands;
    using Nokia.CareSuite.Framework.Diagnostics;
    using Nokia.CareSuite.Framework.Model;
    using Nokia.CareSuite.ServiceToolApplicationUI.Properties;
    using Nokia.CareSuite.ServiceToolFramework.FeatureConfiguration;
    using Nokia.CareSuite.WinForms.Views;
    using Nokia.CareSuite.Connectivity;

    internal class FeatureNavigationHandler
    {
        private readonly ServiceToolMainframeController m_MainframeController;
        private readonly Tools m_Tools;
        private readonly ToolStripMenuItem m_Menu;
        /// <summary>
        /// Not readonly because it is assigned in GetFeatureActivationPolicy rather than directly
        /// in the constructor.
        /// </summary>
        private IFeatureActivationPolicy m_FeatureActivationPolicy;
        private readonly FeatureSwitchingService m_FeatureSwitchingService;
        /// <summary>
        /// The menu's original entries, minus the separator, captured once by the constructor and
        /// appended after the feature items by AddAdditionalToolStripMenuItems.
        /// </summary>
        private readonly ArrayList m_AdditionalItemsAfterTools = new ArrayList();
        /// <summary>
        /// Marks the boundary between feature items and the held entries in the menu; the enable,
        /// disable and visibility loops stop when they reach it.
        /// </summary>
        private readonly ToolStripSeparator m_MenuItemSeparator;

        public FeatureNavigationHandler(ServiceToolMainframeController serviceToolMainframeController,
            Tools tools,
            ToolStripMenuItem menu,
            ToolStripSeparator menuItemSeparator)
        {
            m_MainframeController = serviceToolMainframeController;
            // Subscribed before any feature items exist; if the event fires while the tool list is
            // empty, the handler just clears the selection.
            m_MainframeController.ActivePlugInChanged += OnActivePlugInChanged;

            m_Tools = tools;
            m_Menu = menu;
            m_MenuItemSeparator = menuItemSeparator;

            // The policy and the switching service must be fetched before
            // CreateFeatureNavigationItems, which builds commands with the service and checks
            // activation with the policy.
            GetFeatureActivationPolicy();
            m_FeatureSwitchingService = m_MainframeController.ApplicationCore.ServiceManager.GetService<FeatureSwitchingService>();
            // This must run before CreateFeatureNavigationItems; otherwise the feature items it
            // adds would be captured as additional entries and then cleared.
            CreateCollectionOfAdditionalToolStripItemsAfterSeparator();
        }

        private void GetFeatureActivationPolicy()
        {
            m_FeatureActivationPolicy = m_MainframeController.ApplicationCore.ServiceManager.GetService<IFeatureActivationPolicy>();
        }

        private void CreateCollectionOfAdditionalToolStripItemsAfterSeparator()
        {
            // The separator is left out so that it can be re-added only when there is something on
            // both sides of it.
            foreach (ToolStripItem menuItem in m_Menu.DropDownItems)
            {
                if (menuItem != m_MenuItemSeparator)
                {
                    m_AdditionalItemsAfterTools.Add(menuItem);
                }
            }

            // The entries leave the menu but stay referenced in m_AdditionalItemsAfterTools.
            m_Menu.DropDownItems.Clear();
        }
        
        private void MoveFeatureToolItem(Feature feature, int newIndex)
        {
            int originalIndex;
            ToolItem item = FindFeatureToolItem(feature, out originalIndex);
            // No matching item means the index is -1, so nothing is moved.
            if (item == null || item.Tag == null || !(item.Tag as Feature).Equals(feature))
            {
                return;
            }

            m_Tools.ToolItems.Move(item, originalIndex, newIndex);
        }

        private void MoveFeatureToolStripItem(Feature feature, int newIndex)
        {
            int originalIndex;
            ToolStripItem item = FindFeatureToolStripItem(feature, out originalIndex);
            if (item == null || item.Tag == null || !(item.Tag as Feature).Equals(feature))
            {
                return;
            }
            // Removing first shifts later items down by one, so inserting at newIndex gives the
            // final position. For example, moving index 1 to 3 in [a,F,b,c,d] gives [a,b,c,d] and
            // then [a,b,c,F,d].
            ToolStripItem tempItem = m_Menu.DropDownItems[originalIndex];
            m_Menu.DropDownItems.Remove(tempItem);
            m_Menu.DropDownItems.Insert(newIndex, tempItem);
        }

        private ToolItem FindFeatureToolItem(Feature feature, out int index)
        {
            // Linear search returning the first item whose Tag matches the feature under ==, with
            // its position.
            for (int i = 0; i < m_Tools.ToolItems.Count; i++)
            {
                Feature featureSetting = m_Tools.ToolItems[i].Tag as Feature;

                if (featureSetting != null && featureSetting == feature)
                {
                    index = i;
                    return m_Tools.ToolItems[i];
                }
            }

            // Callers use a null result or index -1 as "not found".
            index = -1;
            return null;
        }

        private ToolStripItem FindFeatureToolStripItem(Feature feature, out int index)
        {
            // Same search as FindFeatureToolItem, but over the menu entries, including the
            // separator and the held entries, whose Tags are not features.
            for (int i = 0; i < m_Menu.DropDownItems.Count; i++)
            {
                Feature featureSetting = m_Menu.DropDownItems[i].Tag as Feature;

                if (featureSetting != null && featureSetting == feature)
                {
                    index = i;
                    return m_Menu.DropDownItems[i];
                }
            }

            index = -1;
            return null;
        }

        private void SortFeatureToolItems()
        {
            // Moving the i-th feature to index i leaves indices 0..i-1 holding the earlier
            // features, so one pass matches the feature order. For example, items [B,A,C] with
            // features [A,B,C]: at i=0, A moves from 1 to 0, giving [A,B,C]; B and C are then
            // already in place.
            for (int i = 0; i < m_MainframeController.PlugInControl.Features.Count; i++)
            {
                Feature feature = m_MainframeController.PlugInControl.Features[i];

                int originalIndex;
                FindFeatureToolItem(feature, out originalIndex);
                MoveFeatureToolItem(feature, i);
            }
        }

        private void SortFeatureToolStripItems()
        {
            // Feature entries occupy the first slots, so the separator and held entries remain
            // after them as the features are moved to indices 0..N-1.
            for (int i = 0; i < m_MainframeController.PlugInControl.Features.Count; i++)
            {
                Feature feature = m_MainframeController.PlugInControl.Features[i];

                int originalIndex;
                FindFeatureToolStripItem(feature, out originalIndex);
                MoveFeatureToolStripItem(feature, i);
            }
        }

        private void CreateSelectPlugInCommandAndAddToRepository(Feature feature)
        {
            if (feature == null)
            {
                throw new ArgumentNullException("feature", Resources.ArgumentNullException_CreateSelectPlugInCommandAndAddToRepository_FeatureSetting);
            }

            // An empty plug-in list is rejected with the same exception type as a null one; since
            // CreateFeatureNavigationItems calls this, such a feature stops item creation.
            if (feature.PlugIns == null || feature.PlugIns.Count == 0)
            {
                throw new ArgumentNullException("feature.PlugIns", Resources.ArgumentNullException_CreateSelectPlugInCommandAndAddToRepository_FeatureSettingPlugIn);
            }

            // One SelectPlugInCommand per plug-in, sharing the switching service. Other methods
            // later look them up under "Application.SelectPlugIn." plus the plug-in name.
            foreach (Nokia.RD.PlugIn.PlugInItem plugInItem in feature.PlugIns)
            {
                SelectPlugInCommand selectPlugInCommand = new SelectPlugInCommand(plugInItem, m_FeatureSwitchingService);
                CommandRepository.AddCommand(selectPlugInCommand);
            }
        }

        internal void CreateFeatureNavigationItems()
        {
            // Subscribed here rather than in the constructor, so sorting only starts once feature
            // items exist.
            m_MainframeController.PlugInControl.FeatureSettingsOrderChanged += OnFeatureSettingsOrderChanged;

            foreach (Feature feature in m_MainframeController.PlugInControl.Features)
            {
                // Each feature's data change re-runs UpdateToolVisibilities over all items.
                feature.DataChanged += OnFeatureSettingDataChanged;

                CreateSelectPlugInCommandAndAddToRepository(feature);

                // Feature i gets its tool item and menu item at the same index i, because the menu
                // was emptied in the constructor.
                ToolItem toolItem = FeatureToolItemFactory.Create(feature);
                ToolStripMenuItem menuItem = FeatureToolStripMenuItemFactory.Create(feature);

                m_Tools.ToolItems.Add(toolItem);
                m_Menu.DropDownItems.Add(menuItem);
            }

            AddAdditionalToolStripMenuItems();
        }

        private void AddAdditionalToolStripMenuItems()
        {
            // The separator is added only when there are both feature items and held entries. For
            // example, 3 features and 2 held entries give [f1,f2,f3,separator,x1,x2]; no features
            // gives [x1,x2].
            if (m_Menu.DropDownItems.Count > 0 && m_AdditionalItemsAfterTools.Count > 0)
            {
                m_Menu.DropDownItems.Add(m_MenuItemSeparator);
            }

            // With no held entries, the empty array adds nothing.
            m_Menu.DropDownItems.AddRange((ToolStripItem[])m_AdditionalItemsAfterTools.ToArray(typeof(ToolStripItem)));
        }

        internal void SetFeaturesEnabledStatusBasedOnDevice(IDevice device)
        {
            // Old triggers must be removed first; otherwise the triggers attached in the next step
            // would accumulate on top of those from a previous device.
            RemoveTriggersFromSelectPluginCommands();
            SetToolAndMenuItemEnabledStatusBasedOnDevice(device);
        }

        private void RemoveTriggersFromSelectPluginCommands()
        {
            foreach (Feature featureSetting in m_MainframeController.PlugInControl.Features)
            {
                foreach (Nokia.RD.PlugIn.PlugInItem plugInItem in featureSetting.PlugIns)
                {
                    // Entries that are not SelectPlugInCommand give null and are skipped.
                    SelectPlugInCommand selectPlugInCommand = CommandRepository.Commands["Application.SelectPlugIn." + plugInItem.Name] as SelectPlugInCommand;

                    if (selectPlugInCommand != null)
                    {
                        // Toolset item command triggers are not un-registered by disposing them.
                        // Dispose them first (do the unregistering), then remove all items from command triggers.
                        foreach (CommandTrigger trigger in selectPlugInCommand.CommandTriggers)
                        {
                            trigger.Dispose();
                        }

                        // Emptying the collection after the loop keeps the disposal loop from
                        // changing the collection while it is being enumerated.
                        selectPlugInCommand.CommandTriggers.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Checks whether a feature can be activated.
        /// </summary>
        private bool CanFeatureBeActivated(IDevice device, Nokia.RD.PlugIn.PlugInItem plugInItem)
        {
            // An empty key, which comes from a plug-in type without a FeatureAttribute, leaves the
            // result false without asking the policy.
            KeyValuePair<string, string> feature = GetFeatureFromPlugInItem(plugInItem);
            bool canBeActivated = false;

            if (!string.IsNullOrEmpty(feature.Key))
            {
                // The policy is asked with the attribute name, the plug-in type's full name and
                // the device.
                canBeActivated = m_FeatureActivationPolicy.IsActive(feature.Key, feature.Value, device);
            }

            return canBeActivated;
        }

        /// <summary>
        /// Gets the feature site and feature name from the given plugIn item.
        /// </summary>
        private static KeyValuePair<string, string> GetFeatureFromPlugInItem(Nokia.RD.PlugIn.PlugInItem plugInItem)
        {
            FeatureAttribute att = FeatureAttributeReader.GetFeatureAttribute(plugInItem.PlugInType);

            if (att == null)
            {
                // A default pair has null Key and Value, which CanFeatureBeActivated treats as not
                // activatable.
                return new KeyValuePair<string, string>();
            }

            return new KeyValuePair<string, string>(att.Name, plugInItem.PlugInType.FullName);
        }

        /// <summary>
        /// Sets the feature's tool item enabled status based on selected device
        /// </summary>
        private void SetToolAndMenuItemEnabledStatusBasedOnDevice(IDevice device)
        {
            foreach (Feature feature in m_MainframeController.PlugInControl.Features)
            {
                // Decided once per feature, from its first plug-in or that plug-in's first
                // dependency.
                bool isDeviceConsumer = IsDeviceConsumer(feature);

                // Default state, if no plugin found that can be activated
                bool toolstripState = false;

                // Plug-ins are tried in order and both items are rewritten on each try, so the
                // state of the last plug-in checked wins. For example, with P1 not activatable and
                // P2 activatable, the items are disabled, then enabled and bound to P2, and P3 is
                // never checked. A feature with no plug-ins is left as it was.
                foreach (Nokia.RD.PlugIn.PlugInItem plugInItem in feature.PlugIns)
                {
                    // if there is no device, there is no need to check what plugins can be activated
                    if (!isDeviceConsumer)
                    {
                        toolstripState = true;
                    }
                    else
                    {
                        toolstripState = CanFeatureBeActivated(device, plugInItem);
                    }

                    int originalToolIndex;
                    ToolItem toolItem = FindFeatureToolItem(feature, out originalToolIndex);
                    int originalMenuIndex;
                    ToolStripItem menuItem = FindFeatureToolStripItem(feature, out originalMenuIndex);
                    
                    toolItem.Enabled = toolstripState;
                    menuItem.Enabled = toolstripState;

                    // Triggers are attached only for the plug-in that enabled the items, so a
                    // click selects that plug-in.
                    if (toolstripState == true)
                    {
                        SetTriggerToSelectPlugInCommand(plugInItem, toolItem);
                        SetTriggerToSelectPlugInCommand(plugInItem, menuItem);

                        // Break, because we found the plugin that can be activated
                        break;
                    }
                }
            }
        }

        internal static void SetTriggerToSelectPlugInCommand(Nokia.RD.PlugIn.PlugInItem plugInItem, ToolItem toolItem)
        {
            // Plug-ins without a registered command are skipped silently.
            if (!CommandRepository.Commands.Contains("Application.SelectPlugIn." + plugInItem.Name))
            {
                return;
            }
            SelectPlugInCommand selectPlugInCommand = CommandRepository.Commands["Application.SelectPlugIn." + plugInItem.Name] as SelectPlugInCommand;
            ToolItemCommandTrigger commandTrigger = new ToolItemCommandTrigger(toolItem);
            selectPlugInCommand.CommandTriggers.Add(commandTrigger);
            // UpdateCommand runs after the trigger is added, so the new trigger reflects the
            // command's current state.
            selectPlugInCommand.UpdateCommand();
        }

        internal static void SetTriggerToSelectPlugInCommand(Nokia.RD.PlugIn.PlugInItem plugInItem, ToolStripItem toolStripItem)
        {
            if (!CommandRepository.Commands.Contains("Application.SelectPlugIn." + plugInItem.Name))
            {
                return;
            }
            SelectPlugInCommand selectPlugInCommand = CommandRepository.Commands["Application.SelectPlugIn." + plugInItem.Name] as SelectPlugInCommand;
            // The cast expects the menu entry to be a ToolStripMenuItem, as made by
            // FeatureToolStripMenuItemFactory.
            ToolStripMenuItemCommandTrigger commandTrigger = new ToolStripMenuItemCommandTrigger(toolStripItem as ToolStripMenuItem);
            selectPlugInCommand.CommandTriggers.Add(commandTrigger);
            selectPlugInCommand.UpdateCommand();
        }

        internal static bool IsDeviceConsumer(Feature feature)
        {
            // Only the first plug-in and its first dependency are examined. A null feature, which
            // is what a Tag that is not a Feature gives, counts as not a device consumer.
            if (feature == null || feature.PlugIns.Count == 0 || feature.PlugIns[0] == null) return false;

            if (feature.PlugIns[0].Instance is IDeviceConsumer) return true;

            if (feature.PlugIns[0].Dependencies == null || feature.PlugIns[0].Dependencies.Count == 0 || feature.PlugIns[0].Dependencies[0] == null) return false;

            if (feature.PlugIns[0].Dependencies[0].Instance is IDeviceConsumer) return true;

            return false;
        }

        internal void EnableNonDeviceConsumerFeatures()
        {
            // Device-consumer items are left untouched; only the others are switched on.
            EnableNonDeviceConsumerFeatureToolItems();
            EnableNonDeviceConsumerFeatureToolStripItems();
        }

        private void EnableNonDeviceConsumerFeatureToolItems()
        {
            if (m_Tools == null || m_Tools.ToolItems == null)
            {
                return;
            }

            foreach (ToolItem toolItem in m_Tools.ToolItems)
            {
                // Tool items have no separator, so every tool item is examined.
                if (!IsDeviceConsumer(toolItem.Tag as Feature))
                {
                    toolItem.Enabled = true;
                }
            }
        }

        private void EnableNonDeviceConsumerFeatureToolStripItems()
        {
            if (m_Menu == null || m_Menu.DropDownItems == null)
            {
                return;
            }

            foreach (ToolStripItem toolStripItem in m_Menu.DropDownItems)
            {
                // separator ends the list of feature items
                if (toolStripItem == m_MenuItemSeparator)
                {
                    break;
                }

                if (!IsDeviceConsumer(toolStripItem.Tag as Feature))
                {
                    toolStripItem.Enabled = true;
                }
            }
        }

        internal void DisableFeatureAccess(bool affectsAlsoNonDeviceConsumerFeatures)
        {
            DisableToolItems(affectsAlsoNonDeviceConsumerFeatures);
            DisableToolStripItems(affectsAlsoNonDeviceConsumerFeatures);
        }

        private void DisableToolItems(bool affectsAlsoNonDeviceConsumerFeatures)
        {
            if (m_Tools == null || m_Tools.ToolItems == null)
            {
                return;
            }

            foreach (ToolItem toolItem in m_Tools.ToolItems)
            {
                // With the flag set, every item is disabled; otherwise only device-consumer items
                // are. For example, with false, a feature that does not consume a device stays
                // enabled.
                if (IsDeviceConsumer(toolItem.Tag as Feature) || affectsAlsoNonDeviceConsumerFeatures)
                {
                    toolItem.Enabled = false;
                }
            }
        }

        private void DisableToolStripItems(bool affectsAlsoNonDeviceConsumerFeatures)
        {
            if (m_Menu == null || m_Menu.DropDownItems == null)
            {
                return;
            }

            foreach (ToolStripItem toolstripItem in m_Menu.DropDownItems)
            {
                // separator ends the list of feature items
                if (toolstripItem == m_MenuItemSeparator)
                {
                    break;
                }

                if (IsDeviceConsumer(toolstripItem.Tag as Feature) || affectsAlsoNonDeviceConsumerFeatures)
                {
                    toolstripItem.Enabled = false;
                }
            }
        }

        private void UpdateToolVisibilities()
        {
            Feature toolFeature;
            foreach (ToolItem toolItem in m_Tools.ToolItems)
            {
                toolFeature = toolItem.Tag as Feature;
                // Items whose Tag is not a Feature keep their current visibility.
                if (toolFeature != null) toolItem.Visible = toolFeature.Enabled;
            }

            Feature menuFeature;
            foreach (ToolStripItem menuItem in m_Menu.DropDownItems)
            {
                // separator ends the list of feature items
                if (menuItem == m_MenuItemSeparator)
                {
                    break;
                }

                menuFeature = menuItem.Tag as Feature;
                if (menuFeature != null) menuItem.Visible = menuFeature.Enabled;
            }
        }

        private void OnFeatureSettingsOrderChanged(object sender, EventArgs e)
        {
            // The tool items and the menu are sorted separately; if the first sort throws, the
            // menu is not sorted.
            try
            {
                SortFeatureToolItems();
                SortFeatureToolStripItems();
            }
            catch (Exception ex)
            {
                // Basically this method should not throw any exceptions. However, to be on the safe side the possible unexpected exceptions are caught here.
                CareSuiteTracer<FeatureNavigationHandler>.WriteError(ex, "An error occurred while handling the FeatureSettingsOrderChanged event of the PlugInControl.");

                // The error is always traced, but it is reported only when an exception service is
                // available.
                if (m_MainframeController.ExceptionService != null)
                {
                    m_MainframeController.ExceptionService.ReportException(this.GetType().FullName, ex);
                }
            }
        }

        private void OnFeatureSettingDataChanged(object sender, EventArgs e)
        {
            try
            {
                UpdateToolVisibilities();
            }
            catch (Exception ex)
            {
                // Basically this method should not throw any exceptions. However, to be on the safe side the possible unexpected exceptions are caught here.
                CareSuiteTracer<FeatureNavigationHandler>.WriteError(ex, "An error occurred while handling the DataChanged event of a FeatureSetting.");

                if (m_MainframeController.ExceptionService != null)
                {
                    m_MainframeController.ExceptionService.ReportException(this.GetType().FullName, ex);
                }
            }
        }

        private void OnActivePlugInChanged(object sender, EventArgs e)
        {
            // Select the menu item and tool item corresponding the plug-in.
            bool foundMatchingFeature = false;

            // Every tool item is checked, so if several features contain the active plug-in, the
            // last one becomes selected.
            foreach (ToolItem toolItem in m_Tools.ToolItems)
            {
                Feature feature = toolItem.Tag as Feature;
                if (feature != null)
                {
                    if (feature.PlugIns.Contains(m_MainframeController.ActivePlugIn))
                    {
                        foundMatchingFeature = true;
                        m_Tools.SelectedItem = toolItem;
                    }

                    // Every registered select command of every feature is refreshed, not only
                    // those of the matching feature.
                    foreach (Nokia.RD.PlugIn.PlugInItem plugInItem in feature.PlugIns)
                    {
                        string commandKey = "Application.SelectPlugIn." + plugInItem.Name;
                        if (CommandRepository.Commands.Contains(commandKey))
                        {
                            SelectPlugInCommand selectPlugInCommand = CommandRepository.Commands[commandKey] as SelectPlugInCommand;
                            if (selectPlugInCommand != null)
                            {
                                selectPlugInCommand.UpdateCommand(); 
                            }
                        }
                    }
                }
            }

            // Clears the selection when no feature contains the active plug-in.
            if (!foundMatchingFeature)
            {
                m_Tools.SelectedItem = null;
            }
        }
    }
}
