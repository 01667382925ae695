/*
 * A log entry value plus helpers that forward one message to one or several logs.
 */
using System;
using System.Collections.Generic;

namespace OMInterfaces;

public struct MessageItem
{
	public object sender;
	public string Time;
	public string Output;
	public string OrderNumber;
	private string _message;
	/// <summary>
	/// The readonly getter lets Message be read from readonly instances without a defensive copy.
	/// </summary>
	public string Message { readonly get => _message; set => _message = value; }
	public Exception ExceptionError;
	public MessageStatus Status;
}

public static class MessageItemHelper
{
	public static void AddMessages(IMessageLog messageLog, string message, MessageStatus status = MessageStatus.Ok) => messageLog.AddMessage(message, status);

	/// <summary>
	/// Sends the same message and status to each log in order. The status defaults to Ok.
	/// </summary>
	public static void AddMessages(List<IMessageLog> messageLogs, string message, MessageStatus status = MessageStatus.Ok)
	{
		foreach (var messageLog in messageLogs)
			messageLog.AddMessage(message, status);
	}
}
