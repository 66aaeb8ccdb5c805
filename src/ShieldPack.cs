/*
 * Holds one purchasable shield pack: its id, duration, delay and price. Parse reads these from
 * JSON, and the name and sprite are looked up from the id.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class ShieldPack {
	public int durationHours;
	public Cash price;
	public int delayHours;
    public int id;

	/// <summary>
	/// Kept private; Copy uses it with an object initializer.
	/// </summary>
	private ShieldPack() { }
	public ShieldPack(int id, int durationHours, int delayHours, Cash price) {
		this.price = price;
        this.id = id;
		this.durationHours = durationHours;
		this.delayHours = delayHours;
	}

	public string Name {
		// The key is the enum member's name followed by the id, e.g. id 2 gives SHIELD_PACK_2.
		get { return LocalizationProvider.GetString (StringKey.SHIELD_PACK_.ToString () + id); }
	}
	
	public Sprite Image {
		get { return ResourcesManager.GetResourcesPackSprite("_SHIELD_"+id); }
	}

	public ShieldPack Copy() {
		return new ShieldPack () {
			price = this.price,
            id = this.id,
			durationHours = this.durationHours,
			delayHours = this.delayHours
		};
	}

	public static ShieldPack Parse(LitJson.JsonData jShield) {
		ShieldPack model = null;
        // A null entry becomes 0; the JSON cooldown value is stored as delayHours.
        int id = jShield["id"] != null ? (int)jShield["id"] : 0;
        int duration = jShield["duration"] != null ? (int)jShield["duration"] : 0;
        int cooldown = jShield["cooldown"] != null ? (int)jShield["cooldown"] : 0;
        Cash price = Cash.Parse (jShield["price"]);
		model = new ShieldPack (id, duration, cooldown, price);
		return model;
	}
}
