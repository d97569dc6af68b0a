/*
 * Declares identifying a user by access token and tracking named events with metadata.
 */
using System.Collections.Generic;

public interface IUserpilotAPI
{
    void Identify(string accessToken);
    void Track(string accessToken, string eventName, Dictionary<string, object> metadata);
}
