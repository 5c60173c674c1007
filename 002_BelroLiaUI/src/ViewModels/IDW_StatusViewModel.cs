/*
 * Declares a view model contract whose only member is Dispose.
 */
namespace BelroLia.UI.ViewModels
{
    public interface IDW_StatusViewModel
    {
        void Dispose();
    }
}
