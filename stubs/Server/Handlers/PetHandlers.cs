// Stands in for the server's pet services.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
	public static class PetHandlers
	{
		public static void Register(GameServer server)
		{
			server.Handlers[Code.BuyPet] = BuyPet;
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
			if (!initial && (pet["requiredCityLevel"] != null && (int)pet["requiredCityLevel"] > s.Player.Level || !s.Player.Pay(pet["price"])))
			{
				return Reply.Fail(Errors.ServerFail, "pet " + petId + " needs a higher city level or more cash");
			}
			s.Player.Pets.Add(NewPet(pet));
			return Reply.Ok(s.Player.Account(s.Server));
		}

		/// <summary>
		/// A player's own pet as Pet.Parse reads it: the settings pet under a new id, with "pid" for the
		/// settings id (no "prefabId", which would make the id the settings id), unnamed, no xp.
		/// </summary>
		public static JsonObject NewPet(JsonNode settingsPet)
		{
			JsonObject pet = settingsPet.DeepClone().AsObject();
			pet.Remove("prefabId");
			pet.Remove("levelUp");
			pet["pid"] = int.Parse((string)settingsPet["id"]);
			pet["id"] = Guid.NewGuid().ToString("N");
			pet["xp"] = 0;
			return pet;
		}
	}
}
