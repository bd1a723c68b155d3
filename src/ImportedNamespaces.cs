// Namespaces that first-commit files import but use nothing from that the build needs yet.
namespace CSVReading { }
namespace GalrorelClicker.Scripts.Helpers { }
namespace Clicker.Core.Localisation { }
namespace DKCoroutines { }
