/*
 * Positions one particle effect on a pack image according to the panel it appears in. Per-panel
 * ItemInfo entries give an offset, a reference size and a particle scale; UpdateEffect applies the
 * matching entry, and Update lets an inspector flag copy the current position into an entry.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BattlePackEffectItem : MonoBehaviour
{
    [SerializeField]
    private ItemInfo[] itemsInfo;
    private float particleSize;
    private float particleSpeed;
    private ParticleSystem ps;

    private void OnEnable()
    {
        ps = GetComponent<ParticleSystem>();
        if (ps == null) return;
        // Caching the base values lets repeated UpdateEffect calls scale from the originals
        // instead of compounding.
        particleSpeed = ps.startSpeed;
        particleSize = ps.startSize;
    }

    public void UpdateEffect(Vector2 newSize, RectTransform parentTransform, ItemInfo.PanelType panelType)
    {
        ItemInfo itemInfo = null;

        for (int i = 0; i < itemsInfo.Length; ++i)
        {
            if (itemsInfo[i].panelType == panelType)
            {
                itemInfo = itemsInfo[i];
                break;
            }
        }

        // No entry for this panel type leaves the effect untouched.
        if (itemInfo == null) return;

        // Scale never drops below 1 per axis, so a 200x100 image with normalSize 100x100 gives (2,
        // 1), doubling the x offset and keeping y as set.
        var scale = new Vector2(Math.Max(1f, newSize.x / itemInfo.normalSize.x), Math.Max(1f, newSize.y / itemInfo.normalSize.y));
        if (ps)
        {
            ps.Stop(true);
            ps.startSize = particleSize * itemInfo.particleScale;
            ps.startSpeed = particleSpeed * itemInfo.particleScale;
            ps.Play(true);
        }

        var offset = new Vector3();
        offset.x = (scale.x * itemInfo.offset.x);
        offset.y = (scale.y * itemInfo.offset.y);
        offset.z = itemInfo.offset.z;

        transform.localScale = new Vector3(1f, 1f, 1f);
        transform.localPosition = new Vector3(parentTransform.rect.center.x + offset.x, parentTransform.rect.center.y + offset.y, offset.z);
    }

    void Update()
    {
        for (int i = 0; i < itemsInfo.Length; ++i)
        {
            // Setting getTransform on an entry stores the effect's current local position as that
            // entry's offset once, then clears the flag.
            if (!itemsInfo[i].getTransform)
                continue;

            itemsInfo[i].getTransform = false;
            itemsInfo[i].offset = GetComponent<RectTransform>().localPosition;
        }
    }

    [Serializable]
    public class ItemInfo
    {
        public Vector3 offset;
        public Vector2 normalSize;
        public float particleScale;
        public PanelType panelType;
        public bool getTransform = false;
        public enum PanelType
        {
            Shop,
            Arena,
            PetInfo,
            ChoosePanel
        }
    }
}
