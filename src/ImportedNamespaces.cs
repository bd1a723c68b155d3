// Namespaces that first-commit files import but use nothing from that the build needs yet.
namespace CSVReading { }
namespace GalrorelClicker.Scripts.Helpers { }
namespace MelriLor.Core.Analytics { }
namespace MelriLor.Core.Extensions { }
namespace MelriLor.Core.Settings { }
namespace MelriLor.Logging.Api { }
namespace IAP { }
namespace Clicker.Core.Localisation { }
