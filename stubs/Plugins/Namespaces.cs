// Stands in for DOTween (DG.Tweening) and I2 Localization (I2.Loc): the code only imports their namespaces.

namespace DG.Tweening
{
	class Tween { }
}

namespace I2.Loc
{
	class LocalizationManager { }
}
