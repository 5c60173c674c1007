/*
 * Exposes two ICommand properties, one per target view, for bindable navigation.
 */
using System.Windows.Input;

namespace BelroLia.UI.ViewModels
{
    public interface IScheduleNavViewModel
    {
        ICommand OpenHolidayView { get; }
        ICommand OpenScheduleView { get; }
    }
}
