// Stand-in for the link server's plug-in contract: the server is not available here.
using System;
using System.Collections.Generic;

namespace ZenraTec
{
    public interface ILinkData
    {
        // Called by the server with each parsed message and its data folder
        void ProcessData(Dictionary<String, dynamic> data, String rootDataFolder);
    }
}
