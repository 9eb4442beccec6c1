// The start: boots the app (the Logistik assembly) on the Android stand-in's Device and reads
// commands, one a line, printing the screen after each; `quit` or the end of input ends.
using Android.StandIn;

var device = Device.Boot(typeof(Logistik.Resource).Assembly);
Console.Write(device.Screen());
string line;
while ((line = Console.ReadLine()) != null)
{
    var command = line.Trim();
    if (command.Length == 0) continue;
    Console.WriteLine("> " + command);
    Console.Write(device.Command(command));
    if (command == "quit") break;
}
