// Stands in for the server's pet services: buying, levelling, stats, names, release, favourite, health,
// abilities, gym training, won pets and stable slots, each from the settings and the player's state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
	public static class PetHandlers
	{
		public static void Register(GameServer server)
		{
			server.Handlers[Code.BuyPet] = BuyPet;
			server.Handlers[Code.UpdatePetLevel] = UpdatePetLevel;
			server.Handlers[Code.UpdatePetStats] = UpdatePetStats;
			server.Handlers[Code.ChangePetName] = ChangePetName;
			server.Handlers[Code.RemovePet] = RemovePet;
			server.Handlers[Code.SetFavouritePet] = SetFavouritePet;
			server.Handlers[Code.PetHealthSpeedUp] = PetHealthSpeedUp;
			server.Handlers[Code.SetPetAbility] = SetPetAbility;
			server.Handlers[Code.RemovePetAbility] = RemovePetAbility;
			server.Handlers[Code.StartTraining] = StartTraining;
			server.Handlers[Code.AbortTraining] = AbortTraining;
			server.Handlers[Code.CompleteTraining] = CompleteTraining;
			server.Handlers[Code.SpeedUpTraining] = SpeedUpTraining;
			server.Handlers[Code.AddWonPet] = AddWonPet;
			server.Handlers[Code.BuyPetSlot] = BuyPetSlot;
		}

		/// <summary>
		/// The settings pet with this id; null when there is none.
		/// </summary>
		public static JsonNode SettingsPet(GameServer server, int petId)
		{
			foreach (JsonNode pet in server.Settings.Data["pets"].AsArray())
			{
				if ((string)pet["id"] == petId.ToString())
				{
					return pet;
				}
			}
			return null;
		}

		/// <summary>
		/// That level's entry of the settings building with this id; null when there is none.
		/// </summary>
		public static JsonNode BuildingLevel(GameServer server, int buildingId, int level)
		{
			foreach (JsonNode b in server.Settings.Data["buildings"].AsArray())
			{
				if ((int)b["id"] == buildingId)
				{
					return b["levels"][level.ToString()];
				}
			}
			return null;
		}

		/// <summary>
		/// The player's building with this id when it is built (a first construction still running counts
		/// as not built); null otherwise.
		/// </summary>
		public static Building Built(Player player, int buildingId)
		{
			foreach (Building b in player.Buildings)
			{
				if (b.Id == buildingId && (b.Level > 1 || b.CompletedAt <= DateTime.UtcNow))
				{
					return b;
				}
			}
			return null;
		}

		/// <summary>
		/// Pets the stables hold: the stables level's petSlots plus the slots bought.
		/// </summary>
		public static int PetSlots(GameServer server, Player player)
		{
			Building stables = Built(player, 5);
			int slots = stables == null ? 0 : (int)BuildingLevel(server, 5, stables.Level)["petSlots"];
			return slots + player.ExtraPetSlots;
		}

		private static JsonObject FindPet(Session s, JsonNode body)
		{
			string id = (string)body["petId"];
			return s.Player.Pets.Select(p => p.AsObject()).FirstOrDefault(p => (string)p["id"] == id);
		}

		private static Reply NoPet(JsonNode body)
		{
			return Reply.Fail(Errors.ServerFail, "no pet " + body["petId"]);
		}

		private static Reply Account(Session s)
		{
			return Reply.Ok(s.Player.Account(s.Server));
		}

		/// <summary>
		/// A pet in training, guarding or on a quest cannot be used for anything else.
		/// </summary>
		private static bool Busy(JsonObject pet)
		{
			return pet["training"] != null || pet["guardian"] != null || (pet["quest"] != null && (string)pet["quest"] != string.Empty);
		}

		/// <summary>
		/// {"petId": settings id}: a shop pet for its settings price, or, as the first pet, one of the
		/// settings' initialPets (the tutorial's pick) for free. Replies with the account.
		/// </summary>
		private static Reply BuyPet(Session s, JsonNode body)
		{
			int petId = (int)body["petId"];
			JsonNode pet = SettingsPet(s.Server, petId);
			bool initial = s.Player.Pets.Count == 0 && s.Server.Settings.Data["initialPets"].AsArray().Any(id => (int)id == petId);
			if (pet == null || (!initial && (string)pet["petType"] != "Shop"))
			{
				return Reply.Fail(Errors.ServerFail, "pet " + petId + " is not for sale");
			}
			if (!initial && s.Player.Pets.Count >= PetSlots(s.Server, s.Player))
			{
				return Reply.Fail(Errors.ServerFail, "the stables are full");
			}
			if (!initial && (pet["requiredCityLevel"] != null && (int)pet["requiredCityLevel"] > s.Player.Level || !s.Player.Pay(pet["price"])))
			{
				return Reply.Fail(Errors.ServerFail, "pet " + petId + " needs a higher city level or more cash");
			}
			s.Player.Pets.Add(NewPet(pet));
			return Account(s);
		}

		/// <summary>
		/// A player's own pet as Pet.Parse reads it: the settings pet under a new id, with "pid" for the
		/// settings id (no "prefabId", which would make the id the settings id), unnamed, no xp, full
		/// health ("health" the most, "currentHealth" what it has, at "healthAt") and the settings
		/// abilities in the slots of their order.
		/// </summary>
		public static JsonObject NewPet(JsonNode settingsPet)
		{
			JsonObject pet = settingsPet.DeepClone().AsObject();
			pet.Remove("prefabId");
			pet.Remove("levelUp");
			pet["pid"] = int.Parse((string)settingsPet["id"]);
			pet["id"] = Guid.NewGuid().ToString("N");
			pet["xp"] = 0;
			pet["skillPoints"] = 0;
			pet["currentHealth"] = (double)pet["health"];
			pet["healthAt"] = Player.Time(DateTime.UtcNow);
			var abilities = new JsonArray();
			if (settingsPet["abilities"] != null)
			{
				foreach (JsonNode id in settingsPet["abilities"].AsArray())
				{
					abilities.Add(new JsonObject { ["abilityMetaId"] = MetaId(settingsPet.Root, (int)id), ["position"] = abilities.Count });
				}
			}
			pet["abilities"] = abilities;
			return pet;
		}

		private static int MetaId(JsonNode settings, int abilityId)
		{
			foreach (JsonNode a in settings["abilities"].AsArray())
			{
				if ((int)a["id"] == abilityId)
				{
					return (int)a["metaId"];
				}
			}
			return abilityId;
		}

		#region Health

		/// <summary>
		/// Health regained per tick and the tick in seconds: the settings' petRegeneration, the tick and
		/// bonus of the veterinarian's level once it is built.
		/// </summary>
		public static void Regeneration(GameServer server, Player player, out double perTick, out double tick)
		{
			JsonNode regen = server.Settings.Data["petRegeneration"];
			perTick = (double)regen["healthPerTick"];
			tick = (double)regen["tickDuration"];
			Building vet = Built(player, 6);
			if (vet != null)
			{
				JsonNode level = BuildingLevel(server, 6, vet.Level);
				tick = (double)level["tickDuration"];
				perTick *= 1 + (double)level["bonusRegenerationPerc"] / 100;
			}
		}

		/// <summary>
		/// Health now: the health stored at healthAt plus what regenerated since, up to the most (a pet
		/// stored without healthAt has what it was given).
		/// </summary>
		public static double Health(GameServer server, Player player, JsonObject pet)
		{
			if (pet["healthAt"] == null)
			{
				return pet["currentHealth"] != null ? (double)pet["currentHealth"] : (double)pet["health"];
			}
			double perTick, tick;
			Regeneration(server, player, out perTick, out tick);
			double since = (DateTime.UtcNow - DateTime.FromFileTimeUtc((long)pet["healthAt"])).TotalSeconds;
			return Math.Min((double)pet["health"], (double)pet["currentHealth"] + since / tick * perTick);
		}

		/// <summary>
		/// The pets as the account sends them: health as it is now, with the regeneration that the
		/// client goes on counting from there; the server's own keys left out.
		/// </summary>
		public static JsonArray Pets(GameServer server, Player player)
		{
			double perTick, tick;
			Regeneration(server, player, out perTick, out tick);
			var pets = new JsonArray();
			foreach (JsonObject pet in player.Pets.Select(p => p.AsObject()))
			{
				JsonObject sent = pet.DeepClone().AsObject();
				sent["currentHealth"] = Health(server, player, pet);
				sent.Remove("healthAt");
				sent["regeneration"] = new JsonObject { ["healthPerTick"] = perTick, ["tickDuration"] = (int)tick };
				pets.Add(sent);
			}
			return pets;
		}

		/// <summary>
		/// Seconds until full health, in whole ticks, rounded up to whole minutes, as the client prices it.
		/// </summary>
		public static double SecondsToFullHealth(GameServer server, Player player, JsonObject pet)
		{
			double perTick, tick;
			Regeneration(server, player, out perTick, out tick);
			double missing = Math.Ceiling((double)pet["health"] - Health(server, player, pet));
			double seconds = Math.Ceiling(missing / perTick) * tick;
			return Math.Ceiling(seconds / 60) * 60;
		}

		/// <summary>
		/// Diamonds to skip this many seconds: one per started period of the kind (TimeUtil.TimeToCash).
		/// </summary>
		public static int Diamonds(double seconds, int secondsPerDiamond)
		{
			return seconds <= 0 ? 0 : (int)Math.Ceiling(seconds / secondsPerDiamond);
		}

		public const int HEALTH_SECONDS_PER_DIAMOND = 120, GYM_SECONDS_PER_DIAMOND = 600;

		/// <summary>
		/// {"petId", "clientTimeLeft"}: full health now, for the diamonds the time left costs.
		/// </summary>
		private static Reply PetHealthSpeedUp(Session s, JsonNode body)
		{
			JsonObject pet = FindPet(s, body);
			if (pet == null)
			{
				return NoPet(body);
			}
			int price = Diamonds(SecondsToFullHealth(s.Server, s.Player, pet), HEALTH_SECONDS_PER_DIAMOND);
			if (price == 0 || !s.Player.Pay(new JsonObject { ["diamonds"] = price }))
			{
				return Reply.Fail(Errors.ServerFail, price == 0 ? "the pet's health is full" : "not enough diamonds");
			}
			pet["currentHealth"] = (double)pet["health"];
			pet["healthAt"] = Player.Time(DateTime.UtcNow);
			return Account(s);
		}

		#endregion

		#region Level, stats, name, release, favourite

		/// <summary>
		/// {"petId", "consumePetIds": [...]}: one level up once the pet has the next level's xp, below the
		/// settings' maxPetLevel and the stables' cap, for the gold of LevelUpPrice, giving up the pets that
		/// level's petRequired asks for; it gains the level's skill points.
		/// </summary>
		private static Reply UpdatePetLevel(Session s, JsonNode body)
		{
			JsonObject pet = FindPet(s, body);
			if (pet == null)
			{
				return NoPet(body);
			}
			JsonNode levelUp = SettingsPet(s.Server, (int)pet["pid"])["levelUp"];
			int next = (int)pet["level"] + 1;
			Building stables = Built(s.Player, 5);
			int cap = stables == null ? 0 : (int)BuildingLevel(s.Server, 5, stables.Level)["maxPetLevel"];
			if (levelUp == null || stables == null || next > (int)s.Server.Settings.Data["maxPetLevel"] || (cap != 0 && next > cap))
			{
				return Reply.Fail(Errors.ServerFail, "the pet cannot grow past level " + (next - 1) + " here");
			}
			if ((int)pet["xp"] < XpForLevel(levelUp, next))
			{
				return Reply.Fail(Errors.ServerFail, "the pet needs " + XpForLevel(levelUp, next) + " xp");
			}
			var consumed = new List<JsonObject>();
			foreach (JsonNode id in body["consumePetIds"]?.AsArray() ?? new JsonArray())
			{
				JsonObject victim = FindPet(s, new JsonObject { ["petId"] = (string)id });
				if (victim == null || victim == pet || Busy(victim) || consumed.Contains(victim))
				{
					return Reply.Fail(Errors.ServerFail, "pet " + id + " cannot be given up");
				}
				consumed.Add(victim);
			}
			JsonNode required = levelUp["petRequired"]?[next.ToString()];
			if (required != null && consumed.Count(v => (int)v["level"] >= (int)required["petLevel"]) < (int)required["count"])
			{
				return Reply.Fail(Errors.ServerFail, "level " + next + " needs " + required["count"] + " pets of level " + required["petLevel"]);
			}
			if (!s.Player.Pay(new JsonObject { ["coins"] = LevelUpPrice(levelUp, next) }))
			{
				return Reply.Fail(Errors.ServerFail, "not enough gold");
			}
			foreach (JsonObject victim in consumed)
			{
				s.Player.Pets.Remove(victim);
				if (s.Player.FavouritePetId == (string)victim["id"])
				{
					s.Player.FavouritePetId = string.Empty;
				}
			}
			pet["level"] = next;
			pet["skillPoints"] = (int)pet["skillPoints"] + (int)levelUp["skillPoints"];
			return Account(s);
		}

		/// <summary>
		/// As PetLevelRequirement.XpForLevelRequired: ceil((xpB + level * xpG) * level / xpB), xpG whole.
		/// </summary>
		public static int XpForLevel(JsonNode levelUp, int level)
		{
			double b = (int)levelUp["xpB"], g = (int)(double)levelUp["xpG"];
			return (int)Math.Ceiling((float)((b + level * g) * level / b));
		}

		/// <summary>
		/// As PetLevelRequirement.LevelUpPrice: ceil(coef ^ (sqrt(level) rounded up to hundredths)) gold.
		/// </summary>
		public static int LevelUpPrice(JsonNode levelUp, int level)
		{
			float power = (int)Math.Ceiling(MathF.Sqrt(level) * 100) / 100.0f;
			return (int)Math.Ceiling(MathF.Pow((float)(double)levelUp["LevelUpCoef"], power));
		}

		private static readonly Dictionary<string, string> statKeys = new Dictionary<string, string>
		{
			{ "Health", "health" }, { "Mojo", "mojo" }, { "Ferocity", "ferocity" }, { "Endurance", "endurance" }
		};

		/// <summary>
		/// {"petId", "params": {"Health"/"Mojo"/"Ferocity"/"Endurance": points}}: each point adds the pet
		/// class's modifier of that stat (health raises the most and what the pet has alike).
		/// </summary>
		private static Reply UpdatePetStats(Session s, JsonNode body)
		{
			JsonObject pet = FindPet(s, body);
			if (pet == null)
			{
				return NoPet(body);
			}
			JsonObject points = body["params"]?.AsObject();
			if (points == null || points.Count == 0 || points.Any(p => !statKeys.ContainsKey(p.Key) || (int)p.Value <= 0)
				|| points.Sum(p => (int)p.Value) > (int)pet["skillPoints"])
			{
				return Reply.Fail(Errors.ServerFail, "not that many skill points");
			}
			JsonNode petClass = s.Server.Settings.Data["petClasses"].AsArray().First(c => (int)c["id"] == (int)pet["classId"]);
			foreach (var p in points)
			{
				string key = statKeys[p.Key];
				double gain = (int)p.Value * (double)petClass[key + "Modifier"];
				if (key == "health")
				{
					pet["currentHealth"] = Health(s.Server, s.Player, pet) + gain;
					pet["healthAt"] = Player.Time(DateTime.UtcNow);
				}
				else if (key == "endurance" && pet["initialStats"]?["endurance"] != null)
				{
					pet["initialStats"]["endurance"] = (double)pet["initialStats"]["endurance"] + gain;
				}
				pet[key] = (double)pet[key] + gain;
			}
			pet["skillPoints"] = (int)pet["skillPoints"] - points.Sum(p => (int)p.Value);
			return Account(s);
		}

		/// <summary>
		/// {"petId", "name"}: naming a pet is free, renaming a named one costs changePetNamePrice.
		/// </summary>
		private static Reply ChangePetName(Session s, JsonNode body)
		{
			JsonObject pet = FindPet(s, body);
			string name = ((string)body["name"] ?? string.Empty).Trim();
			if (pet == null)
			{
				return NoPet(body);
			}
			if (name.Length == 0)
			{
				return Reply.Fail(Errors.ServerFail, "a name cannot be empty");
			}
			bool named = !string.IsNullOrEmpty((string)pet["name"]);
			if (named && !s.Player.Pay(s.Server.Settings.Data["changePetNamePrice"]))
			{
				return Reply.Fail(Errors.ServerFail, "not enough cash to rename");
			}
			pet["name"] = name;
			return Account(s);
		}

		/// <summary>
		/// {"petId"}: the pet leaves the stables; never the last one, nor a busy one.
		/// </summary>
		private static Reply RemovePet(Session s, JsonNode body)
		{
			JsonObject pet = FindPet(s, body);
			if (pet == null)
			{
				return NoPet(body);
			}
			if (s.Player.Pets.Count == 1 || Busy(pet))
			{
				return Reply.Fail(Errors.ServerFail, "the last pet or a busy pet cannot be released");
			}
			s.Player.Pets.Remove(pet);
			if (s.Player.FavouritePetId == (string)pet["id"])
			{
				s.Player.FavouritePetId = string.Empty;
			}
			return Account(s);
		}

		/// <summary>
		/// {"petId"}: one of the player's pets, or "" for none.
		/// </summary>
		private static Reply SetFavouritePet(Session s, JsonNode body)
		{
			string id = (string)body["petId"] ?? string.Empty;
			if (id != string.Empty && FindPet(s, body) == null)
			{
				return NoPet(body);
			}
			s.Player.FavouritePetId = id;
			return Account(s);
		}

		#endregion

		#region Abilities

		/// <summary>
		/// {"abilityMetaId", "position", "petId"}: a researched ability whose first level the pet's level allows, into
		/// a free slot that the pet's level has opened (settings abilitySlotLevels), once per pet.
		/// </summary>
		private static Reply SetPetAbility(Session s, JsonNode body)
		{
			JsonObject pet = FindPet(s, body);
			if (pet == null)
			{
				return NoPet(body);
			}
			int meta = (int)body["abilityMetaId"], position = (int)body["position"], level = (int)pet["level"];
			int slots = s.Server.Settings.Data["abilitySlotLevels"].AsArray().Count(l => (int)l <= level);
			JsonNode first = s.Server.Settings.Data["abilities"].AsArray().FirstOrDefault(a => (int)a["metaId"] == meta && (int)a["level"] == 1);
			JsonArray abilities = pet["abilities"].AsArray();
			bool researched = first != null && s.Player.Abilities.TryGetValue((int)first["id"], out DateTime completedAt) && completedAt <= DateTime.UtcNow;
			if (!researched || (int)first["petLevel"] > level || position < 0 || position >= slots
				|| abilities.Any(a => (int)a["abilityMetaId"] == meta || (int)a["position"] == position))
			{
				return Reply.Fail(Errors.ServerFail, "ability " + meta + " cannot go into slot " + position);
			}
			abilities.Add(new JsonObject { ["abilityMetaId"] = meta, ["position"] = position });
			return Account(s);
		}

		/// <summary>
		/// {"abilityMetaId", "petId"}: the ability leaves its slot; a pet keeps at least one.
		/// </summary>
		private static Reply RemovePetAbility(Session s, JsonNode body)
		{
			JsonObject pet = FindPet(s, body);
			if (pet == null)
			{
				return NoPet(body);
			}
			JsonArray abilities = pet["abilities"].AsArray();
			JsonNode ability = abilities.FirstOrDefault(a => (int)a["abilityMetaId"] == (int)body["abilityMetaId"]);
			if (ability == null)
			{
				return Reply.Fail(Errors.ServerFail, "the pet has no ability " + body["abilityMetaId"]);
			}
			abilities.Remove(ability);
			return Account(s);
		}

		#endregion

		#region Gym

		/// <summary>
		/// {"petId", "durationHours"}: an idle pet trains in the built gym, for up to its level's
		/// maxHoursTrain, while a training slot (maxPetCount) is free; it costs hours * (coinsPerHour +
		/// trainingCoef * pet level) gold and earns xpPerHour for each hour.
		/// </summary>
		private static Reply StartTraining(Session s, JsonNode body)
		{
			JsonObject pet = FindPet(s, body);
			if (pet == null)
			{
				return NoPet(body);
			}
			Building gym = Built(s.Player, 1);
			if (gym == null || gym.CompletedAt > DateTime.UtcNow)
			{
				return Reply.Fail(Errors.ServerFail, "the gym is not ready");
			}
			JsonNode level = BuildingLevel(s.Server, 1, gym.Level);
			int hours = (int)body["durationHours"];
			int training = s.Player.Pets.Count(p => p["training"] != null);
			if (Busy(pet) || hours < 1 || hours > (int)level["maxHoursTrain"] || training >= (int)level["maxPetCount"])
			{
				return Reply.Fail(Errors.ServerFail, "the pet cannot train for " + hours + " hours now");
			}
			int price = hours * ((int)level["coinsPerHour"] + (int)level["trainingCoef"] * (int)pet["level"]);
			if (!s.Player.Pay(new JsonObject { ["coins"] = price }))
			{
				return Reply.Fail(Errors.ServerFail, "not enough gold");
			}
			DateTime now = DateTime.UtcNow;
			pet["training"] = new JsonObject
			{
				["startedAt"] = Player.Time(now), ["endsAt"] = Player.Time(now.AddHours(hours)), ["xpPerHour"] = (int)level["xpPerHour"]
			};
			return Account(s);
		}

		/// <summary>
		/// Ends the training and gives the xp of that many whole hours.
		/// </summary>
		private static void EndTraining(JsonObject pet, double hours)
		{
			pet["xp"] = (int)pet["xp"] + (int)pet["training"]["xpPerHour"] * (int)hours;
			pet.Remove("training");
		}

		private static double TrainingHours(JsonObject pet)
		{
			JsonNode t = pet["training"];
			return (DateTime.FromFileTimeUtc((long)t["endsAt"]) - DateTime.FromFileTimeUtc((long)t["startedAt"])).TotalHours;
		}

		private static double TrainingSecondsLeft(JsonObject pet)
		{
			return (DateTime.FromFileTimeUtc((long)pet["training"]["endsAt"]) - DateTime.UtcNow).TotalSeconds;
		}

		/// <summary>
		/// {"petId"}: stops a training; the whole hours passed count.
		/// </summary>
		private static Reply AbortTraining(Session s, JsonNode body)
		{
			JsonObject pet = FindPet(s, body);
			if (pet == null || pet["training"] == null)
			{
				return Reply.Fail(Errors.ServerFail, "the pet is not training");
			}
			EndTraining(pet, (DateTime.UtcNow - DateTime.FromFileTimeUtc((long)pet["training"]["startedAt"])).TotalHours + 0.5 / 3600);
			return Account(s);
		}

		/// <summary>
		/// {"petId"}: a finished training gives all its hours' xp.
		/// </summary>
		private static Reply CompleteTraining(Session s, JsonNode body)
		{
			JsonObject pet = FindPet(s, body);
			if (pet == null || pet["training"] == null || TrainingSecondsLeft(pet) > 0)
			{
				return Reply.Fail(Errors.ServerFail, "the pet's training has not finished");
			}
			EndTraining(pet, TrainingHours(pet) + 0.5 / 3600);
			return Account(s);
		}

		/// <summary>
		/// {"petId", "clientTimeLeft"}: finishes a training now for the diamonds its time left costs.
		/// </summary>
		private static Reply SpeedUpTraining(Session s, JsonNode body)
		{
			JsonObject pet = FindPet(s, body);
			if (pet == null || pet["training"] == null)
			{
				return Reply.Fail(Errors.ServerFail, "the pet is not training");
			}
			if (!s.Player.Pay(new JsonObject { ["diamonds"] = Diamonds(TrainingSecondsLeft(pet), GYM_SECONDS_PER_DIAMOND) }))
			{
				return Reply.Fail(Errors.ServerFail, "not enough diamonds");
			}
			EndTraining(pet, TrainingHours(pet) + 0.5 / 3600);
			return Account(s);
		}

		#endregion

		#region Won pets and slots

		/// <summary>
		/// {"petId": settings id}: a pet the player won (a fight's or quest's reward, kept in WonPets)
		/// joins the stables while a slot is free.
		/// </summary>
		private static Reply AddWonPet(Session s, JsonNode body)
		{
			int petId = (int)body["petId"];
			JsonNode pet = SettingsPet(s.Server, petId);
			if (pet == null || !s.Player.WonPets.Contains(petId))
			{
				return Reply.Fail(Errors.ServerFail, "pet " + petId + " was not won");
			}
			if (s.Player.Pets.Count >= PetSlots(s.Server, s.Player))
			{
				return Reply.Fail(Errors.ServerFail, "the stables are full");
			}
			s.Player.WonPets.Remove(petId);
			s.Player.Pets.Add(NewPet(pet));
			return Account(s);
		}

		/// <summary>
		/// {}: one more stable slot for the diamonds of extraPetSlotPrice (base + growth * slots bought).
		/// </summary>
		private static Reply BuyPetSlot(Session s, JsonNode body)
		{
			JsonNode price = JsonNode.Parse((string)s.Server.Settings.Data["extraPetSlotPrice"]);
			int diamonds = (int)price["base"] + (int)price["growth"] * s.Player.ExtraPetSlots;
			if (!s.Player.Pay(new JsonObject { ["diamonds"] = diamonds }))
			{
				return Reply.Fail(Errors.ServerFail, "not enough diamonds");
			}
			s.Player.ExtraPetSlots++;
			return Account(s);
		}

		#endregion
	}
}
