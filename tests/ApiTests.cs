using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using DeviceLayer;
using DirectConfigAPI;
using DirectConfigAPI.Host;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NfcEepromFlashTool;
using Xunit;

namespace DirectConfig.Tests
{
    public class ApiTests : IDisposable
    {
        private const string Device = "device/v1/nfc/" + TagImage.FeigDeviceId + "/" + TagImage.SampleUid;
        private static readonly HttpConfiguration Configuration = Configure();
        private static readonly HttpServer Server = new HttpServer(Configuration);
        private readonly HttpClient client = Client(true);

        public ApiTests()
        {
            TagImage.Use();
            Send(HttpMethod.Get, "peripheral/v1/nfc/" + TagImage.FeigDeviceId + "/devices?refresh=True");
        }

        private static HttpConfiguration Configure()
        {
            var configuration = new HttpConfiguration();
            WebApiConfig.Register(configuration);
            return configuration;
        }

        /// <summary>
        /// A client of System.Web.Http's HttpServer on WebApiConfig's configuration, with the request context the host gives
        /// </summary>
        private static HttpClient Client(bool isLocal)
        {
            return new HttpClient(new HostRequestContext(isLocal) { InnerHandler = Server }, false) { BaseAddress = new Uri("http://localhost/") };
        }

        private class HostRequestContext : DelegatingHandler
        {
            private readonly bool isLocal;

            internal HostRequestContext(bool isLocal)
            {
                this.isLocal = isLocal;
            }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                request.SetRequestContext(new HttpRequestContext { IsLocal = isLocal, Configuration = Configuration, VirtualPathRoot = "/" });
                return base.SendAsync(request, cancellationToken);
            }
        }

        private (HttpStatusCode status, JToken body) Send(HttpMethod method, string path, object body = null)
        {
            var request = new HttpRequestMessage(method, path);
            if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }
            HttpResponseMessage response = client.SendAsync(request).Result;
            string text = response.Content?.ReadAsStringAsync().Result;
            return (response.StatusCode, string.IsNullOrEmpty(text) ? null : JToken.Parse(text));
        }

        private static void AssertStatus(string status, (HttpStatusCode status, JToken body) response)
        {
            Assert.Equal(status, (string)response.body["status"]);
        }

        private static string Decrypt(JToken data, int index)
        {
            return DeviceCollectionTests.Decrypt((string)data["iv"], (string)data["properties"][index]["ciphertext"]);
        }

        private static NfcDeviceAesPropertyForWrite Write(params (string memoryBankId, string json)[] banks)
        {
            return DeviceCollectionTests.Request("929002898906", banks);
        }

        public void Dispose()
        {
            client.Dispose();
        }

        [Fact]
        public void ServiceStartsAndServesOverHttp()
        {
            var service = new DirectConfigService();
            service.Start();
            try
            {
                using (var http = new HttpClient())
                {
                    HttpResponseMessage response = http.GetAsync("http://localhost:2020/server/v1/status").Result;
                    Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                    Assert.Equal("Started", (string)JToken.Parse(response.Content.ReadAsStringAsync().Result)["serverStatus"]);
                }
            }
            finally
            {
                service.Stop();
            }
        }

        [Fact]
        public void ServerStatusAndConfiguration()
        {
            var status = Send(HttpMethod.Get, "server/v1/status");
            Assert.Equal("Started", (string)status.body["serverStatus"]);
            Assert.Equal("1.1.1", (string)status.body["serverSwVersion"]);

            foreach (string path in new[] { "server/v1/config", "server/v1/configuration" })
            {
                var config = Send(HttpMethod.Post, path, new { });
                Assert.Equal(HttpStatusCode.BadRequest, config.status);
                Assert.Equal("Request not supported", (string)config.body["description"]);
            }
        }

        [Fact]
        public void OnlyLocalRequestsAreServedWithCors()
        {
            using (HttpClient remote = Client(false))
            {
                Assert.Equal(HttpStatusCode.Unauthorized, remote.GetAsync("server/v1/status").Result.StatusCode);
            }

            // CORS headers go to the origins of the CorsOrigins setting only
            foreach (string origin in new[] { "http://localhost", "http://example.test" })
            {
                var request = new HttpRequestMessage(HttpMethod.Get, "server/v1/status");
                request.Headers.Add("Origin", origin);
                HttpResponseMessage response = client.SendAsync(request).Result;
                Assert.Equal(origin == "http://localhost" ? new[] { origin } : null, response.Headers.TryGetValues("Access-Control-Allow-Origin", out var allowed) ? allowed : null);
            }
        }

        [Fact]
        public void PeripheralTypes()
        {
            var readers = Send(HttpMethod.Get, "peripheral/v1/types?protocol=nfc&unsupported=true");
            Assert.Equal(new[] { "FEIG " + TagImage.FeigDeviceId + " USB True FEIG", "ST ST USB True ST" },
                readers.body.Select(r => $"{r["peripheralType"]} {r["peripheralId"]} {r["peripheralInterface"]} {r["isSupported"]} {r["readerType"]}"));

            Assert.Equal(HttpStatusCode.BadRequest, Send(HttpMethod.Get, "peripheral/v1/types?protocol=").status);
        }

        [Fact]
        public void Devices()
        {
            var devices = Send(HttpMethod.Get, "peripheral/v1/nfc/" + TagImage.FeigDeviceId + "/devices");
            Assert.Equal(TagImage.SampleUid, (string)devices.body[0]["deviceNfcId"]);
            Assert.Equal("Xitanium 40W", (string)devices.body[0]["deviceMetadata"]["deviceName"]);

            AssertStatus("400.1", Send(HttpMethod.Get, "peripheral/v1/nfc/devices"));
            AssertStatus("400.1", Send(HttpMethod.Get, "peripheral/v1/nfc/ST/devices"));
            AssertStatus("400.1", Send(HttpMethod.Get, "peripheral/v1/nfc/0BADCAFE/devices?refresh=True"));

            // a tag without a readable header on the ST reader hides neither the FEIG reader's device nor itself
            TagImage.UseChanged(("uid " + TagImage.SampleUid, "uid E004015011223344"), ("0080: 0F 04", "0080: 0F 09"));
            Environment.SetEnvironmentVariable("FEIG_TAG_IMAGE", TagImage.Sample);
            devices = Send(HttpMethod.Get, "peripheral/v1/nfc/" + TagImage.FeigDeviceId + ",ST/devices?refresh=True");
            Assert.Equal(new[] { TagImage.SampleUid, "E004015011223344" }, devices.body.Select(d => (string)d["deviceNfcId"]));

            // no tag on the reader
            Environment.SetEnvironmentVariable("FEIG_TAG_IMAGE", "/nonexistent/tag.txt");
            AssertStatus("404.2", Send(HttpMethod.Get, "peripheral/v1/nfc/" + TagImage.FeigDeviceId + "/devices?refresh=True"));
        }

        [Fact]
        public void SupportedAndCorruptMemoryBanks()
        {
            var supported = Send(HttpMethod.Get, Device + "/memorybanks/metadata");
            Assert.Equal(new[] { "0-NA", "16-NA", "29-NA", "40-NA", "45-NA", "50-NA" }, supported.body["memoryBanks"].Select(mb => (string)mb["memoryBankId"]));
            Assert.Equal("v2.13", (string)supported.body["memoryBanks"][2]["memoryBankVersion"]);

            var corrupt = Send(HttpMethod.Get, Device + "/memorybanks/corrupt");
            Assert.Equal("40-NA", (string)corrupt.body["memoryBanks"].Single()["memoryBankId"]);
        }

        [Fact]
        public void MemoryBanksAreRead()
        {
            var one = Send(HttpMethod.Get, Device + "/memorybank/29-NA");
            Assert.Equal("CDX2.13_32 33 34 35 36 37 38 39MULTIPASS", Decrypt(one.body, 0));
            AssertStatus("405", Send(HttpMethod.Get, Device + "/memorybank/99-NA"));

            var all = Send(HttpMethod.Post, Device + "/memorybanks", new { memoryBankIds = new[] { new { memoryBankId = "all" } } });
            Assert.Equal(5, all.body["properties"].Count());
            var list = Send(HttpMethod.Post, Device + "/memorybanks", new { memoryBankIds = new[] { new { memoryBankId = "45-NA" }, new { memoryBankId = "16-NA" } } });
            Assert.Equal(new[] { "16-NA", "45-NA" }, list.body["properties"].Select(p => (string)p["memoryBankId"]));
            AssertStatus("400.3", Send(HttpMethod.Post, Device + "/memorybanks", new { memoryBankIds = new object[0] }));
        }

        [Fact]
        public void MemoryBanksAreWritten()
        {
            var one = Send(HttpMethod.Put, Device + "/memorybank/29-NA", Write(("29-NA", "\"payload\":[1,2,3,4,5,6,7,8]")));
            Assert.Equal(HttpStatusCode.OK, one.status);
            Assert.Equal("MB Updated", (string)one.body["message"]);
            Assert.Equal("CDX2.13_1 2 3 4 5 6 7 8MULTIPASS", Decrypt(Send(HttpMethod.Get, Device + "/memorybank/29-NA").body, 0));
            Assert.Equal(new[] { "40-NA" }, Send(HttpMethod.Get, Device + "/memorybanks/corrupt").body["memoryBanks"].Select(mb => (string)mb["memoryBankId"]));

            // writing the corrupt memory bank repairs it
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Put, Device + "/memorybank/40-NA", Write(("40-NA", "\"payload\":[1,1,1,1,2,2,2,2,3,3,3,3]"))).status);
            Assert.Empty(Send(HttpMethod.Get, Device + "/memorybanks/corrupt").body["memoryBanks"]);

            var several = Send(HttpMethod.Put, Device + "/memorybanks", Write(("45-NA", "\"payload\":[9,9,9,9]"), ("16-NA", "\"payloadWithOffset\":[{\"memoryBankParameterOffset\":4,\"data\":[7,7]}]")));
            Assert.Equal("200", (string)several.body["status"]);
            Assert.Equal("CDX1.9_9 9 9 9MULTIPASS", Decrypt(Send(HttpMethod.Get, Device + "/memorybank/45-NA").body, 0));
            Assert.StartsWith("CDX1.21_7 7 18 19", Decrypt(Send(HttpMethod.Get, Device + "/memorybank/16-NA").body, 0));
        }

        [Fact]
        public void WriteRequestsAreChecked()
        {
            string path = Device + "/memorybank/29-NA";
            Func<NfcDeviceAesPropertyForWrite> valid = () => Write(("29-NA", "\"payload\":[1,2,3,4,5,6,7,8]"));
            var cases = new (string status, bool several, Action<NfcDeviceAesPropertyForWrite> change)[]
            {
                ("400.4", true, r => r.deviceName = null),
                ("400.5", true, r => r.device12nc = ""),
                ("400.6", true, r => r.deviceSwVersion = null),
                ("400.10", true, r => r.iv = null),
                ("400.10", true, r => r.metadata = null),
                ("400.11", true, r => r.properties.First().ciphertext = null),
                ("400.11", true, r => r.properties.First().memoryBankVersion = "2.13"),
                ("400.3", false, r => r.properties.First().memoryBankId = "16-NA"),
                ("400.12", true, r => r.deviceSwVersion = "1.8"),
            };
            foreach (var check in cases)
            {
                NfcDeviceAesPropertyForWrite request = valid();
                check.change(request);
                AssertStatus(check.status, Send(HttpMethod.Put, path, request));
                if (check.several)
                {
                    AssertStatus(check.status, Send(HttpMethod.Put, Device + "/memorybanks", request));
                }
            }
            AssertStatus("400", Send(HttpMethod.Put, path, new { deviceName = "x" }));
            AssertStatus("400.1", Send(HttpMethod.Put, "device/v1/nfc/ST/" + TagImage.SampleUid + "/memorybank/29-NA", valid()));
        }

        [Fact]
        public void DeviceLayerRefusalsAreAnswered()
        {
            // a device that the reader doesn't hold
            string unknown = "device/v1/nfc/" + TagImage.FeigDeviceId + "/E004015000000000";
            AssertStatus("400.9", Send(HttpMethod.Get, unknown + "/memorybanks/metadata"));
            AssertStatus("400.9", Send(HttpMethod.Get, unknown + "/memorybanks/corrupt"));
            AssertStatus("400.9", Send(HttpMethod.Get, unknown + "/memorybank/29-NA"));
            AssertStatus("400.9", Send(HttpMethod.Post, unknown + "/memorybanks", new { memoryBankIds = new[] { new { memoryBankId = "all" } } }));
            AssertStatus("400.9", Send(HttpMethod.Put, unknown + "/memorybank/29-NA", Write(("29-NA", "\"payload\":[1,2,3,4,5,6,7,8]"))));
            Assert.Equal(FEUSB_DLL.UID_INVALID_TEXT, NFCReaderFactory.Instance.SetNFCReader("FEIG").ReadUID()); // the reader was disconnected
            AssertStatus("400.9", Send(HttpMethod.Put, unknown + "/memorybanks", Write(("29-NA", "\"payload\":[1,2,3,4,5,6,7,8]"))));
            Assert.Equal(FEUSB_DLL.UID_INVALID_TEXT, NFCReaderFactory.Instance.SetNFCReader("FEIG").ReadUID());

            // a payload of the wrong length
            AssertStatus("400.8", Send(HttpMethod.Put, Device + "/memorybank/29-NA", Write(("29-NA", "\"payload\":[1,2,3,4,5,6,7,8,9,10,11,12]"))));
            AssertStatus("400.8", Send(HttpMethod.Put, Device + "/memorybanks", Write(("29-NA", "\"payload\":[1,2,3]"))));

            // a memory bank that the device's layout lacks
            AssertStatus("405", Send(HttpMethod.Put, Device + "/memorybank/77-NA", Write(("77-NA", "\"payload\":[1,2,3,4]"))));
            AssertStatus("405", Send(HttpMethod.Put, Device + "/memorybanks", Write(("29-NA", "\"payload\":[1,2,3,4,5,6,7,8]"), ("77-NA", "\"payload\":[1,2,3,4]"))));
        }

        [Fact]
        public void IncompleteRoutes()
        {
            AssertStatus("400.1", Send(HttpMethod.Get, "device/v1/nfc/memorybanks"));
            AssertStatus("400.1", Send(HttpMethod.Put, "device/v1/nfc/memorybank/29-NA", new { }));
            AssertStatus("400.2", Send(HttpMethod.Get, "device/v1/nfc/" + TagImage.FeigDeviceId + "/memorybanks"));
            AssertStatus("400.2", Send(HttpMethod.Post, "device/v1/nfc/" + TagImage.FeigDeviceId + "/memorybanks", new { }));
            AssertStatus("400.1", Send(HttpMethod.Get, "device/v1/nfc/0BADCAFE/memorybanks/corrupt"));
            AssertStatus("400.3", Send(HttpMethod.Put, Device + "/memorybank/", new { }));
        }
    }
}
