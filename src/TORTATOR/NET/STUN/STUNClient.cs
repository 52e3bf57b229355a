/*
 * Finds the public address and port that a local UDP port maps to by sending STUN binding
 * requests, and sorts the NAT in front of it into a type. GetNATMapping hands the work to a
 * background delegate. InternalGetNATMapping binds one socket and tries each listed server in
 * turn, running a fixed sequence of tests through SendAndReceive, which resends with growing
 * timeouts and matches replies by transaction ID. Results go out through NATMappingInfoReady.
 * GetExternalIP runs only the first test, synchronously. STUNMessage and STUNMessageAttribute
 * convert messages to and from big-endian bytes.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

namespace TORTATOR.NET.STUN
{
	class STUNClient
	{
		
		/// <summary>
		/// Raised with the NATInformation result and the caller's cookie when a mapping run ends,
		/// including runs where no server answered.
		/// </summary>
		public event NATMappingReadyHandler NATMappingInfoReady;
		
		public STUNClient()
		{
		
		}

		/// <summary>
		/// Returns at once, because the lookup runs on a thread-pool thread and the result arrives
		/// only through NATMappingInfoReady. STUNServer may hold several servers separated by ';',
		/// each as host or host:port, and cookie is handed back unchanged.
		/// </summary>
		public void  GetNATMapping(int localPort, string STUNServer, object cookie)
		{
			GetNATMappingHandler getNATMappingAsync = new GetNATMappingHandler(InternalGetNATMapping);
			getNATMappingAsync.BeginInvoke(localPort, STUNServer, cookie, null, null);
		}

		private void RaiseNATMappingInfoReadyEvent(NATInformation natInfo, object cookie)
		{
			if (NATMappingInfoReady!=null)
			{
				// Only the delegate's Target is checked, and with several subscribers that is the
				// last one added. When it is a control owned by another thread, the call is queued
				// on that thread; otherwise handlers run on the worker thread.
				Control targetControl = NATMappingInfoReady.Target as Control;
				if (targetControl != null && targetControl.InvokeRequired)
				{
					targetControl.BeginInvoke(NATMappingInfoReady, new object[] {natInfo, cookie});
				}
				else
				{
					NATMappingInfoReady(natInfo, cookie);
				}
			}
		}
		
		/// <summary>
		/// The tests run in order. A plain request gives the mapped endpoint. If that equals the
		/// local endpoint, one request asking for a changed IP and port decides None or Symmetric.
		/// Otherwise a reply to that request means FullCone. Failing that, a different mapping seen
		/// through the alternate address means Symmetric. Last, a reply to a port-only change means
		/// RestrictedCone, and no reply means PortRestrictedCone.
		/// </summary>
		private void InternalGetNATMapping(int localPort, string STUNServer, object cookie)
		{
			// Keeps its default values when binding fails; it holds NotConnected when the last
			// server reached gave no answer.
			NATInformation resultingNATInfo = new NATInformation();
			Socket udpSocket = null;

			udpSocket = new Socket(AddressFamily.InterNetwork,
				SocketType.Dgram,
				ProtocolType.Udp);
			IPEndPoint localEP = new IPEndPoint(IPAddress.Any, localPort);
			try
			{
				udpSocket.Bind(localEP);
			}
			catch (SocketException)
			{
				//the local port is taken: no server can be asked. Notify
				udpSocket.Close();
				RaiseNATMappingInfoReadyEvent(resultingNATInfo, cookie);
				return;
			}
			
			//loop through every server
			string[] stunServers = STUNServer.Split(new Char[] {';'});
			foreach (string server in stunServers)
			{
				string curServer = server.Trim();
				try
				{
					//if no port is specified with the IP, then use the default port
					int port = 3478;
					string IP = curServer;
					if (curServer.IndexOf(':')>=0)
					{
						IP = curServer.Split(new Char[]{':'})[0];
						port = System.Convert.ToInt32(curServer.Split(new Char[]{':'})[1]);
					}
					// Only the first address that DNS returns is used.
					IPEndPoint stunEndPoint = new IPEndPoint(
						Dns.Resolve(IP).AddressList[0],port);

					STUNMessage stunRequest = new STUNMessage();
					stunRequest.MessageType = STUNMessageType.BindingRequest;

					STUNMessage receivedSTUNMessage = SendAndReceive(udpSocket, stunRequest, stunEndPoint, false);

					if (receivedSTUNMessage == null)
					{
						//NAT is not reachable through this server. Try the next one
						resultingNATInfo.NATType = NATType.NotConnected;
						continue;
					}

					// Read now because receivedSTUNMessage is overwritten by the later tests, and
					// the alternate address is needed afterwards.
					STUNMessageAttribute changedAddress = receivedSTUNMessage.GetAttribute(STUNAttributeType.ChangedAddress);
					IPEndPoint receivedEP = GetIPEPFromMappedAddressBytes(receivedSTUNMessage.GetAttribute(STUNAttributeType.MappedAddress).AttributeValue);
					resultingNATInfo.ExternalIPAddress = receivedEP.Address.ToString();
					resultingNATInfo.ExternalPort = receivedEP.Port;

					// Sets the change-IP and change-port flags on the reused request.
					// SendAndReceive gives the request a fresh transaction ID on each call.
					stunRequest.AddAttribute(STUNAttributeType.ChangeRequest, CreateChangeRequestAttributeValue(true,true));
					//the socket is bound to any address, so the address it sends from toward the
					//server is read from a second socket connected there
					Socket routeSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
					routeSocket.Connect(stunEndPoint);
					IPAddress localAddress = ((IPEndPoint)routeSocket.LocalEndPoint).Address;
					routeSocket.Close();
					// A mapped endpoint equal to the local address and port means no translation,
					// so only the filtering of unsolicited traffic remains to be tested.
					if (receivedEP.Address.Equals(localAddress) && receivedEP.Port == localEP.Port)
					{
						// The reply should come from the server's other address and port, so it is
						// read with Receive, which does not record the sender.
						receivedSTUNMessage = SendAndReceive(udpSocket, stunRequest, stunEndPoint, true);
						if (receivedSTUNMessage==null)
						{
							resultingNATInfo.NATType = NATType.Symmetric;
						}
						else 
						{
							resultingNATInfo.NATType = NATType.None;
						}
						udpSocket.Close();
				        RaiseNATMappingInfoReadyEvent(resultingNATInfo, cookie);
						return;
					}

					// The address is translated. A reply sent from both a new IP and a new port
					// means any outside host can reach the mapping.
					receivedSTUNMessage = SendAndReceive(udpSocket, stunRequest, stunEndPoint, true);
					if (receivedSTUNMessage!=null) 
					{
						resultingNATInfo.NATType = NATType.FullCone;
						udpSocket.Close();
                        RaiseNATMappingInfoReadyEvent(resultingNATInfo, cookie);
						return;
					}

					// The changed-address value has the same layout as a mapped address, so the
					// same parser reads it.
					IPEndPoint changedEP = GetIPEPFromMappedAddressBytes(changedAddress.AttributeValue);
					// Drops the change request so that the alternate server answers from the
					// address it was asked on.
					stunRequest.ClearAttributes();
					receivedSTUNMessage = SendAndReceive(udpSocket, stunRequest, changedEP, true);

					receivedEP = GetIPEPFromMappedAddressBytes(receivedSTUNMessage.GetAttribute(STUNAttributeType.MappedAddress).AttributeValue);
					if (!(receivedEP.Address.ToString()==resultingNATInfo.ExternalIPAddress && receivedEP.Port==resultingNATInfo.ExternalPort))
					{
						resultingNATInfo.NATType=NATType.Symmetric;
						udpSocket.Close();
                        RaiseNATMappingInfoReadyEvent(resultingNATInfo, cookie);
						return;
					}

					stunRequest.ClearAttributes();
					// Port-only change: the flag byte becomes 2.
					stunRequest.AddAttribute(STUNAttributeType.ChangeRequest, CreateChangeRequestAttributeValue(false, true));
					receivedSTUNMessage = SendAndReceive(udpSocket, stunRequest, stunEndPoint, true);
					// A reply from the same IP on another port means the filter checks only the
					// IP; no reply means it also checks the port.
					if (receivedSTUNMessage!=null) 
					{
						resultingNATInfo.NATType = NATType.RestrictedCone;
					} 
					else 
					{
						resultingNATInfo.NATType = NATType.PortRestrictedCone;
					}
					udpSocket.Close();
					udpSocket = null;

                    RaiseNATMappingInfoReadyEvent(resultingNATInfo, cookie);

					//everything was good, exiting the loop
					return;
				}
				catch
				{
					// Any exception, such as a DNS failure, a bad port or an absent attribute,
					// abandons this server. The socket stays bound for the next server.
					continue;
				}
			}
			// Reached only when no server finished the tests; the partial result is still
			// reported.
			if (udpSocket!=null)
			{
				udpSocket.Close();
				udpSocket = null;
			}
            RaiseNATMappingInfoReadyEvent(resultingNATInfo, cookie);
		}

		/// <summary>
		/// Runs only the first test and returns the mapped endpoint from the first server that
		/// answers, or null if none did. Unlike the asynchronous path, a bind failure is rethrown
		/// after the socket is closed.
		/// </summary>
		public static IPEndPoint GetExternalIP(int localPort, string STUNServer)
		{
			Socket udpSocket = new Socket(AddressFamily.InterNetwork, 
				SocketType.Dgram, 
				ProtocolType.Udp);
			IPEndPoint localEP = new IPEndPoint(IPAddress.Any, localPort);
			try
			{
				udpSocket.Bind(localEP);
			}
			catch
			{
				udpSocket.Close();
				throw;
			}
			
			//loop through every server
			string[] stunServers = STUNServer.Split(new Char[] {';'});
			foreach (string server in stunServers)
			{
				string curServer = server.Trim();
				try
				{
					//if no port is specified with the IP, then use the default port
					int port = 3478;
					string IP = curServer;
					if (curServer.IndexOf(':')>=0)
					{
						IP = curServer.Split(new Char[]{':'})[0];
						port = System.Convert.ToInt32(curServer.Split(new Char[]{':'})[1]);
					}
					IPEndPoint stunEndPoint = new IPEndPoint(
						Dns.Resolve(IP).AddressList[0],port);

					STUNMessage stunRequest = new STUNMessage();
					stunRequest.MessageType = STUNMessageType.BindingRequest;

					STUNMessage receivedSTUNMessage = SendAndReceive(udpSocket, stunRequest, stunEndPoint, false);

					if (receivedSTUNMessage != null)
					{
						udpSocket.Close();
						udpSocket = null;

						return GetIPEPFromMappedAddressBytes(receivedSTUNMessage.GetAttribute(STUNAttributeType.MappedAddress).AttributeValue);
					}
				}
				catch{}
			}
			if (udpSocket!=null)
			{
				udpSocket.Close();
				udpSocket = null;
			}
			return null;
		}
		
		/// <summary>
		/// Sends up to nine times. The receive timeout starts at 100 ms and doubles after each
		/// failed receive, capped at 1600: 100, 200, 400, 800, then 1600 five times, about 9.5 s in
		/// the worst case. It returns null when the tries run out or when sending throws.
		/// </summary>
		static private STUNMessage SendAndReceive(Socket udpSocket, STUNMessage stunMessage, EndPoint remoteEP, bool enableReceiveFromAll)
		{
			try
			{
				int timeout = 100;
				int retries = 0;
				STUNMessage receivedSTUNMessage = new STUNMessage();
				byte[] recvArray = new byte[512];

				// A new ID per call means a reply to an earlier test cannot be mistaken for this
				// one. A Guid's 16 bytes fill the ID field exactly.
				stunMessage.TransactionID = Guid.NewGuid().ToByteArray();

				while (true)
				{
					if (retries == 9)
					{
						return null;
					}
					else
					{
						udpSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, timeout);
						
						udpSocket.SendTo(stunMessage.Serialize(), remoteEP);
						retries++;

						try
						{
							if (!enableReceiveFromAll)
							{
								// ReceiveFrom writes the sender into remoteEP, so any resend later
								// in this call goes to whoever sent the last datagram.
								udpSocket.ReceiveFrom(recvArray, ref remoteEP);
							}
							else
							{
								udpSocket.Receive(recvArray);
							}
							//a late reply to an earlier request is passed over, and the request goes out
							//and is read again
							receivedSTUNMessage.DeSerialize(recvArray);
							// A mismatched ID falls through to another send, and it uses up one of
							// the nine tries.
							if (ArraysAreEqual(stunMessage.TransactionID, receivedSTUNMessage.TransactionID))
							{
								break;
							}
						}
						catch
						{
							// Parse errors land here as well as timeouts, so they also double the
							// wait.
							if (timeout >= 1600)
							{
								timeout = 1600;
							}
							else
							{
								timeout = timeout * 2;
							}
						}
					}
				}

				// recvArray is unchanged since the break, so this parse yields the matching
				// message again.
				receivedSTUNMessage.DeSerialize(recvArray);

				if (!ArraysAreEqual(stunMessage.TransactionID, receivedSTUNMessage.TransactionID))
				{
					return null;
				}

				return receivedSTUNMessage;
			}
			catch
			{
				return null;
			}

		}

		/// <summary>
		/// Compares byte by byte, and both arrays must be non-null.
		/// </summary>
		private static bool ArraysAreEqual(byte[] array1, byte[] array2)
		{
			if (array1.Length != array2.Length)
				return false;

			for (int i=0; i<array1.Length; i++)
			{
				if (array1[i] != array2[i])
					return false;
			}

			return true;
		}
		
		/// <summary>
		/// The first two bytes are skipped. For example, port bytes 0x0D 0x96 are reversed for a
		/// little-endian BitConverter and give 0x0D96 = 3478.
		/// </summary>
		private static IPEndPoint GetIPEPFromMappedAddressBytes(byte[] mappedAddressBytes)
		{
			//Port will be the 2-3 bytes in reverse order (Big-Endian)
			byte[] portBytes = new byte[2];
			Array.Copy(mappedAddressBytes, 2, portBytes, 0, 2);
			Array.Reverse(portBytes);
			ushort port = BitConverter.ToUInt16(portBytes,0);

			//Address will be the last 4 bytes
			byte[] ipAddressBytes = new byte[4];
			Array.Copy(mappedAddressBytes, 4, ipAddressBytes, 0, 4);
			// IPAddress(long) expects the first octet in the low byte, which ToUInt32 yields on
			// little-endian hosts, so bytes C0 A8 01 02 become 192.168.1.2.
			IPAddress mappedIP= new IPAddress((long)BitConverter.ToUInt32(ipAddressBytes,0));
			
			//creates the IPEndPoint and returns it
			return new IPEndPoint(mappedIP, port);
		}

		/// <summary>
		/// Only the last of the four bytes is used: 4 asks for a changed IP and 2 for a changed
		/// port, so both together give 6.
		/// </summary>
		private byte[] CreateChangeRequestAttributeValue (bool changeIP, bool changePort)
		{
			byte[] value = new byte[4];
			if (changeIP)
			{
				//change the 30th bit of the changeRequest attribute
				value[3] = (byte)( value[3] | 4);
			}
			if (changePort)
			{
				//change the 31st bit of the changeRequest attribute
				value[3] = (byte)( value[3] | 2);
			}
			return value;
		}

		/// <summary>
		/// Values are written to the wire as 16-bit big-endian codes.
		/// </summary>
		enum STUNAttributeType
		{
			MappedAddress 	 	= 0x0001,
			ResponseAddress   	= 0x0002,
			ChangeRequest       = 0x0003,
			SourceAddress       = 0x0004,
			ChangedAddress      = 0x0005, 	
			Username            = 0x0006,
			Password            = 0x0007,
			MessageIntegrity    = 0x0008,
			ErrorCode           = 0x0009,
			UnknownAttributes   = 0x000A,
			ReflectedFrom       = 0x000B,
		}

		enum STUNMessageType
		{
			BindingRequest = 0x0001,    
			BindingResponse = 0x0101,
			BindingErrorResponse = 0x0111,
			SharedSecretRequest = 0x0002,
			SharedSecretResponse = 0x0102,
			SharedSecretErrorResponse = 0x0112,
		}
		/// <summary>
		/// Wire layout: a 20-byte header of type (2 bytes), attribute-only length (2 bytes) and
		/// transaction ID (16 bytes), followed by the attributes.
		/// </summary>
		private class STUNMessage
		{
			public STUNMessageType MessageType; 
			public byte[] TransactionID;
			/// <summary>
			/// Kept in insertion order, and GetAttribute returns the first attribute of a type, or
			/// null when none exists.
			/// </summary>
			ArrayList attributes = new ArrayList();
			
			public STUNMessage()
			{
				TransactionID = new byte[16];
			}
			
			public void AddAttribute(STUNMessageAttribute attribute)
			{
				attributes.Add(attribute);
			}
			
			public void AddAttribute(STUNAttributeType attrType, byte[] attrValue)
			{
				attributes.Add(new STUNMessageAttribute(attrType, attrValue));
			}
			
			public STUNMessageAttribute GetAttribute(STUNAttributeType attrType)
			{
				for (int i=0; i<attributes.Count; i++)
				{
					if (((STUNMessageAttribute)attributes[i]).AttributeType == attrType)
					{
						return (STUNMessageAttribute)attributes[i];
					}
				}
				return null;
			}
			
			public void ClearAttributes()
			{
				attributes.Clear();
			}
			
			public void DeSerialize(byte[] messageBytes)
			{
				// Reads a header laid out as in Serialize. A length that runs past the buffer
				// makes the attribute parse throw, and SendAndReceive catches that.
				MessageType = (STUNMessageType) IPAddress.NetworkToHostOrder(BitConverter.ToInt16(messageBytes, 0));
				short messageLength = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(messageBytes, 2));
				Array.Copy (messageBytes, 4, TransactionID, 0, 16);
				// Cleared because SendAndReceive reuses one message object across retries.
				ClearAttributes();
				int currentIndex = 20;
				while (currentIndex < messageLength + 20)
				{
					STUNMessageAttribute attr = new STUNMessageAttribute();
					currentIndex += attr.DeSerialize (messageBytes, currentIndex);
					attributes.Add (attr);
				}
			}
			
			public byte[] Serialize()
			{
				byte[] byteArrayMessage;
				short messageLength = 0;
				//calculate the total length of all attributes
				int i;
				for (i = 0; i < attributes.Count ; i++)
				{
					// Each attribute adds its 4-byte header plus its value, so a single
					// ChangeRequest gives length 8 and a 28-byte message.
					messageLength += (short) (4 + ((STUNMessageAttribute)(attributes[i])).AttributeValue.Length);
				}
				byteArrayMessage = new byte[20 + messageLength];
				
				Array.Copy( BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)MessageType)), 0, byteArrayMessage, 0, 2);
				Array.Copy( BitConverter.GetBytes(IPAddress.HostToNetworkOrder(messageLength)), 0, byteArrayMessage, 2, 2);
				Array.Copy( TransactionID, 0, byteArrayMessage, 4, 16);
				
				int currentMessageIndex = 20;
				
				for (int z = 0; z < attributes.Count ; z++)
				{
					byte[] attributeBytes = (((STUNMessageAttribute) (attributes[z])).Serialize());
					Array.Copy(attributeBytes, 0, byteArrayMessage, currentMessageIndex, attributeBytes.Length);
					currentMessageIndex += attributeBytes.Length;
				}
				return byteArrayMessage;			
			}
		}
		
		/// <summary>
		/// Matches InternalGetNATMapping so that GetNATMapping can BeginInvoke it.
		/// </summary>
		private delegate void GetNATMappingHandler(int localPort, string STUNServer, object cookie);
		
		/// <summary>
		/// Type-length-value unit: a 2-byte type and a 2-byte value length, both big-endian, then
		/// the value.
		/// </summary>
		private class STUNMessageAttribute
		{
			public STUNAttributeType AttributeType;
			public byte[] AttributeValue;
			
			public STUNMessageAttribute()
			{
			}
			
			public STUNMessageAttribute(STUNAttributeType attrType, byte[] attrValue)
			{
				AttributeType = attrType; 
				AttributeValue = attrValue;
			}
			
			public byte[] Serialize()
			{
				byte[] byteArray = new byte[AttributeValue.Length + 4];
				Array.Copy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)AttributeType)),0, byteArray,0,2);
				Array.Copy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)AttributeValue.Length)),0, byteArray, 2, 2);

				Array.Copy(AttributeValue, 0, byteArray, 4, AttributeValue.Length);
				
				return byteArray;
			}
			
			/// <summary>
			/// Returns the bytes consumed, which is 4 plus the length. An 8-byte mapped address
			/// gives 12, so the next attribute starts 12 bytes on.
			/// </summary>
			public int DeSerialize(byte[] messageArray, int byteOffset)
			{
				AttributeType = (STUNAttributeType) IPAddress.NetworkToHostOrder(BitConverter.ToInt16 (messageArray, byteOffset));
				short attrLength = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(messageArray, byteOffset + 2));
				AttributeValue = new byte [attrLength];
				Array.Copy( messageArray, byteOffset + 4, AttributeValue, 0, attrLength);
				return attrLength + 4;	
			}
		}	
	}
}
