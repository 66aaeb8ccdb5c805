// The library's prefabs as Unity's prefab files hold them, beyond the blank objects the engine stand-in gives their fields:
// the line holder follows the level grid, and the pager of ability cards copies a card.
using StandIn;
using UnityEngine;
using UnityEngine.UI;

public static class LibraryPrefabs
{
	public static void Register()
	{
		Host.PrefabShapes["LibraryPanel"] = panel =>
		{
			LibraryPanel library = panel.GetComponent<LibraryPanel>();
			Folower folower = Get<Transform>(library, "lineRenderersHolder").gameObject.AddComponent<Folower>();
			folower.folower = Get<GridLayoutGroup>(library, "grid");
			Get<DeepGrid>(library, "deepGrid").InstaceToInstatiate = Resources.Load<GameObject>("UI/LibraryAbilityCard");
		};
	}

	static T Get<T>(object target, string field)
	{
		return (T)target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(target);
	}
}
