/*
 * Abstract base for sending byte messages to a chosen target, with optional raw Deflate
 * compression helpers; subclasses implement the actual send, and onMessageReceived is the event
 * listeners attach to, carrying an int, a byte and a byte array.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine.Events;

public abstract class MessageTransport
{
	public enum MessageTarget
	{
		None,
		Client,
		Host,
		Others,
		All
	}

	public class NetworkMessageEvent : UnityEvent<int, byte, byte[]>
	{
	}

	public NetworkMessageEvent onMessageReceived = new NetworkMessageEvent();

	/// <summary>
	/// Sends without a specific client by passing null as targetClient.
	/// </summary>
	public void SendMessage(byte messageCode, MessageTarget target, byte[] message, bool compress)
	{
		SendMessage(messageCode, target, null, message, compress);
	}

	public abstract void SendMessage(byte messageCode, MessageTarget target, Photon.Realtime.Player targetClient, byte[] message, bool compress);

	protected virtual byte[] Deflate(byte[] message)
	{
		using MemoryStream memoryStream = new MemoryStream(message);
		using MemoryStream memoryStream2 = new MemoryStream();
		// The deflate stream must be disposed before ToArray so its final compressed block is
		// flushed into memoryStream2.
		using (DeflateStream deflateStream = new DeflateStream(memoryStream2, CompressionMode.Compress))
		{
			memoryStream.CopyTo(deflateStream);
		}
		return memoryStream2.ToArray();
	}

	/// <summary>
	/// Reverses Deflate, decompressing the whole input into a new array.
	/// </summary>
	protected virtual byte[] Inflate(byte[] message)
	{
		using MemoryStream stream = new MemoryStream(message);
		using MemoryStream memoryStream = new MemoryStream();
		using (DeflateStream stream2 = new DeflateStream(stream, CompressionMode.Decompress))
		{
			stream2.CopyTo(memoryStream);
		}
		return memoryStream.ToArray();
	}
}
