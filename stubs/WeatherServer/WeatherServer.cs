// A small working replacement for the two web services that the scripts call: the map tiles with
// their frame lists, and the city list with three-day forecasts, all computed from DIR/weather.json
// and DIR/primary_area.xml. Started as: dotnet run --project stubs/WeatherServer -- --urls URL --data DIR
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using StbImageWriteSharp;

public static class WeatherServer
{
    public static void Main(string[] args)
    {
        string urls = "http://127.0.0.1:5080", data = Path.Combine(AppContext.BaseDirectory, "data");
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--urls") urls = args[i + 1];
            if (args[i] == "--data") data = args[i + 1];
        }
        Start(urls, data);
        Console.WriteLine("Listening on " + urls + ", data from " + data);
        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>Serves DIR at the address in the background; the files are read on each request.</summary>
    public static HttpListener Start(string url, string dataDir)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(url.TrimEnd('/') + "/");
        listener.Start();
        new Thread(() =>
        {
            while (listener.IsListening)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Answer(context, dataDir));
            }
        }) { IsBackground = true }.Start();
        return listener;
    }

    private static void Answer(HttpListenerContext context, string dataDir)
    {
        var response = context.Response;
        try
        {
            byte[] body = Compute(context.Request, dataDir, out string contentType);
            if (body == null)
            {
                response.StatusCode = 404;
            }
            else
            {
                response.ContentType = contentType;
                response.OutputStream.Write(body, 0, body.Length);
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            response.StatusCode = 500;
        }
        response.Close();
    }

    /// <summary>The body for a request, or null where the data lacks what it asks for.</summary>
    private static byte[] Compute(HttpListenerRequest request, string dataDir, out string contentType)
    {
        string path = request.Url.AbsolutePath;
        contentType = "application/json; charset=utf-8";
        if (path == "/primary_area.xml")
        {
            contentType = "application/xml; charset=utf-8";
            return File.ReadAllBytes(Path.Combine(dataDir, "primary_area.xml"));
        }
        var weather = JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "weather.json")));
        if (path == "/api/forecast")
        {
            var forecasts = weather["forecasts"][request.QueryString["city"] ?? ""];
            return forecasts == null ? null : Json(new JsonObject { ["forecasts"] = forecasts.DeepClone() });
        }
        // /bosai/jmatile/data/{kind}/targetTimes*.json and
        // /bosai/jmatile/data/{kind}/{basetime}/none/{validtime}/surf/{element}/{z}/{x}/{y}.png
        string[] parts = path.Split('/');
        if (parts.Length < 6 || parts[1] != "bosai" || parts[2] != "jmatile" || parts[3] != "data")
        {
            return null;
        }
        var frames = weather[parts[4]]?.AsArray();
        if (frames == null)
        {
            return null;
        }
        if (parts.Length == 6 && parts[5].StartsWith("targetTimes") && parts[5].EndsWith(".json"))
        {
            return Json(new JsonArray(frames.Select(frame => (JsonNode)new JsonObject
            {
                ["basetime"] = frame["basetime"].DeepClone(),
                ["validtime"] = frame["validtime"].DeepClone(),
                ["elements"] = frame["elements"].DeepClone(),
            }).ToArray()));
        }
        if (parts.Length != 13 || parts[6] != "none" || parts[8] != "surf" || parts[10] != "10" || !parts[12].EndsWith(".png"))
        {
            return null;
        }
        // A frame without areas is one whose tiles the data lacks.
        var match = frames.FirstOrDefault(frame => (string)frame["basetime"] == parts[5] && (string)frame["validtime"] == parts[7]
            && frame["elements"].AsArray().Any(element => (string)element == parts[9]) && frame["areas"] != null);
        if (match == null || !int.TryParse(parts[11], out int x) || !int.TryParse(parts[12].Replace(".png", ""), out int y))
        {
            return null;
        }
        contentType = "image/png";
        return Tile(match["areas"].AsArray(), x, y);
    }

    /// <summary>
    /// Draws a 256x256 zoom-10 tile: pixel (px, py), counted from the top row, is zoom-18 tile
    /// (x*256+px, y*256+py). An area is a rectangle of zoom-18 tiles, inclusive, in its colour.
    /// </summary>
    private static byte[] Tile(JsonArray areas, int x, int y)
    {
        var pixels = new byte[256 * 256 * 4];
        foreach (var area in areas)
        {
            string color = (string)area["color"];
            var rgba = new byte[] { Convert.ToByte(color.Substring(1, 2), 16), Convert.ToByte(color.Substring(3, 2), 16), Convert.ToByte(color.Substring(5, 2), 16), 255 };
            int x0 = (int)area["x0"] - x * 256, x1 = (int)area["x1"] - x * 256, y0 = (int)area["y0"] - y * 256, y1 = (int)area["y1"] - y * 256;
            for (int py = Math.Max(y0, 0); py <= Math.Min(y1, 255); py++)
            {
                for (int px = Math.Max(x0, 0); px <= Math.Min(x1, 255); px++)
                {
                    Array.Copy(rgba, 0, pixels, (py * 256 + px) * 4, 4);
                }
            }
        }
        using (var stream = new MemoryStream())
        {
            new ImageWriter().WritePng(pixels, 256, 256, ColorComponents.RedGreenBlueAlpha, stream);
            return stream.ToArray();
        }
    }

    private static byte[] Json(JsonNode node)
    {
        return Encoding.UTF8.GetBytes(node.ToJsonString());
    }
}
