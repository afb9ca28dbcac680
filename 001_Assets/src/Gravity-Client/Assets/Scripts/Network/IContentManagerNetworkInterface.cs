using System.Collections;
using System.Collections.Generic;

public interface IContentManagerNetworkInterface
{
    /// <summary> Fills response with the latest content, or with errorCode/errormessage on failure. </summary>
    IEnumerator getLatestContent(IDictionary<string, object> args, IDictionary<string, object> response);
}
