namespace DataGenerator.Views.StartUp
{
    public partial class DefaultsView
    {
        /// <summary>
        /// Only loads the XAML; this code-behind adds no behaviour of its own.
        /// </summary>
        public DefaultsView()
        {
            InitializeComponent();
        }
    }
}
