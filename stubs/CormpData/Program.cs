// A stand-in for the CORMP data service: answers GET /data.php from the measurements in data.csv.
using System.Globalization;

// data.csv: a header "platform,time,<parameter>..." and one row a measurement
string[] rows = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "data.csv"));
string[] columns = rows[0].Split(',');

WebApplication app = WebApplication.Create(args);

app.MapGet("/data.php", (string platform, string parameter, string time) =>
{
    string[][] measurements = rows.Skip(1).Select(row => row.Split(',')).Where(cells => cells[0] == platform).ToArray();
    if (measurements.Length == 0)
    {
        return Results.Text($"Unknown platform: {platform}\n", statusCode: 404);
    }
    int column = Array.IndexOf(columns, parameter, 2);
    if (column < 0)
    {
        return Results.Text($"Unknown parameter: {parameter}\n", statusCode: 404);
    }

    // time: start and end joined by '/'
    DateTimeOffset[] window = time.Split('/').Select(t => DateTimeOffset.Parse(t, CultureInfo.InvariantCulture)).ToArray();
    IEnumerable<string> lines = measurements
        .Select(cells => (At: DateTimeOffset.Parse(cells[1], CultureInfo.InvariantCulture), Line: cells[1] + " " + cells[column] + "\n"))
        .Where(measurement => measurement.At >= window[0] && measurement.At <= window[1])
        .OrderBy(measurement => measurement.At)
        .Select(measurement => measurement.Line);
    return Results.Text(string.Concat(lines), "text/plain");
});

app.Run();
