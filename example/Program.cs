using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using CommApiInterop;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Regions;
using Prism.Modules.File;
using Unity;
using Win7UI.Infrastructure;

namespace Example
{
    /// <summary>
    /// Does the shell's part: Example.exe ADDRESS UUID16... (the address as 00:11:22:33:44:55, the
    /// device's service UUIDs in hex) loads the File module and shows its view in a window.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Application app = new Application();

            IUnityContainer container = new UnityContainer();
            container.RegisterInstance<IEventAggregator>(new EventAggregator());
            IRegionManager regionManager = new RegionManager();
            regionManager.Regions.Add(new Region { Name = "WorkspaceRegion" });
            container.RegisterInstance(regionManager);

            CommApi.BD_ADDR address = new CommApi.BD_ADDR();
            address.addr = args[0].Split(':').Select(b => byte.Parse(b, NumberStyles.HexNumber)).ToArray();
            ApplicationInfo.Instance.Address = address;
            ApplicationInfo.Instance.Services = args.Skip(1).Select(u => int.Parse(u, NumberStyles.HexNumber)).ToArray();

            container.Resolve<FileModule>().Initialize();

            Window window = new Window();
            window.Title = "File";
            window.SizeToContent = SizeToContent.WidthAndHeight;
            window.Content = regionManager.Regions["WorkspaceRegion"].GetView("File");
            app.Run(window);
        }
    }
}
