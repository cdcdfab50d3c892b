// Namespaces that the files import and that nothing here fills.
namespace Oblatix.CyveTor.Server.Host.ServiceWorkers { }
namespace Oblatix.CyveTor.Server.Host.WindowsService.Database.UserModel { }
namespace Oblatix.CyveTor.Server.Triggers.DiscordNotifications { }
namespace Oblatix.CyveTor.Server.Triggers.Emails { }
namespace Oblatix.CyveTor.Server.Web.CyveTorLinks { }
namespace Oblatix.CyveTor.Shared.DataStream.InternalDbModel.Writing { }
namespace Oblatix.CyveTor.Shared.Mediator { }
namespace Oblatix.CyveTor.Shared.Passwords { }
namespace Oblatix.CyveTor.Shared.RecurringJobs { }
namespace Oblatix.CyveTor.Shared.Timelines.Sharing { }
namespace Oblatix.CyveTor.Shared.Time { }
