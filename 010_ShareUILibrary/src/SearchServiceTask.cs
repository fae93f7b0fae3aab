using System;
using System.Collections.Generic;
using valderen.Dravonix.Task;

namespace ShareUILibrary.Task
{
    /// <summary>
    /// Looks for servers in the subnet. ServiceUris is empty when none answered.
    /// </summary>
    public class SearchServiceTask : ConnectTask
    {
        public SearchServiceTask()
        {
            Name = "SearchServiceTask";
        }

        public List<Uri> ServiceUris { get; set; }

        protected override void Run()
        {
            ServiceUris = OClient.Instance.SearchServiceUri();
        }
    }
}
