/*
 * Serves the config directory over three web routes: a JSON listing of every .json file, a single
 * file fetched by an id built from its relative path, and a whole-directory zip that can be
 * downloaded or replaced by upload. The constructor registers those routes and unpacks the browser
 * UI component once per process, guarded by static flags that all instances share. An upload goes
 * through GetBoundary and SaveFile into a temporary zip, then a trial extraction, then a wipe and
 * a real extraction into the config directory, after which ConfigZipUploaded is raised. The
 * listing and the single-file route share the id scheme of GenerateUniqueId and
 * GetFilePathFromUniqueId.
 */
using Sellevan.Cws;
using Sellevan.Cws.Interfaces;
using BaseComponent;
using Sellevan.ConfigManager.Component.Models;
using Sellevan.Core.IO;
using Sellevan.Core.Utils;
using Sellevan.FileSystem.Abstractions;
using Sellevan.FileSystem.Crestron.Core;
using Sellevan.Logging.Abstractions;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;
using System.IO.Compression;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;

namespace Sellevan.ConfigManager.Component
{
    /// <summary>
    /// Each instance serves its own config path and room id, but route registration and component
    /// install happen once per process. When the static flag is already set, a later instance's
    /// handlers are not registered, and the routes keep calling the first instance's handlers.
    /// </summary>
    public class ConfigReaderComponent : SellevanApiComponent
    {
        private LocalFileSystemFactory _fs;
        private readonly string _sellevanConfigDirectoryPath;

        /// <summary>
        /// Set once any instance finishes the component install attempt, successful or not, so
        /// later constructors skip it.
        /// </summary>
        private static bool _configUploaderInstalled = false;
        /// <summary>
        /// Set only after all three routes register without an exception; a failed registration
        /// leaves it false.
        /// </summary>
        private static bool _cwsUploaderInstalled = false;
        /// <summary>
        /// Serialises route registration across instances; the flag itself is read before the lock
        /// is taken.
        /// </summary>
        private static object _lock = new object();

        private readonly ILog _log;
        private string _sellevanWebDirectoryPath;
        private string _sellevanSharedWebDirectoryPath;
        private string _roomId;
        /// <summary>
        /// Raised with EventArgs.Empty only after an uploaded zip has been fully extracted into the
        /// config directory.
        /// </summary>
        public EventHandler ConfigZipUploaded;

        public ConfigReaderComponent(
           ILog log,
           ICwsController cwsController,
           string instanceId,
           string sellevanWebHtmlDirectory,
           string sellevanSharedWebDirectoryPath,
           string sellevanConfigDirectoryPath,
           string roomId,
           IHttpClient httpClient,
                bool runoffCrestron = false) : base(instanceId, "SELLEVAN.ConfigUploader", cwsController)
        {
            _roomId = roomId;
            _sellevanWebDirectoryPath = sellevanWebHtmlDirectory;
            _sellevanSharedWebDirectoryPath = sellevanSharedWebDirectoryPath;
            _sellevanConfigDirectoryPath = sellevanConfigDirectoryPath;
            _log = log;
            _log.Event(LogEventLevel.Debug, "Config Path " + sellevanConfigDirectoryPath);

            if (!_cwsUploaderInstalled)
            {
                    lock (_lock)
                    {
                        log.Event(LogEventLevel.Notice, @"Installing CWS uploader Route for this Slot");

                        try
                        {
                            // The handlers are instance methods, so these routes use this
                            // instance's config path, room id and log.
                            cwsController.RegisterHandler($"{BasePath}allfiles", allFiles);
                            // {FILEID} becomes a named match group that individualFile reads
                            // through request.match.Groups.
                            cwsController.RegisterHandler($"{BasePath}files/" + "{FILEID}", individualFile);
                            cwsController.RegisterHandler($"{BasePath}files", files);
                        _cwsUploaderInstalled = true;

                    }
                    catch (Exception e)
                        {
                            // A duplicate-key failure is treated as already installed and only
                            // logged; the flag stays false either way.
                            if (e.Message.Contains("An item with the same key has already been added."))
                            {
                                _log.Event(LogEventLevel.Notice, "Cws for this Slot already Added");
                            }
                            else
                            {
                                _log.Event(LogEventLevel.Error, "Error Adding CWS " + e.Message);
                            }

                        }
                    }
            }
            else
            {
                _log.Event(LogEventLevel.Notice, "Cws Uploader already Registered for this Slot");
            }

            if (!_configUploaderInstalled)
            {
                    try
                    {
                        _log.Event(LogEventLevel.Notice, "Installing uploader Component ");
                        string resourceVersionPath = @"Sellevan.ConfigManager.Component.WebComponent";
                        string outputPath = System.IO.Path.Combine(_sellevanWebDirectoryPath, "Components", "SELLEVAN.ConfigUploader");
                        string assetsRootPath = System.IO.Path.Combine(_sellevanSharedWebDirectoryPath, "assets", "SELLEVAN.ConfigUploader");

                        // Both target directories must exist before the version check writes into
                        // them; CreateDirectory does nothing when they already exist.
                        Directory.CreateDirectory(outputPath);
                        Directory.CreateDirectory(assetsRootPath);

                        Assembly thisAssembly = Assembly.GetExecutingAssembly();
                        _fs = new LocalFileSystemFactory();
                        IAsyncFileSystem fs = _fs.CreateAsyncFileSystem();
                        IResourceLoader resourceLoader = new ManifestResourceLoader(thisAssembly);
                        ICompressedFileExtractor extractor = new ZipCompressedFileExtractor(new ZipFileReader(), fs, _log);
                        IComponentClient componentClient =
                            new ComponentClient(httpClient, "https://components.example/web-components/", extractor, _log);
                        // The unpacked component lands under outputPath and assetsRootPath; an
                        // exception raised by this call is logged at Notice level by the catch
                        // below.
                        ComponentVersionChecker.CheckAndUpdateVersionAsync(resourceVersionPath, outputPath, assetsRootPath, "SELLEVAN.ConfigUploader",
                            resourceLoader, componentClient, fs, extractor, _log);
                    }
                    catch (Exception ex)
                    {
                        _log.Event(LogEventLevel.Notice, "Error Unpacking Component " + ex.Message);

                    }
                    // Set outside the try, so a failed install is not retried by later instances.
                    _configUploaderInstalled = true;
            }
            else
            {
                _log.Event(LogEventLevel.Notice, "Uploader Component already Registered for this Slot");
            }
        }

    /// <summary>
    /// The archive must be disposed before ToArray, because disposing writes the zip's central
    /// directory; leaveOpen true keeps memoryStream readable after that. Entry names are relative
    /// to directoryPath.
    /// </summary>
    public byte[] ZipDirectoryToByteArray(string directoryPath)
    {
        using (var memoryStream = new MemoryStream())
        {
            using (var archive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
            {
                CompressDirectory(archive, directoryPath, "");
            }
            return memoryStream.ToArray();
        }
    }

    /// <summary>
    /// Recursively adds every file under sourceDirectory, with entryPrefix prepended to its name.
    /// Only files create entries, so empty directories are absent from the zip. The two counts
    /// cover this level only (direct files and direct subdirectories) and are logged once per
    /// directory, after its subtree is done.
    /// </summary>
    private void CompressDirectory(ZipArchive zipArchive, string sourceDirectory, string entryPrefix)
    {
        int fileCount = 0;
        int directoryCount = 0;

        // Add files in the current directory
        string[] files = Directory.GetFiles(sourceDirectory);
        fileCount = files.Length;
            foreach (string file in files)
        {
            // At the root the prefix is empty, so a file 'a.json' becomes entry 'a.json'.
            string entryName = Path.Combine(entryPrefix, Path.GetFileName(file));
            using (Stream entryStream = zipArchive.CreateEntry(entryName).Open())
            using (FileStream fileStream = File.OpenRead(file))
            {
                fileStream.CopyTo(entryStream);
            }
        }

        // Add subdirectories (recursively)
        string[] subdirectories = Directory.GetDirectories(sourceDirectory);
        directoryCount = subdirectories.Length;

        foreach (string subdirectory in subdirectories)
        {
            // The trailing '/' keeps entry names '/'-separated: Combine("rooms/", "lobby/") gives
            // 'rooms/lobby/', and a file there becomes 'rooms/lobby/a.json', because Combine adds
            // no separator after one already present.
            string subdirectoryEntryPrefix = Path.Combine(entryPrefix, Path.GetFileName(subdirectory) + "/");
            CompressDirectory(zipArchive, subdirectory, subdirectoryEntryPrefix);
        }

        // Log the number of files and directories added to the ZIP
        _log.Event(LogEventLevel.Debug, "Number of files added to the ZIP: " + fileCount.ToString());
        _log.Event(LogEventLevel.Debug, "Number of directories added to the ZIP: " + directoryCount.ToString());
    }
    /// <summary>
    /// GET-only listing of every .json file under the config root, at any depth; other file types
    /// are ignored. A missing directory still gets a 200 reply with an empty ConfigInfo whose
    /// counts are zero.
    /// </summary>
    private void files(IHttpCwsRequest request, IHttpCwsResponse response)
    {
        ConfigInfo configInfo = new ConfigInfo();

        if (request.HttpMethod == "GET")
        { 
        if (Directory.Exists(_sellevanConfigDirectoryPath))
        {
                DirectoryInfo directoryInfo = new DirectoryInfo(_sellevanConfigDirectoryPath);

                // Get all files in the current directory and its subdirectories
                FileInfo[] allFiles = directoryInfo.GetFiles("*.json", SearchOption.AllDirectories);


                foreach (FileInfo file in allFiles)
                {

                    // Calculate the relative path from the root directory
                    string relativePath = file.FullName.Substring(directoryInfo.FullName.Length);
                    // Substring leaves a leading separator: root '/cfg' and file
                    // '/cfg/rooms/a.json' give '/rooms/a.json'. Trimming and replacing separators
                    // make this 'rooms/a.json' on any platform.
                    relativePath = relativePath.TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                    relativePath = relativePath.Replace(Path.DirectorySeparatorChar, '/');

                    // For the example above this gives 'rooms_a.json'; GetFilePathFromUniqueId
                    // maps it back.
                    string uniqueId = GenerateUniqueId(file.Name, relativePath);

                    // Reads every listed file in full, so one listing costs a pass over all the
                    // json content. The hash is 32 lowercase hex characters.
                    string fileHash = CalculateFileHash(file.FullName);
                    JsonFileInfo fileInfo = new JsonFileInfo
                    {
                        FileName = file.Name,
                        FileSizeBytes = file.Length,
                        LastUpdated = file.LastWriteTime,
                        FolderName = file.Directory.Name, // Name of the containing folder
                        FullPathFromRoot = relativePath, // Path relative to the config root
                        UniqueId = uniqueId,
                        FileHash = fileHash
                    };

                    configInfo.JsonFilesInfo.Add(fileInfo);
                }
                configInfo.NumberOfFiles = configInfo.JsonFilesInfo.Count;
                // DefaultIfEmpty makes Max return DateTime.MinValue instead of throwing when the
                // directory exists but holds no json files.
                configInfo.LatestUpdate = configInfo.JsonFilesInfo.Select(f => f.LastUpdated).DefaultIfEmpty().Max();
                configInfo.TotalSizeBytes = configInfo.JsonFilesInfo.Sum(f => f.FileSizeBytes);

                response.SetStatusCode(200);
                response.SetContentType("application/json");
                response.SetContent(JsonConvert.SerializeObject(new JsendResponse { Status = ApiStatus.Okay, Data = configInfo }, Formatting.Indented));

            }
            else
            {
                response.SetStatusCode(200);
                response.SetContentType("application/json");
                response.SetContent(JsonConvert.SerializeObject(new JsendResponse { Status = ApiStatus.Okay, Data = configInfo }, Formatting.Indented));

            }
        }
        else
        {
            response.UnsupportedMethodError(request.HttpMethod);
        }
    }
    
    /// <summary>
    /// MD5 of the whole file content. BitConverter formats the bytes as 'AB-CD-…', and the dashes
    /// are then removed and the letters lowercased.
    /// </summary>
    private string CalculateFileHash(string filePath)
    {
        using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hashBytes = md5.ComputeHash(stream);
                return BitConverter.ToString(hashBytes).Replace("-", "").ToLower();
            }
        }
    }


    /// <summary>
    /// Only relativePath shapes the id; fileName is not used. Underscores already in the path stay,
    /// so 'a/b_c.json' and 'a_b/c.json' both give 'a_b_c.json'.
    /// </summary>
    private string GenerateUniqueId(string fileName, string relativePath)
    {
        // Replace '/' with '_' in the relative path
        return relativePath.Replace('/', '_');
    }

    /// <summary>
    /// Maps an id back to a full path. The plain '_' to '/' reversal is used only when no listed
    /// file matches. The scan recomputes each json file's id the same way the listing does and
    /// keeps the last match in enumeration order.
    /// </summary>
    private string GetFilePathFromUniqueId(string uniqueId)
    {
        // Replace '_' with '/' in the unique ID to get the relative path
        string relativePath = uniqueId.Replace('_', '/');

        // Combine the relative path with the root directory path
        string fullPath = Path.Combine(_sellevanConfigDirectoryPath, relativePath);

        // A '_' of a file name reads as '/' above, so a listed file whose id matches wins
        if (Directory.Exists(_sellevanConfigDirectoryPath))
            foreach (string file in Directory.GetFiles(_sellevanConfigDirectoryPath, "*.json", SearchOption.AllDirectories))
                if (GenerateUniqueId(Path.GetFileName(file), Path.GetRelativePath(_sellevanConfigDirectoryPath, file).Replace(Path.DirectorySeparatorChar, '/')) == uniqueId)
                    fullPath = file;

        // Example: id 'rooms_a_b.json' first becomes 'rooms/a/b.json'; if 'rooms/a_b.json' exists,
        // the scan returns that path instead.
        return fullPath;
    }


    private void individualFile(IHttpCwsRequest request, IHttpCwsResponse response)
    {
        string targetFile = Path.GetFullPath(GetFilePathFromUniqueId(request.match.Groups["FILEID"].Value));
        // The resolved path must lie strictly inside the config root. Appending the separator
        // stops '/cfg2/x.json' from passing for root '/cfg', and the id '.._x.json', which
        // resolves to '/x.json', is refused as well.
        if (!targetFile.StartsWith(Path.TrimEndingDirectorySeparator(Path.GetFullPath(_sellevanConfigDirectoryPath)) + Path.DirectorySeparatorChar))
        {
            ErrorResponseConfigFileNotFound(response); return;
        }

        // Existence is checked only when the root exists; with no root, a GET falls through to the
        // 'No Config Directory Found' reply.
        if (Directory.Exists(_sellevanConfigDirectoryPath) && !File.Exists(targetFile))
        {
            ErrorResponseConfigFileNotFound(response); return;
        }

        if (request.HttpMethod == "GET")
        {
            if (Directory.Exists(_sellevanConfigDirectoryPath))
            {

                // The file is parsed into ConfigData and serialised again, so JSON properties that
                // ConfigData lacks are left out of the reply. Unparsable content throws out of the
                // handler.
                ConfigData configData = JsonConvert.DeserializeObject<ConfigData>(File.ReadAllText(targetFile));

                response.SetStatusCode(200);
                response.SetContentType("application/json");
                response.SetContent(JsonConvert.SerializeObject(new JsendResponse { Status = ApiStatus.Okay, Data = configData }, Formatting.Indented));
            }
            else
            {
                response.SetStatusCode(200);
                response.SetContentType("application/json");
                response.SetContent(JsonConvert.SerializeObject(new JsendResponse { Status = ApiStatus.Okay, Data = "No Config Directory Found" }, Formatting.Indented));

            }
        }
        else
        {
            response.UnsupportedMethodError(request.HttpMethod);
        }
    }

    /// <summary>
    /// Not-found is sent as HTTP 200 with an Okay status and a message string in Data, like the
    /// other replies here, so clients must read Data to tell it apart.
    /// </summary>
    private static void ErrorResponseConfigFileNotFound(IHttpCwsResponse response)
    {
        response.SetStatusCode(200);
        response.SetContentType("application/json");
        response.SetContent(JsonConvert.SerializeObject(new JsendResponse { Status = ApiStatus.Okay, Data = "Config File Not Found" }, Formatting.Indented));
    }

    /// <summary>
    /// GET returns the whole config directory as a zip, POST replaces it with an uploaded multipart
    /// zip, and any other method gets UnsupportedMethodError.
    /// </summary>
    private void allFiles(IHttpCwsRequest request, IHttpCwsResponse response)
    {
        // Lets browser scripts read an Authorization header on this route's responses.
        response.AddHeader("Access-Control-Expose-Headers", "Authorization");
        switch (request.HttpMethod)
        {
            case "GET":
                if (Directory.Exists(_sellevanConfigDirectoryPath))
                {
                    try
                    {
                        // The whole archive is built in memory before any byte is written, so an
                        // exception while zipping can still get the JSON error reply below.
                        byte[] zippedConfigData = ZipDirectoryToByteArray(_sellevanConfigDirectoryPath);
                        response.SetContentType("application/octet-stream");
                        _log.Event(LogEventLevel.Debug, "Total size of the ZIP: " + GetFormattedSize(zippedConfigData.Length));
                        // The download name carries the room id; room 'R12' gives
                        // 'R12_config_files.zip'.
                        response.AddHeader("Content-Disposition", "attachment; filename=\"" + _roomId + "_config_files.zip\"");

                        // Stream the zip file to the response stream
                        int chunkSize = 4096;
                        int offset = 0;
                        // Writes at most 4096 bytes per call: a 10000-byte zip goes out as 4096,
                        // 4096 and 1808.
                        while (offset < zippedConfigData.Length)
                        {
                            int remainingBytes = Math.Min(chunkSize, zippedConfigData.Length - offset);
                            response.StreamWrite(zippedConfigData, offset, remainingBytes);
                            offset += remainingBytes;
                        }
                        response.SetStatusCode(200);

                    }
                    catch (Exception ex)
                    {
                        _log.Event(LogEventLevel.Error, "Error Zipping " + ex.Message);
                        _log.Event(LogEventLevel.Error, "Error Zipping " + ex.StackTrace);
                        response.SetStatusCode(200);
                        response.SetContentType("application/json");
                        response.SetContent(JsonConvert.SerializeObject(new JsendResponse { Status = ApiStatus.Error, Data = "Error Zipping Configs " + ex.Message }, Formatting.Indented));
                    }
                }
                else
                {
                    response.SetStatusCode(200);
                    response.SetContentType("application/json");
                    response.SetContent(JsonConvert.SerializeObject(new JsendResponse { Status = ApiStatus.Okay, Data = "No Config Directory Found" }, Formatting.Indented));
                }
                break;
            case "POST":
                _log.Event(LogEventLevel.Notice, "Post Upload");

                _log.Event(LogEventLevel.Notice, "Post Upload " + request.ContentType);


                // Count the existing files and directories that will be replaced
                int numberOfExistingFilesDeleted = 0;
                int numberOfExistingDirectoriesDeleted = 0;
                // Selects which summary message is sent; true if the old tree held any file or
                // subdirectory.
                bool existingConfigFound = false;

                // Counts only. Nothing is removed until the trial extraction below succeeds.
                if (Directory.Exists(_sellevanConfigDirectoryPath))
                {
                    foreach (string filePath in Directory.EnumerateFiles(_sellevanConfigDirectoryPath, "*", SearchOption.AllDirectories))
                    {
                        numberOfExistingFilesDeleted++;
                        existingConfigFound = true;
                    }
                    foreach (string dirPath in Directory.EnumerateDirectories(_sellevanConfigDirectoryPath, "*", SearchOption.AllDirectories))
                    {
                        numberOfExistingDirectoriesDeleted++;
                        existingConfigFound = true;
                    }
                }
                // Construct the file path
                string tempFileName = Guid.NewGuid().ToString() + ".zip";
                // A trial unzip goes here first, so a corrupt upload leaves the current config in place
                string trialDirectoryPath = Path.Combine(Path.GetTempPath(), tempFileName + ".trial");

                try
                {
                    // Throws when the Content-Type lacks a parameter after ';' that contains '=';
                    // the catch below turns that into an error reply.
                    string boundary = GetBoundary(ctype: request.ContentType);
                    // Save the uploaded file
                    if (SaveFile(enc: request.ContentEncoding,
                             boundary: boundary, tempdirectoryPath: Path.GetTempPath(),
                             tempFileName: tempFileName,
                             request: request))
                        _log.Event(LogEventLevel.Notice, "Temp Zip File Created at " + tempFileName);

                    // Extracting into a fresh temp directory proves the whole zip can be read. An
                    // exception here jumps to the catch while the config directory is still
                    // untouched.
                    ZipFile.ExtractToDirectory(Path.Combine(Path.GetTempPath(), tempFileName), trialDirectoryPath);
                    // Empties the target, because ZipFile.ExtractToDirectory throws when a file
                    // already exists. From this step on, the old config is gone.
                    CreateDirectoryOrReplace(_sellevanConfigDirectoryPath);
                    
                    // Unzip the files into _sellevanConfigDirectoryPath
                    ZipFile.ExtractToDirectory(Path.Combine(Path.GetTempPath(), tempFileName), _sellevanConfigDirectoryPath);

                    _log.Event(LogEventLevel.Notice, "Extraction Complete " + tempFileName);
                    // Subscribers run synchronously before the summary reply is built; an
                    // exception from one is caught below and reported as an unzip error.
                    OnConfigZipUploaded();

                }
                catch (Exception es)
                {
                    _log.Event(LogEventLevel.Error, "Error UnZipping " + es.Message);
                    _log.Event(LogEventLevel.Error, "Error UnZipping " + es.StackTrace);
                    // The finally block repeats this delete; both are guarded by File.Exists, so
                    // only one of them acts.
                    if (File.Exists(Path.Combine(Path.GetTempPath(), tempFileName)))
                    {
                        File.Delete(Path.Combine(Path.GetTempPath(), tempFileName));
                    }

                    response.SetStatusCode(200);
                    response.SetContentType("application/json");
                    response.SetContent(JsonConvert.SerializeObject(new JsendResponse { Status = ApiStatus.Error, Data = "Failed!! Error Unzipping " + es.Message }, Formatting.Indented));
                    // The finally block still runs after this return and removes the trial
                    // directory.
                    return;

                }
                finally
                {
                    // Delete the temporary file
                    if (File.Exists(Path.Combine(Path.GetTempPath(), tempFileName)))
                    {
                        File.Delete(Path.Combine(Path.GetTempPath(), tempFileName));
                    }
                    // The trial copy is discarded on success too; only the extraction into the
                    // config directory remains.
                    if (Directory.Exists(trialDirectoryPath))
                        Directory.Delete(trialDirectoryPath, true);

                }

                // Get the total file count and size of the unzipped files
                int fileCount = 0;
                int directoryCount = 0;
                long totalFileSize = 0;

                // Recounted after extraction, so the summary reflects what the zip actually
                // contained.
                foreach (string filePath in Directory.EnumerateFiles(_sellevanConfigDirectoryPath, "*", SearchOption.AllDirectories))
                {
                    FileInfo fileInfo = new FileInfo(filePath);
                    fileCount++;
                    totalFileSize += fileInfo.Length;
                }
                foreach (string dirPath in Directory.EnumerateDirectories(_sellevanConfigDirectoryPath, "*", SearchOption.AllDirectories))
                {
                    directoryCount++;
                }

                // A total of 1536 bytes is reported as '1.5 KB'.
                string formattedTotalFileSize = GetFormattedSize(totalFileSize);

                response.SetStatusCode(200);
                response.SetContentType("application/json");
                // Example: 'Overwritten Existing 3 Files in 1 Directories , Unzipped 4 Files in 1
                // directories total size 2 KB'.
                if (existingConfigFound)
                    response.SetContent(JsonConvert.SerializeObject(new JsendResponse { Status = ApiStatus.Okay, Data = $"Overwritten Existing {numberOfExistingFilesDeleted} Files in {numberOfExistingDirectoriesDeleted} Directories , Unzipped {fileCount} Files in {directoryCount} directories total size {formattedTotalFileSize}" }, Formatting.Indented));
                else
                    response.SetContent(JsonConvert.SerializeObject(new JsendResponse { Status = ApiStatus.Okay, Data = $" Unzipped {fileCount} Files in {directoryCount} directories total size {formattedTotalFileSize}" }, Formatting.Indented));


                break;



            default:
                response.UnsupportedMethodError(request.HttpMethod);


                break;
        }

    }
        /// <summary>
        /// The null-conditional invoke lets an upload with no subscribers complete normally.
        /// </summary>
        private void OnConfigZipUploaded()
        {
            ConfigZipUploaded?.Invoke(this, EventArgs.Empty);
        }
    /// <summary>
    /// Deleting and recreating, rather than deleting files one by one, also removes nested
    /// subdirectories, leaving an empty directory for the extraction.
    /// </summary>
    private static void CreateDirectoryOrReplace(string directoryPath)
    {
        if (!Directory.Exists(directoryPath))
        {
            Directory.CreateDirectory(directoryPath);
        }
        else
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(directoryPath);
            directoryInfo.Delete(true); // Delete the directory and its contents
            Directory.CreateDirectory(directoryPath);
        }
    }
    /// <summary>
    /// Divides by 1024 until the value is under 1024 or the TB suffix is reached; '0.##' keeps at
    /// most two decimals. Examples: 512 gives '512 bytes', 1536 gives '1.5 KB', and 5000000 gives
    /// '4.77 MB'.
    /// </summary>
    private static string GetFormattedSize(long sizeInBytes)
    {
        string[] sizeSuffixes = { "bytes", "KB", "MB", "GB", "TB" };
        int suffixIndex = 0;
        double size = sizeInBytes;

        while (size >= 1024 && suffixIndex < sizeSuffixes.Length - 1)
        {
            size /= 1024;
            suffixIndex++;
        }

        return $"{size:0.##} {sizeSuffixes[suffixIndex]}";
    }
    /// <summary>
    /// For 'multipart/form-data; boundary=XYZ' this returns '--XYZ', the delimiter line that opens
    /// each part of the body. The boundary must be the first parameter after the media type and
    /// contain no '='; otherwise an index is out of range or the value is cut at the '='.
    /// </summary>
    public static string GetBoundary(string ctype)
    {

        return "--" + ctype.Split(';')[1].Split('=')[1];
    }
    // save file
    private static bool SaveFile(Encoding enc, string boundary, string tempdirectoryPath, string tempFileName, IHttpCwsRequest request)
    {
        // Copies the first part's body from the request stream into the temp file, reading 1024
        // bytes at a time. The part is expected to have exactly two header lines,
        // Content-Disposition and Content-Type. The method returns true or throws.
        var boundaryBytes = enc.GetBytes(boundary);
        var boundaryLength = boundaryBytes.Length;

        using (var output = new FileStream(Path.Combine(tempdirectoryPath, tempFileName), FileMode.Create, FileAccess.Write))
        {
            var buffer = new byte[1024];
            var len = request.StreamRead(buffer, 0, 1024);
            int startPos = -1;

            // Find start boundary
            while (true)
            {
                // A zero length means the stream ended; the start boundary must appear before
                // that.
                if (len == 0)
                {
                    throw new Exception("Start boundary not found");
                }

                startPos = FindBoundary(buffer, len, boundaryBytes);
                if (startPos >= 0)
                {
                    break;
                }
                else
                {
                    // Keeps the last boundaryLength bytes at the front so a boundary split across
                    // two reads is still found. With '--XYZ' (5 bytes), the next read fills
                    // indexes 5 to 1023.
                    Array.Copy(buffer, len - boundaryLength, buffer, 0, boundaryLength);
                    len = request.StreamRead(buffer, boundaryLength, 1024 - boundaryLength);
                    // A zero read stays zero, so the check above ends the loop instead of
                    // rescanning the same tail.
                    if (len > 0) len += boundaryLength;
                }
            }

            // Skip four lines (Boundary, Content-Disposition, Content-Type, and a blank)
            for (int i = 0; i < 4; i++)
            {
                if (len == 0)
                {
                    throw new Exception("Preamble not Found.");
                }

                // Each pass moves startPos just past the next '\n': the boundary line, the two
                // headers and the blank line. After four passes it sits on the first byte of file
                // data.
                startPos = Array.IndexOf(buffer, enc.GetBytes("\n")[0], startPos);
                if (startPos >= 0)
                {
                    startPos++;
                }
                else
                {
                    // When no newline is left in this buffer, a fresh read replaces it and i--
                    // retries the same line.
                    len = request.StreamRead(buffer, 0, 1024);
                    startPos = 0;
                    i--;
                }
            }

            // Shifts the file data to index 0, so the body loop can treat buffer[0..len) as data
            // not yet written.
            Array.Copy(buffer, startPos, buffer, 0, len - startPos);
            len -= startPos;

            while (true)
            {
                var endPos = FindBoundary(buffer, len, boundaryBytes);
                if (endPos >= 0)
                {
                    // The two bytes before the delimiter are the CRLF that ends the part body, so
                    // they are not written. An endPos of 0 writes nothing.
                    if (endPos > 0) output.Write(buffer, 0, endPos - 2);
                    break;
                }
                else if (len <= boundaryLength)
                    throw new Exception("End boundary not found");
                else
                {
                    // Writes all but the last boundaryLength bytes, which may hold the start of a
                    // split boundary and are carried to the front for the next search. With len
                    // 1024 and a 5-byte boundary, 1019 bytes are written. If only that carried
                    // tail is left, the stream has ended without a closing boundary.
                    output.Write(buffer, 0, len - boundaryLength);
                    Array.Copy(buffer, len - boundaryLength, buffer, 0, boundaryLength);
                    // A zero read leaves len equal to boundaryLength, which raises the
                    // end-boundary error on the next pass.
                    len = request.StreamRead(buffer, boundaryLength, 1024 - boundaryLength) + boundaryLength;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Plain byte-by-byte search of buffer[0..bufferLen) that returns the first match index or -1.
    /// When bufferLen is shorter than the boundary, the loop never runs.
    /// </summary>
    private static int FindBoundary(byte[] buffer, int bufferLen, byte[] boundaryBytes)
    {
        for (int i = 0; i < bufferLen - boundaryBytes.Length + 1; i++)
        {
            bool match = true;
            for (int j = 0; j < boundaryBytes.Length; j++)
            {
                if (buffer[i + j] != boundaryBytes[j])
                {
                    match = false;
                    break;
                }
            }
            if (match)
            {
                return i;
            }
        }
        return -1;
    }
}
}
