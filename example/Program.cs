using System;

namespace UpdateManager
{
    // Stands for the COM host: there is no COM here, so it creates the class directly.
    class Program
    {
        static void Main(string[] args)
        {
            _UpdateManager updateManager = new UpdateManager();
            string version = args[2];

            Console.WriteLine("CheckKey: " + updateManager.CheckKey(args[0]));
            int result = updateManager.CheckUpdate(args[1], ref version);
            Console.WriteLine("CheckUpdate: " + result + " " + version);
        }
    }
}
