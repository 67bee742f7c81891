/*
 * Adds a checked flag to an entity. Every set of IsChecked runs the CheckChanged hook and then
 * raises the property change, even when the value is unchanged.
 */
namespace SharedComponents.WpfEntities.Base
{
    public class CheckWpfEntity : BaseWpfEntity
    {
        #region Fields

        private bool _IsChecked;

        #endregion Fields

        #region Methods

        protected virtual void CheckChanged()
        {
        }

        #endregion Methods

        public bool IsChecked
        {
            get => _IsChecked;
            set
            {
                _IsChecked = value;
                CheckChanged();
                OnPropertyChanged(nameof(IsChecked));
            }
        }
    }
}
