// The start: boots the app on the Android stand-in's Device and reads commands, one a line.
Console.WriteLine("Logistik");
