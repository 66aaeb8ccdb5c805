/*
 * Builds a beast from a pet and an optional JSON reward, reading its gold, its xp and a list of
 * pet drops with their probabilities.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CustomLogic;
using LitJson;
using UnityEngine;

[Serializable]
public class Beast {

    public Pet pet;
    public List<KeyValuePair<int, float>> petRewards = new List<KeyValuePair<int, float>>();
    public int XpRevard;
    public int GoldRevard;

    public string Description {
        get { return LocalizationProvider.GetString(StringKey.BEAST_DESCRIPTION_.ToString() + pet.ID); }
    }

    public static Beast Parse(Pet pet, JsonData reward) {
        Beast beast = new Beast();
        beast.pet = pet;
        // The pet's name is cleared, so a beast shows no personal name.
        beast.pet.Name = string.Empty;
        if (reward != null) {
            // A null reward or null entries leave the rewards at 0. Only the Gold part of the
            // parsed cash is kept.
            beast.GoldRevard = reward["money"] != null ? Cash.Parse(reward["money"]).Gold : 0;
            beast.XpRevard = reward["xpWeight"] != null ? (int)reward["xpWeight"] : 0;
            if (reward["petIds"] != null) {
                foreach (JsonData r in reward["petIds"].List) {
                    // The probability is read as an int and then widened to float, so a JSON 25
                    // becomes 25f.
                    beast.petRewards.Add(new KeyValuePair<int, float>((int)r["petId"], (float) (int) r["probability"]));
                }
            }
        }
        return beast;
    }
}
