/*
 * Adds the File feature to the Prism host. When the module loader calls Initialize, it resolves
 * the region manager and the view model from the Unity container and places a new MainView in the
 * region named WorkspaceRegion.
 */
using Microsoft.Practices.Composite.Modularity;
using Unity;
using Win7UI.Infrastructure;
using Microsoft.Practices.Composite.Regions;

namespace Prism.Modules.File
{
    [Module(ModuleName = "File")]
    public class FileModule : IModule
    {
        private readonly IUnityContainer m_Container;
        private readonly string m_WorkspaceBName = "File";

        public FileModule(IUnityContainer container)
        {
            m_Container = container;
        }
        ~FileModule()
        {
        }
        #region IModule Members
        public void Initialize()
        {
            Logging.Info("Initialize FileModule");
            IRegionManager rgManager = m_Container.Resolve<IRegionManager>();
            MainViewModel vm = m_Container.Resolve<MainViewModel>();
            // The view is registered under the name held in m_WorkspaceBName.
            rgManager.Regions["WorkspaceRegion"].Add(new MainView(vm), m_WorkspaceBName);
            Logging.Info("FileModule initialized.");
        }
        #endregion
    }
}
