/*
 * Builds a Tools menu item for a feature from its first plug-in, which counts as the primary one.
 * A null feature, or one without plug-ins, raises ArgumentNullException. The icon comes from the
 * plug-in info of that first plug-in's type, and the feature is stored in the item's Tag. Unless
 * FeatureNavigationHandler counts the feature as a device consumer, the first plug-in and the item
 * are handed to its SetTriggerToSelectPlugInCommand.
 */
using System;
using System.Windows.Forms;
using Nokia.CareSuite.Framework.Model;
using Nokia.CareSuite.PlugIns;
using Nokia.CareSuite.ServiceToolApplicationUI.Properties;

namespace Nokia.CareSuite.ServiceToolApplicationUI
{
    /// <summary>
    /// Factory class for creating Tools menu items for Features.
    /// </summary>
    internal class FeatureToolStripMenuItemFactory
    {
        /// <summary>
        /// Creates a menu item from the parameters
        /// </summary>
        /// <param name="feature">Feature</param>
        /// <returns>ToolStripMenuItem</returns>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="feature"/> is null</exception>
        public static ToolStripMenuItem Create(Feature feature)
        {
            if (feature == null)
            {
                throw new ArgumentNullException("feature", Resources.ArgumentNullException_CreateToolStripMenuItem_FeatureSetting);
            }

            // An empty list is rejected as well as null, because the first plug-in is read below.
            if (feature.PlugIns == null || feature.PlugIns.Count == 0)
            {
                throw new ArgumentNullException("feature.PlugIns", Resources.ArgumentNullException_CreateToolStripMenuItem_FeatureSettingPlugIn);
            }

            IPlugInInfo pluginInfo = new PlugInInfoProvider(feature.PlugIns[0].PlugInType).GetPlugInInfo();
            ToolStripMenuItem menuItem = new ToolStripMenuItem(feature.Name, pluginInfo.PlugInIcon);
            menuItem.Tag = feature;
            // Visibility is copied from Enabled only once, when the item is created.
            menuItem.Visible = feature.Enabled;

            if (!FeatureNavigationHandler.IsDeviceConsumer(feature))
            {
                FeatureNavigationHandler.SetTriggerToSelectPlugInCommand(feature.PlugIns[0], menuItem);
            }

            return menuItem;
        }
    }
}
