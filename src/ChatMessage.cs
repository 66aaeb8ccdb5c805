/*
 * A text chat message. Parse fills the sender id, name and body from the incoming JSON, and logs
 * and returns null on failure; OnReceived files the message into ChatHistory under the sender's
 * id.
 */
using System;
using LitJson;

public class ChatMessage : BaseMessage
{
	public ChatMessage (String fromId, String fromName, String message, Boolean isNew){
		this.senderId = fromId;
		this.senderName = fromName;
		this.body = message;
		this.IsNew = isNew;
		this.Type = MessageType.TextMessage;
	}
	
	/// <summary>
	/// BaseMessage.Parse builds chat messages with this constructor, so received messages arrive
	/// marked as new.
	/// </summary>
	public ChatMessage (){
		this.IsNew = true;
		this.Type = MessageType.TextMessage;
	}
	
	public String Message{
		get{ return body;}
	}

	public override BaseMessage Parse (JsonData jtoken)
	{
		try{
			senderId = jtoken["from"]["id"] != null ? (string)jtoken["from"]["id"] : string.Empty;
			senderName = jtoken["from"]["name"] != null ? (string)jtoken["from"]["name"] : string.Empty;
			body = jtoken["body"] != null ? (string)jtoken["body"] : string.Empty;
			return this;
		}
		catch (Exception ex){
			Logger.Log(LogMode.Error, LoggerLogType.Parsing, ex);
		}
		return null;
	}

	public override string GetMessage ()
	{
		return Message;
	}

	public override void OnOk ()
	{
	}

	public override void OnReceived ()
	{
		ChatHistory.Add (senderId, this);
	}
}
