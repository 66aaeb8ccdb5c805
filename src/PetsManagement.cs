/*
 * Sends pet actions to the server. Each method packs its arguments into a Dictionary<string,
 * object>, encodes it with JsonParser, and sends it with its own request code through
 * ConnectionManager.Instance.SendMessageToServer. Every success handler parses the reply as an
 * account record and replaces Account.Instance.Info with it before calling callbackOk. As a
 * result, the whole account object, not only the pet, is swapped out on each reply. Every failure
 * handler forwards the raw failure response unchanged, null callbacks are skipped, and the class
 * keeps no state of its own.
 */
using System.Collections.Generic;

public static class PetsManagement
{
	/// <summary>
	/// The pet id is an int here, so it goes into the map as a number rather than as the string ids
	/// most other methods send. AddWonPet does the same.
	/// </summary>
	public static void BuyPet(int petId, Callbacks.EmptyCallback callbackOk, Callbacks.RawRespoceCallback callbackFail)
	{
		// Object values let one map hold ints, strings, a list or a nested dictionary for a single
		// JsonParser.Encode call.
		var parameters = new Dictionary<string, object>();
		parameters.Add("petId", petId);
		string content = JsonParser.Encode(parameters);
	
		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.BuyPet, content,
			responceOk =>
			{
				// Info is overwritten before callbackOk runs, so the callback reads the account
				// from this reply. If GetData throws, the assignment and callbackOk are both
				// skipped, and the previous Info stays.
				Account.Instance.Info = AccountResponce.GetData(responceOk);
				if (callbackOk != null) callbackOk.Invoke();
			},
			responceFail =>
			{
				if (callbackFail != null) callbackFail.Invoke(responceFail);
			});
	}
	
	/// <summary>
	/// Sends one target pet together with a list of other pet ids. The list comes from
	/// petIdsToDestroy and travels under the key consumePetIds.
	/// </summary>
	public static void LevelUpPetById(string petId, List<string> petIdsToDestroy, Callbacks.EmptyCallback callbackOk, Callbacks.RawRespoceCallback callbackFail)
	{
        var parameters = new Dictionary<string, object>();
        parameters.Add("petId", petId);
        // The list object itself goes into the map, so JsonParser.Encode serializes it along with
        // the rest of the body. An empty list is sent as it is, without a check here.
        parameters.Add("consumePetIds", petIdsToDestroy);
        string content = JsonParser.Encode(parameters);

        ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.UpdatePetLevel, content,
			responceOk =>
			{
				// Consumed pets are not removed locally. Any change to them reaches the client
				// only through the account that replaces Info.
				Account.Instance.Info = AccountResponce.GetData(responceOk);
				if (callbackOk != null) callbackOk.Invoke();
			},
			responceFail =>
			{
				if (callbackFail != null) callbackFail.Invoke(responceFail);
			});
	}
	
	public static void UpdatePetSkills(string petId, Dictionary<string, int> upgrades, 
		Callbacks.EmptyCallback callbackOk, Callbacks.RawRespoceCallback callbackFail)
	{
		var parameters = new Dictionary<string, object>();
		parameters.Add("petId", petId);
		// The whole upgrades dictionary becomes the value of params, so each of its string keys
		// keeps its int value inside the request.
		parameters.Add("params", upgrades);
		string content = JsonParser.Encode(parameters);

		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.UpdatePetStats, content,
			responceOk =>
			{
				Account.Instance.Info = AccountResponce.GetData(responceOk);
				if (callbackOk != null) callbackOk.Invoke();
			},
			responceFail =>
			{
				if (callbackFail != null) callbackFail.Invoke(responceFail);
			});
	}
	
	public static void SetPetAsGuard(string petId, int buildingId, int slot, 
		Callbacks.EmptyCallback callbackOk, Callbacks.RawRespoceCallback callbackFail)
	{
		var parameters = new Dictionary<string, object>();
		parameters.Add("petId", petId);
		// The building id is sent under the short key bid, next to slot.
		parameters.Add("bid", buildingId);
		parameters.Add("slot", slot);
		string content = JsonParser.Encode(parameters);
	
		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.SetGuardianPet, content,
			responceOk =>
			{
				// Info is replaced as a whole, not merged, so any local edits to the previous Info
				// object are not carried over.
				Account.Instance.Info = AccountResponce.GetData(responceOk);
				if (callbackOk != null) callbackOk.Invoke();
			},
			responceFail =>
			{
				if (callbackFail != null) callbackFail.Invoke(responceFail);
			});
	}
	
	public static void UnsetPetAsGuard(string petId, int bid, Callbacks.EmptyCallback callbackOk, Callbacks.RawRespoceCallback callbackFail)
	{
		var parameters = new Dictionary<string, object>();
		parameters.Add("petId", petId);
		string content = JsonParser.Encode(parameters);
		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.RemoveGuardianPet, content,
			responceOk =>
			{
				Account.Instance.Info = AccountResponce.GetData(responceOk);
				if (callbackOk != null) callbackOk.Invoke();
			},
			responceFail =>
			{
				if (callbackFail != null) callbackFail.Invoke(responceFail);
			});
	}
	
	public static void SetPetAbility(int abilityMetaId, int positionId, string petId,
		Callbacks.EmptyCallback callbackOk, Callbacks.RawRespoceCallback callbackFail)
	{
		var parameters = new Dictionary<string, object>();
		parameters.Add("abilityMetaId", abilityMetaId);
		// positionId is sent under the key position, while abilityMetaId and petId keep their own
		// names.
		parameters.Add("position", positionId); 
		parameters.Add("petId", petId);
		string content = JsonParser.Encode(parameters);
	
		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.SetPetAbility, content,
			responceOk =>
			{
				Account.Instance.Info = AccountResponce.GetData(responceOk);
				if (callbackOk != null) callbackOk.Invoke();
			},
			responceFail =>
			{
				if (callbackFail != null) callbackFail.Invoke(responceFail);
			}); 
	}
	
	public static void RemovePetAbility(int abilityMetaId, string petId, Callbacks.EmptyCallback callbackOk, Callbacks.RawRespoceCallback callbackFail)
	{
		var parameters = new Dictionary<string, object>();
		// No position is sent when removing. The ability is identified by abilityMetaId together
		// with petId.
		parameters.Add("abilityMetaId", abilityMetaId);
		parameters.Add("petId", petId);
		string content = JsonParser.Encode(parameters);

		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.RemovePetAbility, content,
			responceOk =>
			{
				Account.Instance.Info = AccountResponce.GetData(responceOk);
				if (callbackOk != null) callbackOk.Invoke();
			},
			responceFail =>
			{
				if (callbackFail != null) callbackFail.Invoke(responceFail);
			});
	}
	
	public static void StartPetTraining(string petId, int durationHours, Callbacks.EmptyCallback callbackOk, Callbacks.RawRespoceCallback callbackFail)
	{
		var parameters = new Dictionary<string, object>();
		parameters.Add("petId", petId);
		// durationHours is sent as an int with no range check here, so zero or negative values
		// reach the server as given.
		parameters.Add("durationHours", durationHours);
		string content = JsonParser.Encode(parameters);

		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.StartTraining, content,
			responceOk => 
			{
				Account.Instance.Info = AccountResponce.GetData(responceOk);
				if (callbackOk != null) callbackOk.Invoke();
			},
			responceFail =>
			{
				if (callbackFail != null) callbackFail.Invoke(responceFail);
			});
	}
	
	public static void AbortPetTraining(string petId, Callbacks.EmptyCallback callbackOk, Callbacks.RawRespoceCallback callbackFail)
	{
		var parameters = new Dictionary<string, object>();
		// AbortPetTraining and CompletePetTraining send the same single-key body and differ only
		// in request code.
		parameters.Add("petId", petId);
		string content = JsonParser.Encode(parameters);

		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.AbortTraining, content,
			responceOk =>
			{
				Account.Instance.Info = AccountResponce.GetData(responceOk);

				if (callbackOk != null) callbackOk.Invoke();
			},
			responceFail =>
			{
				if (callbackFail != null) callbackFail.Invoke(responceFail);
			});
	}
	
	public static void CompletePetTraining(string petId, Callbacks.EmptyCallback callbackOk, Callbacks.RawRespoceCallback callbackFail)
	{
		var parameters = new Dictionary<string, object>();
		parameters.Add("petId", petId);
		string content = JsonParser.Encode(parameters);

		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.CompleteTraining, content,
			responceOk =>
			{
				Account.Instance.Info = AccountResponce.GetData(responceOk);

					
				if (callbackOk != null) callbackOk.Invoke();
			},
			responceFail =>
			{
				if (callbackFail != null) callbackFail.Invoke(responceFail);
			});
	}
	
	public static void SpeedUpPetTraining(string petId, long timeLeft, Callbacks.EmptyCallback callbackOk, Callbacks.RawRespoceCallback callbackFail)
	{
		var parameters = new Dictionary<string, object>();
		parameters.Add("petId", petId);
		// timeLeft is the caller's remaining time, sent under clientTimeLeft as a long. For
		// example, 3600 is sent as the number 3600, in whatever unit the caller uses.
		parameters.Add("clientTimeLeft", timeLeft);
		string content = JsonParser.Encode(parameters);

		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.SpeedUpTraining, content,
			responceOk =>
			{
				Account.Instance.Info = AccountResponce.GetData(responceOk);
					
				if (callbackOk != null) callbackOk.Invoke();
			},
			responceFail =>
			{
				if (callbackFail != null) callbackFail.Invoke(responceFail);
			});
	}
	
	public static void SpeedUpPetHealt(string petId, long timeLeft, Callbacks.EmptyCallback callbackOk, Callbacks.RawRespoceCallback callbackFail)
	{
		var parameters = new Dictionary<string, object>();
		// The body has the same shape as in SpeedUpPetTraining, but it is sent with the
		// PetHealthSpeedUp request code.
		parameters.Add("petId", petId);
		parameters.Add("clientTimeLeft", timeLeft);
		string content = JsonParser.Encode(parameters);

		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.PetHealthSpeedUp, content,
			responceOk =>
			{
				Account.Instance.Info = AccountResponce.GetData(responceOk);
					
				if (callbackOk != null) callbackOk.Invoke();
			},
			responceFail =>
			{
				if (callbackFail != null) callbackFail.Invoke(responceFail);
			});
	}
	
	public static void SetPetLevel(string petId, int level, Callbacks.EmptyCallback callbackOk, Callbacks.RawRespoceCallback callbackFail)
	{
		var parameters = new Dictionary<string, object>();
		parameters.Add("petId", petId);
		// The level is set directly to a target value. LevelUpPetById, by contrast, sends pets to
		// consume and no level.
		parameters.Add("level", level);
		string content = JsonParser.Encode(parameters);

		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.SetPetLevel, content,
			responceOk =>
			{
				Account.Instance.Info = AccountResponce.GetData(responceOk);
					
				if (callbackOk != null) callbackOk.Invoke();
			},
			responceFail =>
			{
				if (callbackFail != null) callbackFail.Invoke(responceFail);
			});
	}
	
	public static void SetPetName(string petId, string name, Callbacks.EmptyCallback callbackOk, Callbacks.RawRespoceCallback callbackFail)
	{
		var parameters = new Dictionary<string, object>();
		parameters.Add("petId", petId);
		// The name is sent as given, with no length or content check here.
		parameters.Add("name", name);
		string content = JsonParser.Encode(parameters);
		
		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.ChangePetName, content,
			responceOk =>
			{
				Account.Instance.Info = AccountResponce.GetData(responceOk);
				if (callbackOk != null) callbackOk.Invoke();
			},
			responceFail =>
			{
				if (callbackFail != null) callbackFail.Invoke(responceFail);
			});
	}
	
	public static void RemovePet(string petId, Callbacks.EmptyCallback callbackOk, Callbacks.RawRespoceCallback callbackFail)
	{
		var parameters = new Dictionary<string, object>();
		parameters.Add("petId", petId);
		// Nothing is removed locally beforehand. The removal is seen on the client only through
		// the account reply that replaces Info.
		string content = JsonParser.Encode(parameters);

		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.RemovePet, content,
			responceOk =>
			{
				Account.Instance.Info = AccountResponce.GetData(responceOk);
				if (callbackOk != null) callbackOk.Invoke();
			},
			responceFail =>
			{
				if (callbackFail != null) callbackFail.Invoke(responceFail);
			});

	}
	
	public static void AddWonPet(int petId, Callbacks.EmptyCallback callbackOk, Callbacks.RawRespoceCallback callbackFail)
	{
		var parameters = new Dictionary<string, object>();
		// The id is an int, as in BuyPet, and is sent under the same petId key.
		parameters.Add("petId", petId);
		string content = JsonParser.Encode(parameters);

		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.AddWonPet, content,
			responceOk =>
			{
				Account.Instance.Info = AccountResponce.GetData(responceOk);
				if (callbackOk != null) callbackOk.Invoke();
			},
			responceFail =>
			{
				if (callbackFail != null) callbackFail.Invoke(responceFail);
			});
	}
	
	public static void SetFavouritePet(string petId, Callbacks.EmptyCallback callbackOk, Callbacks.RawRespoceCallback callbackFail)
	{
		var parameters = new Dictionary<string, object>();
		parameters.Add("petId", petId);
		// The body has a single key, like the training calls. The favourite change reaches the
		// client only through the refreshed Info.
		string content = JsonParser.Encode(parameters);
	
		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.SetFavouritePet, content,
			responceOk => 
			{
				Account.Instance.Info = AccountResponce.GetData(responceOk);
				if (callbackOk != null) callbackOk.Invoke();
			},
			responceFail =>
			{
				if (callbackFail != null) callbackFail.Invoke(responceFail);
			}); 
	}
}
