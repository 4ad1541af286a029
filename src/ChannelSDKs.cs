/// <summary>
/// The channel components of Jalsavia and YiJie: only ChannelSDK's own members are called on them.
/// </summary>
public class JalsaviaSDK : ChannelSDK
{
}

public class YiJiSDKManger : ChannelSDK
{
}
