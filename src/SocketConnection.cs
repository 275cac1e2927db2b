/*
 * Wraps a TCP socket that connects asynchronously and splits the incoming UTF-8 stream into text
 * messages on a delimiter. createConnection sets host, port and delimiter. Connect resolves or
 * parses the address and starts BeginConnect, whose callback starts the receive loop and then
 * raises onConnect. Each ReceiveCallback decodes the bytes, appends them to incomingData, passes
 * every complete message to onData and keeps the unfinished tail for the next read. These
 * callbacks can run on thread-pool threads, so handlers should not touch Unity objects directly.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

public class SocketConnection  {

	public const int BufferSize = 2048; 
	/// <summary>
	/// One buffer is reused by every BeginReceive; only one receive is outstanding at a time.
	/// </summary>
	public byte[]    buffer = new byte[BufferSize];
	public StringBuilder sb = new StringBuilder();
	public OnConnect onConnect;
	public OnDisconnect onDisconnect;
	public OnData onData;
	private bool isDNS;
	private Socket socket;
	private int port = 80;
	private string host = string.Empty;
	private String delimiter = string.Empty;
	private StringBuilder incomingData = new StringBuilder();
	/// <summary>
	/// The decoder keeps partial multi-byte state between reads, so it must stay the same instance
	/// for the whole connection.
	/// </summary>
	private Decoder decoder = Encoding.UTF8.GetDecoder();
	
	public delegate void OnConnect (SocketConnection con);
	public delegate void OnDisconnect (SocketConnection con);
	public delegate void OnData (SocketConnection con, string data);

	private SocketConnection()
	{}

	public static SocketConnection createConnection(String host, int port, String delimiter,bool isDNS=false)
	{
		return new SocketConnection()
		{ 
			isDNS = isDNS,
			host = host,
			port = port,
			delimiter = delimiter
		};
	}

	public void CloseConnection()
	{
		if (this.socket != null)
			this.socket.Close ();
	}
	
	public bool IsConnected()
	{
		return this.socket != null && this.socket.Connected;
	}

	public void Connect()
	{
		try
		{

			IPAddress ipAddress;
			if (isDNS) {
				Debug.Log (host);
				IPHostEntry ipHostInfo = Dns.GetHostEntry (host);
				// Takes the first address the resolver returns, of whatever family; the socket
				// below is created for that family.
				ipAddress = ipHostInfo.AddressList [0];
				Debug.Log (ipAddress);
			} else {
				ipAddress = IPAddress.Parse (host);
			}
			
			
			IPEndPoint remoteEP = new IPEndPoint(ipAddress, this.port);
			
			
			this.socket = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
			// Disables Nagle batching so short command lines go out immediately.
			this.socket.NoDelay  = true;
			this.socket.BeginConnect( remoteEP,new AsyncCallback(ConnectCallback), socket);

			
		}catch(Exception e){
			// Failures while resolving, parsing or starting the connect are reported through
			// onDisconnect and not thrown to the caller.
			Debug.Log (e);
			if (this.onDisconnect != null)
			{
				this.onDisconnect(this);
			}
		}
	}
	
	private void ConnectCallback(IAsyncResult ar)
	{
		try
		{
			// EndConnect throws if the connection failed. In that case onDisconnect is raised in
			// place of onConnect.
			this.socket.EndConnect(ar);
		}catch(Exception e){
			Debug.Log(e);
			this.socket.Close();
			if (this.onDisconnect != null)
			{
				this.onDisconnect(this);
			}
			return;
		}
		Debug.Log("Socket connected to " + this.socket.RemoteEndPoint.ToString());
		
		// Reading starts before onConnect runs, so replies to anything the handler sends are
		// already being received.
		SetupReceive();
		
		if (this.onConnect != null)
		{
			this.onConnect(this);
		}
	}
	
	public void  Send(string data)
	{
		Debug.Log(">>"+data);
		byte[] byteData = Encoding.UTF8.GetBytes(data);
		// Needs Connect to have created the socket first. When it is not connected, the data is
		// dropped without notice.
		if (socket.Connected)
		{
			socket.BeginSend(byteData, 0, byteData.Length, 0, new AsyncCallback(SendCallback), socket);
		}
		
	}
	
	private void SendCallback(IAsyncResult ar)
	{
		try{
			int bytesSent = this.socket.EndSend(ar);
			
			Debug.Log("Sent " + bytesSent + " bytes to server.");
		}catch(Exception e){
			Debug.Log(e);
		}
	}
	
	private void SetupReceive()
	{
		this.socket.BeginReceive(buffer, 0, BufferSize, 0, new AsyncCallback(ReceiveCallback), socket);
	}
	
	private void ReceiveCallback(IAsyncResult ar)
	{
		try
		{		
			// Zero bytes means the peer closed its side, handled in the else branch below.
			int bytesRead = this.socket.EndReceive(ar);
			
			if (bytesRead > 0)
			{
				// a character split between two reads is kept by the decoder until its last byte comes
				char[] chars = new char[Encoding.UTF8.GetMaxCharCount(bytesRead)];
				string incoming = new string(chars, 0, decoder.GetChars(buffer, 0, bytesRead, chars, 0));

				// append incoming data to previous data in case message was spanned accross multiple packages
				incomingData.Append(incoming); 
				
				
				string totalIncoming = incomingData.ToString();
				if (totalIncoming.Contains(this.delimiter))
				{
					// Split treats every character of the delimiter as a separator. With "\n", the
					// text "a\nb\nc" becomes ["a","b","c"]: a and b are delivered, and "c" is kept
					// for the next read.
					string[] arrMessages = totalIncoming.Split(this.delimiter.ToCharArray());
					
					//the last element is the remainder after the delimiter or empty string
					for (int i = 0; i < arrMessages.Length - 1; i++)
					{
						if (this.onData != null)
						{ 
							this.onData(this, arrMessages[i]);
						}
					}
					// If the text ends with the delimiter, the last element is empty and
					// incomingData becomes empty.
					incomingData.Remove(0, incomingData.Length);
					incomingData.Append(arrMessages[arrMessages.Length - 1]);
				}
				
				// Re-arms the receive only after this chunk is fully handled, which keeps messages
				// in order.
				this.SetupReceive();
			}else
			{
				Debug.Log("Client " + this.socket.RemoteEndPoint + ", disconnected");
				
				// onDisconnect runs before the socket is shut down, while RemoteEndPoint can still
				// be read.
				if(this.onDisconnect != null)
				{
					this.onDisconnect(this);
				}
				
				// There is no more data from the client
				this.socket.Shutdown(SocketShutdown.Both);
				this.socket.Close();
			}
		}catch(Exception e)
		{
			// Any exception in this method, including one thrown by an onData handler, closes the
			// socket and reports a disconnect.
			if(this.onDisconnect != null)
			{
				this.onDisconnect(this);
			}
			this.socket.Close();
		}
	}
}
