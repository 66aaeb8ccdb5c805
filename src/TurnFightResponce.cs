/*
 * Turns a server response, raw or as a string, into turn fight data through the same deserializer.
 */
using UnityEngine;

public class TurnFightResponce {
	public static TurnFightData GetData(RawResponce responce){
		return ServerResponceDeserializing.GetTurnFightDataFromServerResponce (responce.Message);
	}

	public static TurnFightData GetData(string responce){
		return ServerResponceDeserializing.GetTurnFightDataFromServerResponce (responce);
	}


}
