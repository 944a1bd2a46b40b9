// Stand-in for the wizard's servers: ipinfo.io (http GET /ip, the caller's address) and remote.obmeno.ru
// (https GET /download/<name>, the package zips). /etc/hosts points both names at this machine.
// usage: server <installer.exe> <cert.pem> <key.pem>
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

// Builds all package zips in memory at startup, each bootstrap zip pairing the installer exe from
// the first argument with a Name=Value product script, and serves only names in that table,
// answering others with 404.
byte[] installer = File.ReadAllBytes(args[0]);
var certificate = X509Certificate2.CreateFromPemFile(args[1], args[2]);

static string Product(string name, string version, string publisher) =>
    $"DisplayName={name}\r\nDisplayVersion={version}\r\nPublisher={publisher}\r\n";

byte[] Zip(params (string Name, byte[] Data)[] files)
{
    using var stream = new MemoryStream();
    using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
        foreach (var (name, data) in files)
            using (var entry = zip.CreateEntry(name).Open())
                entry.Write(data);
    return stream.ToArray();
}

byte[] Bootstrap(string prefix, string name, string version, string publisher) =>
    Zip(($"{prefix}-install-bootstrap.exe", installer),
        ($"{prefix}-installer.ps1", System.Text.Encoding.UTF8.GetBytes(Product(name, version, publisher))));

var packages = new Dictionary<string, byte[]>
{
    ["citrix-workspace-app.zip"] = Bootstrap("cwa", "Citrix Workspace 2203", "22.3.5000.5107", "Citrix Systems, Inc."),
    ["citrix-workspace-aw7.zip"] = Bootstrap("cwa", "Citrix Workspace 1912", "19.12.3000.6", "Citrix Systems, Inc."),
    ["HDXRealTimeMediaEngineForWindows.zip"] = Zip(("HDX_RealTime_Media_Engine_2.9.700_for_Windows.msi",
        System.Text.Encoding.UTF8.GetBytes(Product("Citrix HDX RealTime Media Engine 2.9.700", "2.9.700.3000", "Citrix Systems, Inc.")))),
    ["cisco-any-connect.zip"] = Bootstrap("cac", "Cisco AnyConnect Secure Mobility Client", "4.10.08029", "Cisco Systems, Inc."),
    ["byod-speed-meter-do-not-delete.zip"] = Zip(("byod-speed-meter.tmp", RandomNumberGenerator.GetBytes(8 << 20))),
};

var builder = WebApplication.CreateBuilder();
builder.WebHost.ConfigureKestrel(kestrel =>
{
    kestrel.Listen(IPAddress.Loopback, 80);
    kestrel.Listen(IPAddress.Loopback, 443, listen => listen.UseHttps(certificate));
});
var app = builder.Build();
app.MapGet("/ip", (HttpContext context) => context.Connection.RemoteIpAddress!.ToString()).RequireHost("*:80");
app.MapGet("/download/{name}", (string name) =>
    packages.TryGetValue(name, out var zip) ? Results.File(zip, "application/zip", name) : Results.NotFound())
    .RequireHost("*:443");
app.Run();
