// Stand-in for the Android launcher: starts MainActivity, then reads one command a line from
// standard input and prints what the screen shows.
using System;
using ProMISe.Droid;
using Stubs.Host;

var host = new AndroidHost(Console.Out);
host.Launch(new MainActivity());
string line;
while ((line = Console.ReadLine()) != null && host.Execute(line))
{
}
host.Dispose();
