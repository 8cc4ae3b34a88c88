// The player: the one short example that does Unity's part. Loads scene 0, then reads commands from
// standard input, one a line (see README.md).
using System;

var host = new Host();
string line;
while ((line = Console.ReadLine()) != null)
{
    if (!host.Execute(line)) return;
}
host.Execute("quit");
