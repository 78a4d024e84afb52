/*
 * Builds a ToolItem for a Feature, with text and visibility from the feature and its icon from the
 * feature's first plug-in type, and adds a select-plug-in command only for features that are not
 * device consumers.
 */
using System;
using Nokia.CareSuite.ApplicationUI;
using Nokia.CareSuite.PlugIns;
using Nokia.CareSuite.Framework.Model;
using Nokia.CareSuite.ServiceToolApplicationUI.Properties;

namespace Nokia.CareSuite.ServiceToolApplicationUI
{
    /// <summary>
    /// Factory class for creating ToolItems for Features.
    /// </summary>
    internal class FeatureToolItemFactory
    {
        /// <summary>
        /// Creates a tool item from the parameters
        /// </summary>
        /// <param name="feature">Feature</param>
        /// <returns>ToolItem</returns>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="feature"/> is null</exception>
        public static ToolItem Create(Feature feature)
        {
            if(feature == null)
            {
                throw new ArgumentNullException("feature", Resources.ArgumentNullException_CreateToolItem_FeatureSetting);
            }

            // An empty plug-in list throws the same exception as a null one, so index 0 below
            // always exists.
            if (feature.PlugIns == null || feature.PlugIns.Count == 0)
            {
                throw new ArgumentNullException("feature.PlugIns", Resources.ArgumentNullException_CreateToolItem_FeatureSettingPlugIn);
            }

            // Only the first plug-in sets the icon and the command; any others are ignored.
            PlugInInfoProvider plugInInfoProvider = new PlugInInfoProvider(feature.PlugIns[0].PlugInType);
            IPlugInInfo pluginInfo = plugInInfoProvider.GetPlugInInfo();
            ToolItem toolItem = new ToolItem(feature.Name);
            // Tag keeps the source Feature reachable from the item.
            toolItem.Tag = feature;

            toolItem.Text = feature.Name;
            toolItem.Icon = pluginInfo.PlugInIcon;
            // A disabled feature still gets an item; it is only hidden.
            toolItem.Visible = feature.Enabled;

            if (!FeatureNavigationHandler.IsDeviceConsumer(feature))
            {
                FeatureNavigationHandler.SetTriggerToSelectPlugInCommand(feature.PlugIns[0], toolItem);
            }

            return toolItem;
        }
    }
}
