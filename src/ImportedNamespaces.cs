// Files outside the AppServer namespace name its bot type without importing it.
global using BotType = AppServer.BotType;

// Namespaces that first-commit files import but use nothing from that the build needs yet.
namespace CSVReading { }
namespace GalrorelClicker.Scripts.Helpers { }
namespace MelriLor.Advertising.Api { }
namespace MelriLor.Core.Analytics { }
namespace MelriLor.Core.Extensions { }
namespace MelriLor.Iap { }
namespace MelriLor.Logging.Api { }
namespace IAP { }
namespace Clicker.Core.Localisation { }
namespace DKCoroutines { }
namespace MelriLor.PCubed.Analytics { }
namespace Clicker.Core.Helpers { }
namespace Clicker.StateBuilder { }
namespace Clicker.Services.FB { }
namespace Clicker.Components.Monetisation { }
namespace DragonKeep.UI { }
namespace MelriLor.Services { }
namespace DK { }
namespace MelriLor.Core.Audio { }
