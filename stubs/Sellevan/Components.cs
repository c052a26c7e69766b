// Stand-in for the maker's component libraries (BaseComponent, SELLEVAN.ProductsComponent,
// Sellevan.Core.IO, Sellevan.Core.Utils, Sellevan.FileSystem): the web components that the driver
// lists and installs. Their download server can't be had here, so nothing is downloaded: the
// version checker and the loaders log what they found and leave the web folders as they are.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Sellevan.Core.IO;
using Sellevan.Core.Utils;
using Sellevan.Cws.Interfaces;
using Sellevan.FileSystem.Abstractions;
using Sellevan.FileSystem.Crestron.Core;
using Sellevan.LicencingServer.Client;
using Sellevan.Logging.Abstractions;

namespace Sellevan.Core.Utils
{
    public interface IHttpClient
    {
    }

    public class SellevanHttpClient : IHttpClient
    {
    }
}

namespace Sellevan.FileSystem.Abstractions
{
    public interface IAsyncFileSystem
    {
    }
}

namespace Sellevan.FileSystem.Crestron.Core
{
    public class LocalFileSystemFactory
    {
        public IAsyncFileSystem CreateAsyncFileSystem()
        {
            return new LocalAsyncFileSystem();
        }

        private class LocalAsyncFileSystem : IAsyncFileSystem
        {
        }
    }
}

namespace Sellevan.Core.IO
{
    public interface IResourceLoader
    {
    }

    public class ManifestResourceLoader : IResourceLoader
    {
        public ManifestResourceLoader(Assembly assembly)
        {
        }
    }

    public interface ICompressedFileExtractor
    {
    }

    public class ZipFileReader
    {
    }

    public class ZipCompressedFileExtractor : ICompressedFileExtractor
    {
        public ZipCompressedFileExtractor(ZipFileReader reader, IAsyncFileSystem fileSystem, ILog log)
        {
        }
    }
}

namespace BaseComponent
{
    public interface IComponentClient
    {
    }

    public class ComponentClient : IComponentClient
    {
        public ComponentClient(IHttpClient httpClient, string componentsUrl, ICompressedFileExtractor extractor, ILog log)
        {
        }
    }

    public static class ComponentVersionChecker
    {
        /// <summary>
        /// Logs whether the component is installed in the output folder; nothing is downloaded or
        /// unpacked.
        /// </summary>
        public static Task CheckAndUpdateVersionAsync(string resourceVersionPath, string outputPath, string assetsRootPath,
            string componentId, IResourceLoader resourceLoader, IComponentClient componentClient, IAsyncFileSystem fileSystem,
            ICompressedFileExtractor extractor, ILog log)
        {
            log.Event(LogEventLevel.Notice, "Component {ComponentId}: installed in {OutputPath}: {Installed}; component server not available, nothing downloaded",
                componentId, outputPath, File.Exists(Path.Combine(outputPath, "index.html")));
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// A component that answers web API calls under BasePath, "componentId/instanceId/".
    /// </summary>
    public abstract class SellevanApiComponent
    {
        protected readonly string BasePath;

        protected SellevanApiComponent(string instanceId, string componentId, ICwsController cwsController)
        {
            BasePath = componentId + "/" + instanceId + "/";
        }
    }
}

namespace SELLEVAN.ProductsComponent
{
    /// <summary>
    /// A web component the product offers, as listed on the product page.
    /// </summary>
    public class Component
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string InstanceId { get; set; }
        public string ButtonName { get; set; }
        public string SummaryInfo { get; set; }
        public string Url { get; set; }
    }

    public class ProductWebComponents
    {
        public bool DisplayLicence { get; set; }
        public List<Component> ComponentList { get; } = new List<Component>();
    }

    /// <summary>
    /// The product's main web app: logs the components it lists; nothing is downloaded.
    /// </summary>
    public class ProductWrapperComponent
    {
        public ProductWrapperComponent(string instanceId, string componentInstanceId, LicencingServerClient licencingServerClient,
            ICwsController cwsController, IHttpClient httpClient, ILog log, ProductWebComponents productWebComponents,
            string componentsPath, string assetsPath, string version, bool runoffCrestron)
        {
            log.Event(LogEventLevel.Notice, "Product wrapper {Version} for {InstanceId} lists {Components}; component server not available, nothing downloaded",
                version, instanceId, string.Join(", ", productWebComponents.ComponentList.Select(c => c.Id)));
        }
    }

    /// <summary>
    /// Makes the products component's folder under the web root, where each product writes its
    /// numbered component file; nothing is downloaded.
    /// </summary>
    public class ProductsComponentLoader
    {
        public ProductsComponentLoader(ILog log, string componentsPath, string webPath, LocalFileSystemFactory fileSystem,
            IHttpClient httpClient, string assetsPath, string componentsFolder)
        {
            string productsPath = Path.Combine(webPath, componentsFolder, "SELLEVAN.ProductsComponent");
            Directory.CreateDirectory(productsPath);
            log.Event(LogEventLevel.Notice, "Products component folder {Path}; component server not available, nothing downloaded", productsPath);
        }
    }
}
