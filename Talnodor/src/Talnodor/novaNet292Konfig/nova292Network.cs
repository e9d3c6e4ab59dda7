/*
 * Checks whether IPAdress is assigned to any local network interface, looking at each interface's
 * unicast addresses and then its multicast addresses. The search stops once a match is found.
 * iFindPos counts the non-matching unicast addresses passed over before that point, across all the
 * interfaces searched.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;

namespace Talnodor.novaNet292Konfig
{
	class nova292Network
	{
		public IPAddress IPAdress = IPAddress.Any;
		private NetworkInterface[] networkInterfaces;
		private NetworkInterface currentInterface;

		/// <summary>
		/// iFindPos is only increased, never reset, so the caller must initialise it.
		/// </summary>
		public bool IfExistIP(ref int iFindPos)
		{
			networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

			int count = 0;
			bool bIPFind = false;
			foreach (NetworkInterface ni in networkInterfaces)
			{
				// FindIPadress reads currentInterface, so this field has to be set before each
				// call.
				currentInterface = networkInterfaces[count];
				if (!bIPFind)
				{
					bIPFind = FindIPadress(ref iFindPos);
				}
				count++;
			}
			return bIPFind;
		}

		private bool FindIPadress(ref int iFindPos)
		{
			bool bFind = false;
			IPInterfaceProperties properties = currentInterface.GetIPProperties();
			UnicastIPAddressInformationCollection coll = properties.UnicastAddresses;
			foreach (UnicastIPAddressInformation adr in coll)
			{
				if (IPAdress.Equals(adr.Address))
				{
					bFind = true;
					return bFind;
				}
				// For example, a match at the third unicast address of the first interface adds 2.
				iFindPos = iFindPos + 1;
			}

			MulticastIPAddressInformationCollection listM = properties.MulticastAddresses;
			foreach (MulticastIPAddressInformation adr in listM)
			{
				if (IPAdress.Equals(adr.Address))
				{
					bFind = true;
					return bFind;
				}
			}
			return bFind;
		}
	}
}
