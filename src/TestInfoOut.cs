using System;

public static class TestInfoOut
{
    public static void SetOutInfo(string str, bool bValue)
    {
        throw new NotImplementedException();
    }
}
