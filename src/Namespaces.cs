// Namespaces that files import although nothing of theirs is used; declaring them lets those
// using directives resolve.
namespace TELVONEX.Localization { }
namespace TELVONEX.Settings { }
namespace TELVONEX.Economy.StaticData { }
namespace Assets.TELVONEX.Scripts.UIscreens { }
namespace UI { }
namespace UI.BattlePacks { }
namespace Specials.Enums { }
namespace CustomLogic { }
namespace Logic { }
namespace Effects { }
namespace BattlePacks { }
