/*
 * Reparents a pack effect under the pack image keeping its local layout, forwards size and panel
 * type to every child effect, then swaps the image's material.
 */
using UnityEngine;
using UnityEngine.UI;

public class BattlePackEffectsHolder : MonoBehaviour
{
    [SerializeField]
    private BattlePackEffectItem[] items;

    [SerializeField]
    private Material newMaterialForImage;

    public void UpdateEffect(Vector2 newSize, RectTransform parentTransform,  BattlePackEffectItem.ItemInfo.PanelType panelType, Image packImage)
    {
        transform.SetParent(parentTransform, false);
        for (int i = 0; i < items.Length; ++i)
        {
            items[i].UpdateEffect(newSize, parentTransform, panelType);
        }

        packImage.material = newMaterialForImage;
    }
}
