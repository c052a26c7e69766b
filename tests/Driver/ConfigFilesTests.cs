using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using Xunit;
using static Tests.AjaxDriver.DriverHost;

namespace Tests.AjaxDriver
{
    /// <summary>D8: the config files API of the driver's own config component (003).</summary>
    public partial class DriverJobs
    {
        /// <summary>
        /// Routes of the config component registered under the CWS path
        /// "SELLEVAN.ConfigUploader/2".
        /// </summary>
        private static string Files => Cws + "SELLEVAN.ConfigUploader/2/";

        /// <summary>
        /// Returns only the JSend "data" member. For an error, that is the message string.
        /// </summary>
        private static JToken FilesData(string route) => JObject.Parse(Http.GetStringAsync(Files + route).Result)["data"];

        [Fact]
        public void D8_ListsFilesWithSizeAndHash_ReadsOne_NotFound_WrongMethod405()
        {
            SignedIn();
            Directory.CreateDirectory(Path.Combine(ConfigFolder, "sub"));
            File.WriteAllText(Path.Combine(ConfigFolder, "sub", "Other_1.json"), "{\"RoomName\":\"Porch\"}");
            // Files outside the config folder: one in its parent, and one in a sibling folder
            // whose name begins with the config folder's name, so a plain prefix check on the path
            // would let it through.
            File.WriteAllText(Path.Combine(ConfigFolder, "..", "Secret.json"), "{}");
            Directory.CreateDirectory(ConfigFolder + "Old");
            File.WriteAllText(Path.Combine(ConfigFolder + "Old", "Secret.json"), "{}");
            string sia = Path.Combine(ConfigFolder, "SiaData.json");

            JToken list = FilesData("files");
            JToken entry = list["JsonFilesInfo"].Single(f => (string)f["FileName"] == "SiaData.json");
            // Only SiaData.json and sub/Other_1.json are counted. The two Secret.json files
            // outside the folder must not be.
            Assert.Equal(2, (int)list["NumberOfFiles"]);
            Assert.Equal(new FileInfo(sia).Length, (long)entry["FileSizeBytes"]);
            // The hash is the lower-case hex MD5 of the file's bytes.
            Assert.Equal(Convert.ToHexString(MD5.HashData(File.ReadAllBytes(sia))).ToLower(), (string)entry["FileHash"]);
            // "_" in the route stands for the folder separator: "sub_Other_1.json" reads
            // sub/Other_1.json.
            Assert.Equal("Porch", (string)FilesData("files/sub_Other_1.json")["RoomName"]);
            // A path that climbs out of the config folder, directly or into the sibling folder
            // that shares its name prefix, answers the same as a missing file.
            Assert.Equal("Config File Not Found", (string)FilesData("files/.._Secret.json"));
            Assert.Equal("Config File Not Found", (string)FilesData("files/.._" + Path.GetFileName(ConfigFolder) + "Old_Secret.json"));
            Assert.Equal("Config File Not Found", (string)FilesData("files/Missing.json"));
            // Any method the route doesn't handle answers 405.
            Assert.Equal(HttpStatusCode.MethodNotAllowed, Http.DeleteAsync(Files + "files").Result.StatusCode);
        }

        [Fact]
        public void D8_DownloadAllAsZip_UploadedSiaDataRebuildsTheZones()
        {
            SignedIn();
            JObject sia;
            // "allfiles" returns every config file zipped. SiaData.json is taken from it, edited
            // and sent back.
            using (var zip = new ZipArchive(new MemoryStream(Http.GetByteArrayAsync(Files + "allfiles").Result)))
            using (var reader = new StreamReader(zip.GetEntry("SiaData.json").Open()))
            {
                sia = JObject.Parse(reader.ReadToEnd());
            }
            // The socket has no {n} in its name: the uploaded file gives it SIA id 7.
            sia["Devices"].Single(d => (string)d["DeviceType"] == "Socket")["DeviceSiaId"] = 7;
            var upload = new MemoryStream();
            using (var zip = new ZipArchive(upload, ZipArchiveMode.Create, true))
            using (var writer = new StreamWriter(zip.CreateEntry("SiaData.json").Open()))
            {
                writer.Write(sia.ToString());
            }
            Func<byte[], MultipartFormDataContent> Form = bytes =>
            {
                var file = new ByteArrayContent(bytes);
                file.Headers.ContentType = new MediaTypeHeaderValue("application/zip");
                var form = new MultipartFormDataContent("ZipBoundary42") { { file, "file", "configs.zip" } };
                // Sent as a browser sends it: the boundary unquoted.
                form.Headers.ContentType = MediaTypeHeaderValue.Parse("multipart/form-data; boundary=ZipBoundary42");
                return form;
            };
            string answer = null;

            // A body that is no zip leaves the config as it was.
            Assert.Contains("\"error\"", Http.PostAsync(Files + "allfiles", Form(new byte[] { 1, 2, 3 })).Result.Content.ReadAsStringAsync().Result);
            Assert.True(File.Exists(Path.Combine(ConfigFolder, "SiaData.json")));

            Rebuild(() => answer = Http.PostAsync(Files + "allfiles", Form(upload.ToArray())).Result.Content.ReadAsStringAsync().Result);

            // The answer counts the entries unzipped: one here.
            Assert.Contains("Unzipped 1 Files", answer);
            // After the upload the folder, subfolders included, holds only the uploaded file, so
            // an upload replaces the whole config rather than merging into it.
            Assert.Equal(new[] { "SiaData.json" }, Directory.GetFiles(ConfigFolder, "*", SearchOption.AllDirectories).Select(Path.GetFileName));
            // The zone index comes from the DeviceSiaId set above, 7. Name and area come from the
            // uploaded device, and the zone count stays at 5.
            var socket = Driver.GetAllZones().Single(z => z.Index == 7);
            Assert.Equal(("Kettle socket", 0), (socket.Name, socket.AreaIndex));
            Assert.Equal(5, Driver.GetAllZones().Count());
        }
    }
}
