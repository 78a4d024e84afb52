namespace Nokia.CareSuite.SamplePlugIns
{
    using Nokia.CareSuite.WinForms.Views;
    using Nokia.RD.PlugIn.Attributes;
    using Nokia.CareSuite.ServiceToolFramework.FeatureConfiguration;

    /// <summary>
    /// A feature that needs no device.
    /// </summary>
    [PlugIn(Name = "Notes", MenuText = "Notes")]
    [Feature("Notes")]
    public class NotesView : UserControlView
    {
    }
}
