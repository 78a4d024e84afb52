/*
 * Wraps one plug-in as a UI command that makes it the active plug-in through the feature switching
 * service and shows a check mark on its triggers while it is active.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Nokia.CareSuite.ServiceToolFramework.FeatureConfiguration;
using Nokia.CareSuite.WinForms.Views;
using Nokia.RD.PlugIn;

namespace Nokia.CareSuite.ServiceToolApplicationUI
{
    //! Plug-in selection command
	/*! Command for specific plug-in 
    */
    public class SelectPlugInCommand : Command
    {
        //! member vars
        private readonly FeatureSwitchingService featureSwitchingService;
        private readonly PlugInItem plugInItem;
		
        //! constructor
        /*! 
          \param plugInItem plug-in
          \param switchingService switching service

        */
        [CLSCompliant(false)]
        public SelectPlugInCommand(PlugInItem plugInItem,FeatureSwitchingService switchingService)
            :base( "Application.SelectPlugIn." + plugInItem.Name)
        {
        	
            this.plugInItem = plugInItem;
            featureSwitchingService = switchingService;
            // The predicate passed with the handler returns true unconditionally.
            AddHandler(new CommandHandler(ShowSelectedPluginViaService, () => true));
        }
        
        //! plug-in item
        public PlugInItem PlugInItem
        {
            get
            {
                return plugInItem;
            }
        }
        
        public override void UpdateCommand()
        {
            base.UpdateCommand();
            foreach (CommandTrigger item in CommandTriggers)
            {
                // Triggers are checked only when the service reports this item as the active
                // plug-in.
                item.Checked = featureSwitchingService.ActivePlugIn == PlugInItem;
            }
        }

        protected void ShowSelectedPluginViaService()
        {
            // Selecting the plug-in that is already active returns early instead of asking the
            // service to switch again.
            if (featureSwitchingService.ActivePlugIn == plugInItem)
            {
                return;
            }
            featureSwitchingService.SwitchToPlugInItem(plugInItem);
        }
    }
}
