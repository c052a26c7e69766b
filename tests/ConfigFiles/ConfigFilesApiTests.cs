using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using Sellevan.ConfigManager.Component;
using Sellevan.Core.Utils;
using Sellevan.Crestron.Cws;
using Sellevan.Logging;
using Xunit;

namespace Tests.ConfigFiles
{
    /// <summary>
    /// The config component on a CWS controller, as the driver joins them. The component registers
    /// its routes once per process, so one instance serves every test here.
    /// </summary>
    public class ConfigFilesApiFixture
    {
        public readonly string ConfigDir;
        public readonly string Url;
        public readonly HttpClient Http = new HttpClient();
        public int Uploads;

        public ConfigFilesApiFixture()
        {
            string root = Path.Combine(Path.GetTempPath(), "config-files-" + Guid.NewGuid().ToString("N"));
            ConfigDir = Path.Combine(root, "Config");
            var log = LogFactory.GetLogger(Path.Combine(root, "Logs"), null, sinkCondition: new SinkCondition { File = true });
            var controller = new CwsController("tests-" + Guid.NewGuid().ToString("N"), log);
            controller.Start();
            var component = new ConfigReaderComponent(log, controller, "2", Path.Combine(root, "html"), Path.Combine(root, "assets"), ConfigDir, "Room1", new SellevanHttpClient());
            component.ConfigZipUploaded += (sender, args) => Uploads++;
            Url = controller.BaseUrlIp + "SELLEVAN.ConfigUploader/2/";
        }

        public void WriteConfigs()
        {
            if (Directory.Exists(ConfigDir)) Directory.Delete(ConfigDir, true);
            Directory.CreateDirectory(Path.Combine(ConfigDir, "sub"));
            File.WriteAllText(Path.Combine(ConfigDir, "SiaData.json"), "{\"RoomName\":\"Hall\",\"Values\":{\"Zone1\":\"3\"}}");
            File.WriteAllText(Path.Combine(ConfigDir, "sub", "Other.json"), "{\"RoomName\":\"Porch\"}");
        }

        public JToken GetData(string route)
        {
            return JObject.Parse(Http.GetStringAsync(Url + route).Result)["data"];
        }
    }

    public class ConfigFilesApiTests : IClassFixture<ConfigFilesApiFixture>
    {
        private readonly ConfigFilesApiFixture _api;

        public ConfigFilesApiTests(ConfigFilesApiFixture api)
        {
            _api = api;
            _api.WriteConfigs();
        }

        [Fact]
        public void ListsJsonFilesWithSizeAndHashAndReadsOne()
        {
            JToken list = _api.GetData("files");
            string sia = Path.Combine(_api.ConfigDir, "SiaData.json");
            JToken entry = list["JsonFilesInfo"].Single(f => (string)f["FileName"] == "SiaData.json");

            Assert.Equal(2, (int)list["NumberOfFiles"]);
            Assert.Equal(new FileInfo(sia).Length, (long)entry["FileSizeBytes"]);
            Assert.Equal(Convert.ToHexString(MD5.HashData(File.ReadAllBytes(sia))).ToLower(), (string)entry["FileHash"]);
            Assert.Equal("Porch", (string)_api.GetData("files/sub_Other.json")["RoomName"]);
        }

        [Fact]
        public void DownloadsAllAsZipAndUploadReplacesFolder()
        {
            using (var zip = new ZipArchive(new MemoryStream(_api.Http.GetByteArrayAsync(_api.Url + "allfiles").Result)))
            {
                Assert.Equal(new[] { "SiaData.json", "sub/Other.json" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n));
            }

            var upload = new MemoryStream();
            using (var zip = new ZipArchive(upload, ZipArchiveMode.Create, true))
            using (var writer = new StreamWriter(zip.CreateEntry("New.json").Open()))
            {
                writer.Write("{\"RoomName\":\"Loft\"}");
            }
            var file = new ByteArrayContent(upload.ToArray());
            file.Headers.ContentType = new MediaTypeHeaderValue("application/zip");
            var form = new MultipartFormDataContent("ZipBoundary42") { { file, "file", "configs.zip" } };
            // Sent as a browser sends it: the boundary unquoted.
            form.Headers.ContentType = MediaTypeHeaderValue.Parse("multipart/form-data; boundary=ZipBoundary42");
            int uploads = _api.Uploads;

            string answer = _api.Http.PostAsync(_api.Url + "allfiles", form).Result.Content.ReadAsStringAsync().Result;

            Assert.Contains("Unzipped 1 Files", answer);
            Assert.Equal(uploads + 1, _api.Uploads);
            Assert.Equal(new[] { "New.json" }, Directory.GetFiles(_api.ConfigDir, "*", SearchOption.AllDirectories).Select(Path.GetFileName));
        }

        [Fact]
        public void FileOutsideFolderOrMissingIsNotFound()
        {
            Assert.Equal("Config File Not Found", (string)_api.GetData("files/.._Secret.json"));
            Assert.Equal("Config File Not Found", (string)_api.GetData("files/Missing.json"));
        }

        [Fact]
        public void WrongMethodAnswers405()
        {
            var answer = _api.Http.DeleteAsync(_api.Url + "files").Result;

            Assert.Equal(HttpStatusCode.MethodNotAllowed, answer.StatusCode);
        }
    }
}
