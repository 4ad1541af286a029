using System;
using System.Net;
using System.Net.Sockets;

/// <summary>
/// 网络地址：host names to addresses, and whether the device's address changed between connects.
/// </summary>
public static class NetManager
{
    private static string strLastIP = string.Empty;

    /// <summary>
    /// The first IPv4 address of the host in strUrl (a bare host name or an address with a
    /// scheme), or "error" when it cannot be resolved.
    /// </summary>
    public static string ParseUrlToIp(string strUrl)
    {
        string strHost = strUrl;
        Uri uri;
        if (strUrl.Contains("://") && Uri.TryCreate(strUrl, UriKind.Absolute, out uri))
        {
            strHost = uri.Host;
        }
        try
        {
            IPAddress[] list = Dns.GetHostAddresses(strHost);
            foreach (IPAddress ip in list)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ip.ToString();
                }
            }
            return list.Length > 0 ? list[0].ToString() : "error";
        }
        catch (Exception e)
        {
            Util.Log("Parse url " + strUrl + " fail, " + e.Message, true);
            return "error";
        }
    }

    /// <summary>
    /// Compares the device's address with the one seen at the last call and keeps the new one:
    /// false when it changed, so the connection must be made again.
    /// </summary>
    public static bool CompareIP()
    {
        string strCur = LocalIP();
        bool bSame = strLastIP == string.Empty || strLastIP == strCur;
        strLastIP = strCur;
        return bSame;
    }

    private static string LocalIP()
    {
        try
        {
            foreach (IPAddress ip in Dns.GetHostAddresses(Dns.GetHostName()))
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(ip))
                {
                    return ip.ToString();
                }
            }
        }
        catch (Exception e)
        {
            Util.Log("Local ip fail, " + e.Message, true);
        }
        return IPAddress.Loopback.ToString();
    }
}
