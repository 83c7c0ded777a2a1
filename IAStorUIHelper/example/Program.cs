using System;
using IAStorUIHelper;

namespace IAStorUIHelperExample
{
    /// <summary>
    /// The library's example: loads the model from the snapshot file that the registry value
    /// UseXMLFile names (README) and prints what the console would show of it.
    /// </summary>
    static class Program
    {
        [STAThread]
        static int Main()
        {
            if (!UIHelper.Init())
            {
                return 1;
            }

            UIHelper helper = UIHelper.TheHelper;
            Console.WriteLine("Arrays: {0}", helper.Arrays.Count);
            Console.WriteLine("Available disks: {0}", helper.AvailableDisks.Count);
            Console.WriteLine("Optical devices: {0}", helper.AtapiDevices.Count);
            Console.WriteLine("Unused ports: {0}", helper.UnusedPorts.Count);
            Console.WriteLine("Cache tables: {0}", helper.Nvcs.Count);
            Console.WriteLine("Can create a volume: {0}", helper.CanCreateVolume);
            if (helper.Nvcs.Count > 0)
            {
                Console.WriteLine("Cache: {0}", helper.Nvcs[0].NvcacheStatusDisplay);
            }

            return 0;
        }
    }
}
