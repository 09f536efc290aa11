/*
 * Finds the IPv4 address of an active wireless or wired interface and puts its prefix, up to and
 * including the last dot, into the client IP input field, then focuses that field. TrimIP sets a
 * flag so that LateUpdate moves the field's text end once, after the focusing calls have run.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.UI;

public class IPDiscovery : MonoBehaviour
{
    enum AddressFam
    {
        IPv4,
        IPv6
    }

    bool trimIsDone = false;

    /// <summary>
    /// Scans every interface and address in order, and each match overwrites output, so the last
    /// matching address found wins. An empty string is returned when nothing matches.
    /// </summary>
    static string GetIP(AddressFam addfam)
    {
        //Return null if ADDRESSFAM is Ipv6 but Os does not support it
        if (addfam == AddressFam.IPv6 && !Socket.OSSupportsIPv6)
        {
            return null;
        }

        string output = "";
        foreach (NetworkInterface item in NetworkInterface.GetAllNetworkInterfaces())
        {
            if (item.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || item.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
            {
                if (item.OperationalStatus == OperationalStatus.Up)
                {
                    foreach (UnicastIPAddressInformation ip in item.GetIPProperties().UnicastAddresses)
                    {
                        //IPv4
                        if (addfam == AddressFam.IPv4)
                        {
                            if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                output = ip.Address.ToString();
                            }
                        }
                        else if (addfam == AddressFam.IPv6)
                        {
                            //IPv6
                            if (ip.Address.AddressFamily == AddressFamily.InterNetworkV6)
                            {
                                output = ip.Address.ToString();
                            }
                        }
                    }
                }
            }

        }
        return output;
    }

    public void TrimIP(){
        string _address = GetIP(AddressFam.IPv4);
        int lastIndexOfDot = _address.LastIndexOf(".");
        UIManager.instance.client_ip_text.text = _address.Remove(lastIndexOfDot+1);
        UIManager.instance.client_ip_text.Select();
        UIManager.instance.client_ip_text.ActivateInputField();
        // The caret move is put off until LateUpdate of this or a later frame, after Select and
        // ActivateInputField have been called.
        trimIsDone = true;
    }
    void LateUpdate(){
        if (trimIsDone)
        {
            UIManager.instance.client_ip_text.MoveTextEnd(true);
            // Clearing the flag makes each TrimIP call move the text end only once.
            trimIsDone = false;
        }
    }
}
