/*
 * Builds the Autofac container from the global settings and the command-line arguments, and
 * returns it as an IServiceProvider. Create is the only way to get an instance. Configure first
 * fills a ServiceCollection with logging and the Ldap options and copies it into the builder. It
 * then registers the settings, the database and the services, most as single instances shared for
 * the life of the container, and finally the startup services. The built container also registers
 * itself, so components can resolve IContainer.
 */
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Oblatix.CyveTor.Server.Authentication.CyveTor;
using Oblatix.CyveTor.Server.ActiveDirectories;
using Oblatix.CyveTor.Server.ActiveDirectory;
using Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.MyTimelines;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.CyveTor.Server.Notifications;
using Oblatix.CyveTor.Server.Plugins.TagCombinationsStore;
using Oblatix.CyveTor.Server.Screenshots;
using Oblatix.CyveTor.Server.Storage;
using Oblatix.CyveTor.Server.Teams;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Server.Users.Filtering;
using Oblatix.CyveTor.Server.Data;
using Oblatix.CyveTor.Server.Passwords;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Server.ServerTagging;
using Oblatix.CyveTor.Server.Timelines;
using Oblatix.CyveTor.Server.Host.StartupServices;
using Oblatix.CyveTor.Server.Web;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.ProductivityAndCategories.Settings;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Screenshots;
using Oblatix.CyveTor.Shared.StartupServices;
using Oblatix.CyveTor.Shared.Tagging;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.Locking;
using Oblatix.CyveTor.Shared.Ui;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server;

/// <summary>
/// Builds the program's container.
/// </summary>
public class AutofacConfiguratorFactory
{
    /// <summary>
    /// Read inside registration lambdas, so the snapshot and the database path are taken from it at
    /// resolve time, not when Configure runs.
    /// </summary>
    private readonly GlobalAppSettings _appSettings;
    private readonly ServerStartupArguments _startupArguments;

    /// <summary>
    /// Private so that instances only come from Create.
    /// </summary>
    private AutofacConfiguratorFactory(GlobalAppSettings appSettings, ServerStartupArguments startupArguments)
    {
        _appSettings = appSettings;
        _startupArguments = startupArguments;
    }

    public static AutofacConfiguratorFactory Create(GlobalAppSettings appSettings, ServerStartupArguments startupArguments) => new(appSettings, startupArguments);

    public IServiceProvider Configure()
    {
        var builder = new ContainerBuilder();
        // The application log provider is added only if ApplicationLog.Writer is already set when
        // Configure runs. LdapOptions is bound from the Server:Ldap configuration section.
        var services = new ServiceCollection().AddLogging(logging =>
        {
            if (ApplicationLog.Writer != null)
            {
                logging.AddProvider(ApplicationLog.Writer);
            }
        }).Configure<LdapOptions>(_appSettings.Configuration.GetSection("Server:Ldap"));
        // Copies the Microsoft registrations into Autofac. Autofac registrations made afterwards
        // for the same service take precedence over them.
        builder.Populate(services);

        builder.RegisterInstance(_appSettings);
        builder.RegisterInstance(_startupArguments);
        // Components that ask for TimeProvider get the system clock.
        builder.RegisterInstance(TimeProvider.System);
        // Registered without SingleInstance, so each resolve takes a new snapshot from the
        // settings.
        builder.Register(_ => _appSettings.GetSnapshot()).As<IGlobalAppSettingsSnapshot>();
        // Created once on first resolve, at DataDir plus CyveTor.db. For example, the default
        // DataDir gives Data/CyveTor.db under the program's folder.
        builder.Register(_ => new DbContext(Path.Combine(_appSettings.GetSnapshot().DataDir(), "CyveTor.db"))).SingleInstance();
        builder.RegisterType<WebHost>().As<IWebHost>().SingleInstance();
        builder.RegisterType<RequestTypeCache>().SingleInstance();
        builder.RegisterType<FileXmlRepository>().SingleInstance();
        builder.RegisterType<HttpContextAccessor>().As<IHttpContextAccessor>().SingleInstance();
        builder.RegisterType<AuthorizationTokenAccessor>().As<IAuthorizationTokenAccessor>().SingleInstance();
        // A single registration with both AsSelf and As, so UserDatabase and IUserDatabase resolve
        // to the same shared instance.
        builder.RegisterType<UserDatabase>().AsSelf().As<IUserDatabase>().SingleInstance();
        builder.RegisterType<ServerRoleDatabase>().SingleInstance();
        builder.RegisterType<PasswordHasher>().SingleInstance();
        builder.RegisterType<LicenseDataProvider>().SingleInstance();
        builder.RegisterModule<ServicesModule>();
        builder.RegisterType<TimelineService>().AsSelf().As<ITimelineService>().SingleInstance();
        builder.RegisterType<ServerTagTimelineService>().SingleInstance();
        builder.RegisterType<TagImportService>().SingleInstance();
        builder.RegisterType<TimelineLockService>().SingleInstance();
        builder.RegisterModule<MyTimelinesModule>();
        builder.RegisterType<UserService>().AsSelf().As<IUserService>().SingleInstance();
        builder.RegisterType<VisibleUsersChecker>().SingleInstance();
        builder.RegisterType<ErrorHelper>().SingleInstance();
        builder.RegisterType<WindowsUserFinder>().As<IWindowsUserFinder>().SingleInstance();
        builder.RegisterActiveDirectory();
        builder.RegisterType<UserContextScopeFactory>().As<IUserContextScopeFactory>().SingleInstance();
        builder.RegisterType<UserAccessor>().As<IUserAccessor>().SingleInstance();
        builder.RegisterType<MultitenancySettings>().As<IMultitenancySettings>().SingleInstance();
        builder.RegisterType<TokenGenerator>().SingleInstance();
        // TeamDatabase serves both as itself and as ITeamService, as one shared instance.
        builder.RegisterType<TeamDatabase>().AsSelf().As<ITeamService>().SingleInstance();
        builder.RegisterType<TeamMembersChecker>().SingleInstance();
        builder.RegisterType<TagCombinationListDatabase>().SingleInstance();
        builder.RegisterType<ScreenshotsDiagnosticsService>().SingleInstance();
        builder.RegisterType<CyveTorPasswordStore>().SingleInstance();
        builder.RegisterType<ActiveDirectoryUsersWhichWantToBeCreatedWhenTheyLogin>().SingleInstance();
        builder.RegisterType<LeaveService>().SingleInstance();
        builder.RegisterType<LeaveTypeDatabase>().SingleInstance();
        builder.RegisterType<AnnualLeaveDatabase>().SingleInstance();
        builder.RegisterType<NotificationService>().SingleInstance();
        builder.RegisterType<AssignmentUpdaterFactory>().SingleInstance();
        builder.RegisterType<ReportDatabase>().SingleInstance();
        builder.RegisterType<UserDataDeletionProcess>().SingleInstance();
        builder.RegisterType<SoleUserRowVersionAccess>().As<ISoleUserRowVersionAccess>().SingleInstance();
        builder.RegisterType<TenantManager>().SingleInstance();

        // Startup services start in this order and stop in reverse.
        builder.RegisterType<StorageConfigurationStartupService>().As<IStartupService>().SingleInstance();
        builder.RegisterType<ScreenshotStorageConfigurationService>().As<IStartupService>().SingleInstance();
        builder.RegisterType<AdministratorStartupService>().As<IStartupService>().SingleInstance();
        builder.RegisterType<StartupServiceController>().SingleInstance();

        // Captured by the lambda below. The lambda runs only when IContainer is resolved, which is
        // after Build has assigned the variable.
        IContainer container = null!;
        // ExternallyOwned keeps the container from tracking itself for disposal when it is
        // disposed.
        builder.Register(_ => container).As<IContainer>().ExternallyOwned();
        container = builder.Build();
        // Exposes the built container through the standard IServiceProvider interface.
        return new AutofacServiceProvider(container);
    }
}
