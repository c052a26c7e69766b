// Stand-in for the Ajax cloud REST service: starts AjaxCloudServer as a program.
// Arguments: [port, default 5080] [state file, default ajax-cloud-state.json in the temp folder;
// a missing file starts as a copy of sample-state.json].
using System;
using System.IO;
using System.Threading;

namespace AjaxCloud
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            var stateFile = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "ajax-cloud-state.json");
            using (var server = new AjaxCloudServer(port, stateFile).Start())
            {
                Console.WriteLine("Ajax cloud stand-in on " + server.BaseUrl + " with state " + Path.GetFullPath(stateFile));
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
