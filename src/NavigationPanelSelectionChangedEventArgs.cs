namespace Nokia.CareSuite.ServiceToolApplicationUI
{
    using System;

    /// <summary>
    /// Tells that the navigation panel's selection changed. The selection is the panel's live
    /// object, so handlers read it while they run.
    /// </summary>
    internal sealed class NavigationPanelSelectionChangedEventArgs : EventArgs
    {
        internal NavigationPanelSelectionChangedEventArgs(NavigationPanelSelectionItem selection)
        {
            this.Selection = selection;
        }

        internal NavigationPanelSelectionItem Selection { get; private set; }
    }
}
