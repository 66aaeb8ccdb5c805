/*
 * Base type and factory for server messages. The static Parse reads the "type" field, builds the
 * matching subclass and lets its Parse fill it, returning null when the type has no case or any
 * step throws. Subclasses override Parse, GetMessage, OnReceived and the button hooks; the base
 * versions return the instance itself or empty text, or log an error.
 */
using System;
using LitJson;
using UnityEngine;

public class BaseMessage
{
	private class BaseMessagejsonRequest
	{
		public String to;
		public String body;
		public String type;
	}

	/// <summary>
	/// Incoming "type" text is matched to these names case-insensitively, and ToJson writes the
	/// name back out, so the names make up the wire format.
	/// </summary>
	public enum MessageType {
		None, 				// Wrong type
		TextMessage,
		FightRequestMessage,
		FightRequestStatusMessage,
        BalanceUpdate,
        ReadyForSubscribeMatch,
        AchievementUnlocked,
        FriendshipStart,
        FriendshipEnd
	}

	public BaseMessage (){
		Type = MessageType.None;
	}

	public String senderId {get; set;}
	public String senderName {get; set;}
	public String body {get; set;}
	public MessageType Type {get; set;}

	public Boolean IsNew {get;set;} // receiver marks thir messages 

	public virtual BaseMessage Parse(JsonData jtoken){
		return this;
	}

	public virtual String GetMessage(){
		return String.Empty;
	}
    
	public virtual String ToJson(){
		// The outgoing "to" field is filled from senderId, and the type is written as the enum
		// name.
		return JsonUtility.ToJson(new BaseMessagejsonRequest { to = senderId, body = body, type = Type.ToString() }).ToString();
	}

	public static BaseMessage Parse(String message){
		try{
            Debug.Log(message);
			var jtoken = JsonMapper.ToObject(message);
			String typeString = (String)jtoken["type"];
			// Text that matches no name makes Enum.Parse throw, and the catch below turns that
			// into a null result; "None" parses but falls to the default branch, which also ends
			// in null.
			var type = (MessageType)Enum.Parse(typeof(MessageType), typeString, true);
			
			switch (type)
			{
			case MessageType.TextMessage:
				return new ChatMessage().Parse(jtoken);
				
			case MessageType.FightRequestMessage:
				return new FightRequestMessage().Parse(jtoken);
				
			case MessageType.FightRequestStatusMessage:
				return new FightRequestStatusMessage().Parse(jtoken);

            case MessageType.BalanceUpdate:
                return new BalanceUpdateMessage().Parse(jtoken);

            case MessageType.ReadyForSubscribeMatch:
                return new ReadyForSubscribeMatchMessage().Parse(jtoken);

            case MessageType.AchievementUnlocked:
                return new AchievementUnlockedMessage().Parse(jtoken);

            case MessageType.FriendshipStart:
                return new FriendshipStartMessage().Parse(jtoken);

            case MessageType.FriendshipEnd:
                return new FriendshipEndMessage().Parse(jtoken);
				
			default:
				break;
			}
		}
		catch (Exception ex){
			Logger.Log(LogMode.Error, LoggerLogType.Parsing, ex);
		}

		return null;
	}

	
	public virtual void OnOk(){
		
	}
	
	public virtual void OnCancel(){

	}
	
	public virtual void OnReceived(){
		Logger.Log(LogMode.Error, LoggerLogType.Parsing, "bad parsed base message received. OnReceived()");
	}
}
