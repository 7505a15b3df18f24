// The start: builds the scenes, runs the frame loop and takes typed commands, one a line.
using System;

Session session = new Session();
Console.WriteLine(session.Screen());
string line;
while ((line = Console.ReadLine()) != null)
{
    string screen = session.Execute(line);
    if (screen == null)
    {
        break;
    }
    Console.WriteLine(screen);
}
