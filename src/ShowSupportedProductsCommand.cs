namespace Nokia.CareSuite.ServiceToolApplicationUI
{
    using Nokia.CareSuite.WinForms.Views;

    /// <summary>
    ///   A command which can be used to start the SupportedProductsForm
    /// </summary>
    public class ShowSupportedProductsCommand : Command
    {
        /// <summary>
        ///   Initializes a new instance of the <see cref="ShowSupportedProductsCommand"/> class.
        /// </summary>
        public ShowSupportedProductsCommand()
            : base("Help.SupportedProducts")
        {
        }
    }
}
