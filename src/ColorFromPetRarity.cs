/*
 * Maps a rarity title to a display colour, with a case-insensitive lookup through lower-casing.
 * Unknown titles fall back to the empty-string entry, which is transparent black. "common" is also
 * transparent black, so it shows no tint.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ColorFromPetRarity {
	
    private Dictionary<string, MyColor> colorByTitle = new Dictionary<string, MyColor>();

    public ColorFromPetRarity() {
        colorByTitle.Add(string.Empty, new MyColor(0, 0, 0, 0));
        colorByTitle.Add("common", new MyColor(0.0f, 0.0f, 0.0f, 0f));
        colorByTitle.Add("epic", new MyColor(0.513f, 0.0f, 0.580f, 1f));
        colorByTitle.Add("legendary", new MyColor(0.9f, 0.4f, 0.26f, 1f));
        colorByTitle.Add("mythical", new MyColor(1f, 0.56f, 0.2f, 1f));
        colorByTitle.Add("uncommon", new MyColor(0.63f, 1f, 0.47f, 1f));
        colorByTitle.Add("rare", new MyColor(0.114f, 0.33f, 0.72f, 1f));
    }

    public Color GetColor(string title) {
        title = title.ToLower();
        MyColor mc;
        if (colorByTitle.TryGetValue(title, out mc)) {
            return mc.ToColor();
        }
        return colorByTitle[string.Empty].ToColor();
    }

    [Serializable]
    class MyColor {
        public float r, g, b, a;

        public MyColor(float r, float g, float b, float a) {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public Color ToColor() {
            return new Color(r, g, b, a);
        }
    }
}
