/*
 * Data shapes for a bind-info reply: a state code, a message, and a list of user bindings, one per
 * channel.
 */
using System.Collections.Generic;

public class BindInfo
{
    
    public BindInfoData data;
    
    public int state;
    
    public string message;
}


public class BindInfoData
{
    public List<UserBindInfo> userBindInfo;
}
 
public class UserBindInfo
{
    public int channelID;
    public string channelName;
    public string userID;
}
