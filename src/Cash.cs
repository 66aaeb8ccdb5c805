/*
 * Holds amounts of three currencies (gold, diamonds, PED) and provides arithmetic, comparison,
 * display formatting and JSON parsing for them. The property setters clamp negative values to
 * zero. The constructors and the per-currency Add and Reduce methods go through those setters, so
 * these paths never store a negative amount. The Add and Reduce methods and the * and / operators
 * change the instance in place, while +, - and Copy build a new Cash. PED prices come from gold
 * through a settings-driven curve and from diamonds through a fixed rate.
 */
using System;
using System.Text;
using LitJson;
using UnityEngine;

[Serializable]
public class Cash
{
	#region int value
	private int gold;
	private int diamonds;
	private int ped;

	public int Gold
	{
		get
		{
			return gold;
		}
		private set
		{
			// A negative result clamps to zero rather than throwing, so over-spending leaves 0;
			// Diamonds and PED behave the same way.
			if (value >= 0)
			{
				gold = value;
			}
			else
			{
				gold = 0;
			}
		}
	}

	public int Diamonds
	{
		get
		{
			return diamonds;
		}
		private set
		{
			if (value >= 0)
			{
				diamonds = value;
			}
			else
			{
				diamonds = 0;
			}
		}
	}

	public int PED
	{
		get
		{
			return ped;
		}
		private set
		{
			if (value >= 0)
			{
				ped = value;
			}
			else
			{
				ped = 0;
			}
		}
	}
	#endregion

	/// <summary>
	/// Inline sprite tags that the ToString variants place next to each amount.
	/// </summary>
	public const string COINS = "<sprite=0>";
	/// <summary>
	/// Diamonds per PED, used by BuyPriceInPeds.
	/// </summary>
	private static float diamondsToPeds = 5;
	public const string DIAMONDS = "<sprite=2>";
	public const string PEDS = "<sprite=1>";
	public const string PETS = "<sprite=3>";
	public const string TIME = "<sprite=4>";
	public const string XP = "<sprite=5>";
	public const string BATTLEPACKS = "<sprite=6>";
	public const string INFO = "<sprite=7>";
	public const string RATING = "<sprite=8>";
	public const string GOLD_PETS = "<sprite=9>";

	public Cash()
	{
		Gold = 0;
		Diamonds = 0;
		PED = 0;
	}

	public Cash(int gold, int diamonds = 0, int ped = 0)
	{
		Gold = gold;
		Diamonds = diamonds;
		PED = ped;
	}

	/// <summary>
	/// Compares only the first currency that is nonzero on either side, in the order PED, diamonds,
	/// gold. E.g. 100 gold + 1 PED against 1 PED returns 0, because PED decides and gold is never
	/// looked at.
	/// </summary>
	public int CompareTo (Cash cash) {
		if (PED != 0 || cash.ped != 0) {
			return PED.CompareTo (cash.ped);
		} else if (Diamonds != 0 || cash.diamonds != 0) {
			return Diamonds.CompareTo (cash.diamonds);
		} else if (Gold != 0 || cash.gold != 0) {
			return Gold.CompareTo (cash.gold);
		}
		return 0;
	}

	public Cash AddGold(int gold)
	{
		Gold += gold;

		return this;
	}	

	public Cash AddDiamonds(int diamonds)
	{
		Diamonds += diamonds;

		return this;
	}

	public Cash AddPED(int ped)
	{
		PED += ped;

		return this;
	}

	/// <summary>
	/// Subtracts from the backing fields directly, so unlike ReduceGold and the others the result
	/// is not clamped and a component can become negative.
	/// </summary>
	public Cash ReduceCash(Cash cash)
	{
		gold -= cash.Gold;
		diamonds -= cash.Diamonds;
		ped -= cash.PED;

		return this;
	}

	public Cash ReduceGold(int gold)
	{
		Gold = this.gold - gold;

		return this;
	}	

	public Cash ReduceDiamonds(int diamonds)
	{
		Diamonds = this.diamonds - diamonds;

		return this;
	}

	public Cash ReducePED(int ped)
	{
		PED = this.ped - ped;

		return this;
	}

	public bool IsEmpty
	{
		get
		{
			return ped == 0 && gold == 0 && diamonds == 0;
		}
	}

	/// <summary>
	/// Lists every nonzero component in abbreviated form with its sprite, each followed by a space,
	/// so a non-empty result ends with a space.
	/// </summary>
	public override string ToString()
	{
		StringBuilder str = new StringBuilder();

		if (Gold != 0)
		{
			str.Append (ValuetToStr (Gold)).Append (COINS).Append (" ");
		}

		if (Diamonds != 0)
		{
			str.Append (ValuetToStr (Diamonds)).Append (DIAMONDS).Append (" ");
		}

		if (PED != 0)
		{
			str.Append (ValuetToStr (PED)).Append (PEDS).Append (" ");
		}

		return str.ToString();
	}

	/// <summary>
	/// Shows positive components only, in full, with nothing between one component and the next.
	/// </summary>
	public string ToStringFull()
	{
		StringBuilder str = new StringBuilder();

		if (Gold > 0)
		{
			str.Append (Gold).Append (COINS);
		}

		if (Diamonds > 0)
		{
			str.Append (Diamonds).Append (DIAMONDS);
		}

		if (PED > 0)
		{
			str.Append (PED).Append (PEDS);
		}

		return str.ToString();
	}

	/// <summary>
	/// Same as ToStringFull, but each component ends with a newline.
	/// </summary>
	public string ToStringFullInRow()
	{
		StringBuilder str = new StringBuilder();

		if (Gold > 0)
		{
			str.Append (Gold).Append (COINS).Append ("\n");
		}

		if (Diamonds > 0)
		{
			str.Append (Diamonds).Append (DIAMONDS).Append ("\n");
		}

		if (PED > 0)
		{
			str.Append (PED).Append (PEDS).Append ("\n");
		}

		return str.ToString();
	}

	/// <summary>
	/// Values of 1,000,000 and up are shown in M, values from 100,000 in K, and smaller ones in
	/// full. E.g. 150,000 becomes 150K and 99,999 stays as it is.
	/// </summary>
	public static string ValuetToStr (int value) {
		if (value >= 1000000){
			return ValueFromIntWithMiltyplyer (value, 1000000, "M");			
		} else if (value >= 100000) {
			return ValueFromIntWithMiltyplyer (value, 1000, "K");
		}
		return value.ToString ();
	}

	/// <summary>
	/// Formats with up to two decimals, cuts to four characters, then drops a trailing 0 and a
	/// trailing point. E.g. 10,060,000 / 1,000,000 gives "10.06", cut to "10.0", then "10.", then
	/// "10", so the result is 10M. 123,456 / 1000 gives "123.46", cut to "123.", then 123K.
	/// </summary>
	static string ValueFromIntWithMiltyplyer (int value, int multiplyer, string key) {
		string res = string.Format ("{0:#.##}", (float)(value / (float)multiplyer));
		if (res.Length > 4) {
			res = res.Substring (0, 4);
		} 
		if (res.Contains (".") && res.EndsWith("0")) {
			res = res.Substring (0, res.Length - 1);
		}
		if (res.EndsWith (".")) {
			res = res.Substring (0, res.Length - 1);
		}
		return res + key;
	}

	public string ToStringReverse()
	{
		StringBuilder str = new StringBuilder();

		if (Gold > 0)
		{
			str.Append (COINS).Append (Gold);
		}

		if (Diamonds > 0)
		{
			str.Append (DIAMONDS).Append (Diamonds);
		}

		if (PED > 0)
		{
			str.Append (PEDS).Append (PED);
		}

		return str.ToString();
	}

	public string ToStringGold()
	{
		StringBuilder str = new StringBuilder();

		str.Append (ValuetToStr (Gold)).Append (COINS);

		return str.ToString();
	}

	public string ToStringDiamonds()
	{
		StringBuilder str = new StringBuilder();

		str.Append (ValuetToStr (Diamonds)).Append (DIAMONDS);

		return str.ToString();
	}

	/// <summary>
	/// Gold is converted to diamonds through the vault-gold curve, all diamonds at diamondsToPeds, and the sum is
	/// rounded up. E.g. 12 diamonds and no gold gives ceil(2.4) = 3 peds.
	/// </summary>
	public static Cash BuyPriceInPeds(Cash cash)
	{
		// GetGoldToDiamonds already rounds up, so gold is rounded twice: once to whole diamonds
		// and again in the PED total.
		float priceFrmGold = GetGoldToDiamonds (cash.Gold) / diamondsToPeds;
		float priceFromDiamonds = cash.Diamonds / diamondsToPeds;

		return new Cash(0, 0, Mathf.CeilToInt(priceFrmGold + priceFromDiamonds));
	}

	public Cash Copy()
	{
		return new Cash(gold, diamonds, ped);
	}

	/// <summary>
	/// Converts gold to diamonds as ceil((gold * k)^c), with k and c taken from settings. E.g. with
	/// k = 0.1 and c = 1, 55 gold costs ceil(5.5) = 6 diamonds.
	/// </summary>
	static float GetGoldToDiamonds (int goldToAdd ) {
		float k = SettingsProvider.Instance.GoldPackSettingsKoeficientsHolder.k;
		float c = SettingsProvider.Instance.GoldPackSettingsKoeficientsHolder.c;
		return Mathf.Ceil (Mathf.Pow (goldToAdd * k, c));
	}

	public static Cash PriceForVaultGold(int goldToAdd )
	{
		return new Cash (0, (int)GetGoldToDiamonds (goldToAdd), 0);
	}

	/// <summary>
	/// Picks the first positive currency in the order gold, diamonds, PED, and returns Any when
	/// none is positive.
	/// </summary>
	public PackType GetPackType()
	{
		if (Gold > 0)
		{
			return PackType.GOLD;
		}
		else if (Diamonds > 0)
		{
			return PackType.DIAMONDS;
		}
		else if (PED > 0)
		{
			return PackType.PEDS;
		}

		return PackType.Any;
	}

	/// <summary>
	/// A null price or a key holding null leaves that component at 0. All three values are read
	/// before the new Cash is built. If any read throws, the error is logged and a zero Cash is
	/// returned rather than a partial one.
	/// </summary>
	public static Cash Parse (JsonData price) {
		Cash cash = new Cash ();

		try {
			int coins = 0;
			int diamonds = 0;
			int peds = 0;

			if (price != null) {
				coins = price ["coins"] != null ? (int)price ["coins"] : coins;
				diamonds = price ["diamonds"] != null ? (int)price ["diamonds"] : diamonds;
				peds = price ["peds"] != null ? (int)price ["peds"] : peds;
			}

			cash = new Cash (coins, diamonds, peds);
		} catch (System.Exception ex) {
			Logger.Log (LogMode.Error, LoggerLogType.Parsing, ex);
		}

		return cash;
	}

	public static Cash operator +(Cash cash1, Cash cash2)
	{
		return new Cash(cash1.gold + cash2.gold, cash1.diamonds + cash2.diamonds, cash1.ped + cash2.ped);
	}

	/// <summary>
	/// The constructor clamps each difference, so 5 gold minus 8 gold gives 0 gold, not -3.
	/// </summary>
	public static Cash operator -(Cash cash1, Cash cash2)
	{
		return new Cash (cash1.gold - cash2.gold, cash1.diamonds - cash2.diamonds, cash1.ped - cash2.ped);
	}

	/// <summary>
	/// True when any single component is larger, so a &gt; b and b &gt; a can both hold, e.g. 10
	/// gold against 5 diamonds. A null on either side yields false.
	/// </summary>
	public static bool operator > (Cash cash1, Cash cash2) {
		if (cash1 == null || cash2 == null) {
			return false;
		}

		return cash1.ped > cash2.ped || cash1.diamonds > cash2.diamonds || cash1.gold > cash2.gold;
	}

	/// <summary>
	/// Unlike &gt;, this needs every component to be at least as large.
	/// </summary>
	public static bool operator >= (Cash cash1, Cash cash2) {
		return cash1.gold >= cash2.gold && cash1.diamonds >= cash2.diamonds && cash1.ped >= cash2.ped;
	}

	public static bool operator <= (Cash cash1, Cash cash2) {
		return cash2 >= cash1;
	}

	public static bool operator < (Cash cash1, Cash cash2) {
		return cash2 > cash1;
	}

	/// <summary>
	/// Changes and returns the left operand itself instead of a new Cash, and the setters clamp the
	/// results at zero; / does the same.
	/// </summary>
	public static Cash operator *(Cash cash, int number) {
		cash.Gold *= number;
		cash.Diamonds *= number;
		cash.PED *= number;
		return cash;
	}

	public static Cash operator /(Cash cash, int number) {
		cash.Gold /= number;
		cash.Diamonds /= number;
		cash.PED /= number;
		return cash;
	}
}
