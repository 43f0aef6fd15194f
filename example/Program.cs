/*
 * Sends each argument through Module1.Status, prints what the Tricaster's StatusEvent reports, and
 * then prints how many native allocations remain.
 */
#:project ../src/WebCaster.API.csproj
using WebCaster.API;

var tricaster = new Tricaster();
var source = new WebSource();
tricaster.StatusEvent += (sender, e) => Console.WriteLine("status: " + e.Status);
foreach (var line in args)
    Module1.Status(line);
tricaster.Dispose();
source.Dispose();
Console.WriteLine("native objects left: " + Module1.Live);
