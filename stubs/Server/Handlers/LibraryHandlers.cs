// Stands in for the server's library services: researching abilities, cancelling and speeding up a research.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
	public static class LibraryHandlers
	{
		/// <summary>
		/// The diamond price of a speed-up: one per started 5 minutes left, as the client's TimeUtil prices
		/// the library (TimeToCashCoefs.Library).
		/// </summary>
		public const int SECONDS_PER_DIAMOND = 300;

		public static void Register(GameServer server)
		{
			server.Handlers[Code.ResearchAbility] = ResearchAbility;
			server.Handlers[Code.CancelAbility] = CancelAbility;
			server.Handlers[Code.SpeedUpAbility] = SpeedUpAbility;
		}

		/// <summary>
		/// The player's abilities as the account's "abilities" reads them: a research still running has
		/// its completedAt ahead.
		/// </summary>
		public static JsonArray Abilities(Player player)
		{
			var abilities = new JsonArray();
			foreach (KeyValuePair<int, DateTime> a in player.Abilities)
			{
				abilities.Add(new JsonObject { ["abilityId"] = a.Key, ["completedAt"] = Player.Time(a.Value) });
			}
			return abilities;
		}

		private static JsonNode SettingsAbility(GameServer server, int abilityId)
		{
			foreach (JsonNode ability in server.Settings.Data["abilities"].AsArray())
			{
				if ((int)ability["id"] == abilityId)
				{
					return ability;
				}
			}
			return null;
		}

		/// <summary>
		/// Why the player may not research this ability yet (the client's Account.GetAbilityRequerements):
		/// the library's level, a pet's level, the beast to defeat, the abilities learned before; null when
		/// nothing is missing.
		/// </summary>
		private static string Missing(Session s, JsonNode ability)
		{
			int libraryLevel = 0;
			foreach (Building b in s.Player.Buildings)
			{
				if (b.Id == 8)
				{
					libraryLevel = b.CompletedAt <= DateTime.UtcNow ? b.Level : b.Level - 1;
				}
			}
			if ((int)ability["libraryLevel"] > libraryLevel)
			{
				return "library level " + ability["libraryLevel"] + " is needed";
			}
			bool petLevel = false;
			foreach (JsonNode pet in s.Player.Pets)
			{
				petLevel |= (int)pet["level"] >= (int)ability["petLevel"];
			}
			if (!petLevel)
			{
				return "a pet of level " + ability["petLevel"] + " is needed";
			}
			if ((int)ability["beast"] != -1)
			{
				bool defeated = false;
				foreach (JsonNode stars in s.Player.Account(s.Server)["beastsStars"].AsArray())
				{
					defeated |= (int)stars["chapter"] == (int)ability["chapter"] && (int)stars["beast"] == (int)ability["beast"];
				}
				if (!defeated)
				{
					return "beast " + ability["beast"] + " of chapter " + ability["chapter"] + " must be defeated";
				}
			}
			foreach (JsonNode required in ability["requires"].AsArray())
			{
				DateTime completedAt;
				if (!s.Player.Abilities.TryGetValue((int)required, out completedAt) || completedAt > DateTime.UtcNow)
				{
					return "ability " + required + " must be learned first";
				}
			}
			return null;
		}

		/// <summary>
		/// The ability of the player still being researched; 0 when none is.
		/// </summary>
		private static int InResearch(Player player)
		{
			foreach (KeyValuePair<int, DateTime> a in player.Abilities)
			{
				if (a.Value > DateTime.UtcNow)
				{
					return a.Key;
				}
			}
			return 0;
		}

		/// <summary>
		/// {"abilityId"}: pays the ability's settings price and starts its research, which ends after its
		/// researchTime. One research at a time, and only a library ability whose requirements are met.
		/// </summary>
		private static Reply ResearchAbility(Session s, JsonNode body)
		{
			int abilityId = (int)body["abilityId"];
			JsonNode ability = SettingsAbility(s.Server, abilityId);
			if (ability == null || (bool)ability["beastAbility"] || s.Player.Abilities.ContainsKey(abilityId))
			{
				return Reply.Fail(Errors.ServerFail, "ability " + abilityId + " can't be researched");
			}
			if (InResearch(s.Player) != 0)
			{
				return Reply.Fail(Errors.ServerFail, "ability " + InResearch(s.Player) + " is being researched");
			}
			string missing = Missing(s, ability);
			if (missing != null)
			{
				return Reply.Fail(Errors.ServerFail, missing);
			}
			if (!s.Player.Pay(ability["price"]))
			{
				return Reply.Fail(Errors.ServerFail, "not enough cash for ability " + abilityId);
			}
			s.Player.Abilities[abilityId] = DateTime.UtcNow.AddSeconds((int)ability["researchTime"]);
			return Reply.Ok(s.Player.Account(s.Server));
		}

		/// <summary>
		/// {"abilityId"}: stops the research that runs and gives its price back.
		/// </summary>
		private static Reply CancelAbility(Session s, JsonNode body)
		{
			int abilityId = (int)body["abilityId"];
			if (InResearch(s.Player) != abilityId || abilityId == 0)
			{
				return Reply.Fail(Errors.ServerFail, "ability " + abilityId + " is not being researched");
			}
			JsonNode price = SettingsAbility(s.Server, abilityId)["price"];
			s.Player.Coins += price["coins"] != null ? (int)price["coins"] : 0;
			s.Player.Diamonds += price["diamonds"] != null ? (int)price["diamonds"] : 0;
			s.Player.Peds += price["peds"] != null ? (int)price["peds"] : 0;
			s.Player.Abilities.Remove(abilityId);
			return Reply.Ok(s.Player.Account(s.Server));
		}

		/// <summary>
		/// {"abilityId", "clientTimeLeft"}: ends the research now for diamonds, priced by the time the
		/// server has left for it.
		/// </summary>
		private static Reply SpeedUpAbility(Session s, JsonNode body)
		{
			int abilityId = (int)body["abilityId"];
			if (InResearch(s.Player) != abilityId || abilityId == 0)
			{
				return Reply.Fail(Errors.ServerFail, "ability " + abilityId + " is not being researched");
			}
			double secondsLeft = (s.Player.Abilities[abilityId] - DateTime.UtcNow).TotalSeconds;
			if (!s.Player.Pay(new JsonObject { ["diamonds"] = (int)Math.Ceiling(secondsLeft / SECONDS_PER_DIAMOND) }))
			{
				return Reply.Fail(Errors.ServerFail, "not enough diamonds to speed up ability " + abilityId);
			}
			s.Player.Abilities[abilityId] = DateTime.UtcNow;
			return Reply.Ok(s.Player.Account(s.Server));
		}
	}
}
