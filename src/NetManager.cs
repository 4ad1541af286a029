using System;

public static class NetManager
{
    public static string ParseUrlToIp(string strUrl)
    {
        throw new NotImplementedException();
    }

    public static bool CompareIP()
    {
        throw new NotImplementedException();
    }
}
