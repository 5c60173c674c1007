/*
 * Exposes four read-only ICommand properties that navigation controls can bind to, one per target
 * view.
 */
using System.Windows.Input;

namespace BelroLia.UI.ViewModels
{
    public interface IStatusNavViewModel
    {
        ICommand OpenInfoView { get; }
        ICommand OpenSetpointsView { get; }
        ICommand OpenNetworkView { get; }
        ICommand OpenAlarmsView { get; }
    }
}
