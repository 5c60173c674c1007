/*
 * Builds the Autofac container from which the application resolves its main window, view models
 * and data services. The event aggregator and message dialog service are registered as single
 * instances, so every resolve shares one of each. Every other type here gets a new instance on
 * each resolve. The main window and concrete view models are registered as themselves. The status,
 * navigation, serial comms and device types can only be resolved through their interfaces.
 */
using BelroLia.DataAccess;
using BelroLia.DataAccess.Comms;
using BelroLia.DataAccess.DeviceModel;
using BelroLia.UI.DataServices;
using Autofac;
using Prism.Events;
using BelroLia.UI.ViewModels;
using BelroLia.UI.Views.Services;

namespace BelroLia.UI.Startup
{
    public class Bootstrapper
    {
        /// <summary>
        /// Returns an already built container, which cannot take further registrations, so any new
        /// type must be added here before Build is called.
        /// </summary>
        public IContainer Bootstrap()
        {
            var builder = new ContainerBuilder();

            builder.RegisterType<EventAggregator>().As<IEventAggregator>().SingleInstance();
            builder.RegisterType<MessageDialogService>().As<IMessageDialogService>().SingleInstance();

            builder.RegisterType<MainWindow>().AsSelf();

            builder.RegisterType<MainViewModel>().AsSelf();
            builder.RegisterType<HomeViewModel>().AsSelf();
            builder.RegisterType<UnitViewModel>().AsSelf();
            builder.RegisterType<DownloadViewModel>().AsSelf();
            builder.RegisterType<ConfigViewModel>().AsSelf();
            builder.RegisterType<ToolsViewModel>().AsSelf();
            builder.RegisterType<ClockViewModel>().AsSelf();
            builder.RegisterType<SignInViewModel>().AsSelf();
            builder.RegisterType<ConfigImportExportViewModel>().AsSelf();
            builder.RegisterType<DW_StatusViewModel>().As<IDW_StatusViewModel>();
            builder.RegisterType<UV_StatusViewModel>().As<IUV_StatusViewModel>();
            builder.RegisterType<StatusNavViewModel>().As<IStatusNavViewModel>();
            builder.RegisterType<ScheduleNavViewModel>().As<IScheduleNavViewModel>();
            builder.RegisterType<SerialCommsDataService>().As<ISerialCommsDataService>();
            builder.RegisterType<SerialCommsRepository>().As<ISerialCommsRepository>();
            builder.RegisterType<DeviceRepository>().As<IDeviceRepository>();
            builder.RegisterType<DeviceDataService>().As<IDeviceDataService>();

            return builder.Build();
        }
    }
}
