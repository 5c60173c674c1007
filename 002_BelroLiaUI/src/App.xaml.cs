using Autofac;
using BelroLia.UI.Startup;
using BelroLia.UI.UtilityFunctions;
using System.Windows;

namespace BelroLia.UI
{
    public partial class App : Application
    {
        /// <summary>
        /// Remembers which expanders each screen had open, for as long as the program runs.
        /// </summary>
        public static ExpanderStateService ExpanderStateService { get; } = new ExpanderStateService();

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            IContainer container = new Bootstrapper().Bootstrap();
            container.Resolve<MainWindow>().Show();
        }
    }
}
